/*
 * Runs menu choice B on a generated 48 by 32 image, checks the project it lays out, then compiles
 * that project. CompilerRun gives a working folder, takes the menu answers one per line in Run,
 * and returns the run's output; FullPath resolves names inside that folder. The image holds six
 * 16-pixel tiles of only two kinds, so the checks show that identical tiles share one tileset
 * entry.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Scorpion.Tests
{
    public class GenerateFromBaseImageTests
    {
        [Fact]
        public void MenuChoiceBCutsTheImageIntoTilesAndTheProjectCompiles()
        {
            using (var run = new CompilerRun())
            {
                // Three tiles across, two down: red, checked green/blue, red; then red, red, checked.
                using (var bm = new Bitmap(48, 32))
                {
                    for (int x = 0; x < 48; x++)
                        for (int y = 0; y < 32; y++)
                        {
                            // Both checked tiles start at even offsets, (16, 0) and (32, 16), so x
                            // + y has the same parity in each and they come out alike pixel for
                            // pixel.
                            bool checkedTile = (y < 16 && x >= 16 && x < 32) || (y >= 16 && x >= 32);
                            bm.SetPixel(x, y, !checkedTile ? Color.Red : (x + y) % 2 == 0 ? Color.Lime : Color.Blue);
                        }
                    bm.Save(run.FullPath("base.png"), System.Drawing.Imaging.ImageFormat.Png);
                }

                // The answers are menu choice B, project name Quest, then the image file.
                run.Run("B\nQuest\nbase.png\n");

                using (var tiles = new Bitmap(run.FullPath("Quest/maps/tiles.png")))
                {
                    // Only two distinct tiles are expected: red in slot 0 (columns 0-15) and the
                    // checked tile in slot 1, starting lime at (16, 0). Slot 2 stays fully
                    // transparent.
                    Assert.Equal(new Size(256, 16), tiles.Size);
                    Assert.Equal(Color.Red.ToArgb(), tiles.GetPixel(3, 3).ToArgb());
                    Assert.Equal(Color.Lime.ToArgb(), tiles.GetPixel(16, 0).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), tiles.GetPixel(17, 0).ToArgb());
                    Assert.Equal(0, tiles.GetPixel(32, 0).A);
                }
                XElement map = XDocument.Load(run.FullPath("Quest/maps/map.tmx")).Root;
                Assert.Equal("2", (string)map.Element("tileset").Attribute("tilecount"));
                XElement ground = map.Elements("layer").Single(l => (string)l.Attribute("name") == "map");
                // Tile numbers start at 1 and run row by row: 1,2,1 then 1,1,2, matching the
                // source image.
                Assert.Equal("1,2,1,1,1,2", string.Concat(ground.Value.Where(c => !char.IsWhiteSpace(c))));
                using (var palette = new Bitmap(run.FullPath("Quest/project_palette.png")))
                {
                    // The first three palette entries are compared as sets, so their order does
                    // not matter.
                    var entries = palette.Palette.Entries.Take(3).Select(c => c.ToArgb()).OrderBy(c => c);
                    Assert.Equal(new[] { Color.Red, Color.Lime, Color.Blue }.Select(c => c.ToArgb()).OrderBy(c => c), entries);
                }
                Assert.True(File.Exists(run.FullPath("Quest/maps/objects.png")));

                // The second Run compiles Quest with no menu input, and its output lands under a
                // lowercased folder name.
                Assert.Contains("Success.", run.Run("", "Quest"));
                Assert.True(File.Exists(run.FullPath("output/quest/data/1.map")));
            }
        }
    }
}
