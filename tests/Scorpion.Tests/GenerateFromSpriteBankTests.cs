/*
 * Runs menu choice z on a bank file of one sprite and checks the project folders, the sprite
 * image, the sprite file and the palette it writes. It then reads the same bank back as a tile
 * sheet. Bank builds the file's bytes in memory, so the expected pixels and offsets follow from
 * its summary.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace Scorpion.Tests
{
    public class GenerateFromSpriteBankTests
    {
        /// <summary>
        /// A bank of one 16x2 sprite, two bit planes: row 0 colour 1, row 1 colour 2; hot spot
        /// (3, 1); colours 1-3 red, green, blue.
        /// </summary>
        static byte[] Bank()
        {
            var b = new List<byte> { 0, 0, 0, 0, 0, 1 };
            b.AddRange(new byte[] { 0, 1, 0, 2, 0, 2, 0, 3, 0, 1 });
            b.AddRange(new byte[] { 0xFF, 0xFF, 0, 0 });
            b.AddRange(new byte[] { 0, 0, 0xFF, 0xFF });
            // A 64-byte palette closes the bank, and any byte not set here stays 0.
            var palette = new byte[64];
            palette[2] = 0x0F;
            palette[5] = 0xF0;
            palette[7] = 0x0F;
            b.AddRange(palette);
            return b.ToArray();
        }

        [Fact]
        public void MenuChoiceZWritesTheBanksSpritesSpriteFileAndPalette()
        {
            using (var run = new CompilerRun())
            {
                File.WriteAllBytes(run.FullPath("hero.abk"), Bank());

                // The answers are menu choice z, project name Demo, then the bank file.
                run.Run("z\nDemo\nhero.abk\n");

                // The full project folder layout is created even though the bank supplies only
                // sprites.
                foreach (string folder in new[] { "maps", "panels", "music", "anim5", "icons" })
                    Assert.True(Directory.Exists(run.FullPath("Demo/" + folder)), folder);
                // Sprites go into a folder named after the bank file and are numbered from 000.
                using (var sprite = new Bitmap(run.FullPath("Demo/hero/000.png")))
                {
                    Assert.Equal(new Size(16, 2), sprite.Size);
                    // Row 0 uses colour 1 and row 1 uses colour 2, so any column of those rows
                    // gives red and lime.
                    Assert.Equal(Color.Red.ToArgb(), sprite.GetPixel(5, 0).ToArgb());
                    Assert.Equal(Color.Lime.ToArgb(), sprite.GetPixel(5, 1).ToArgb());
                }
                string spriter = File.ReadAllText(run.FullPath("Demo/hero/hero.sprtr"));
                Assert.Contains("sprite 0 image=\\000.png", spriter);
                // The hot spot's x of 3 is written negated, as x=-3.
                Assert.Contains("sprite 0 x=-3", spriter);
                using (var palette = new Bitmap(run.FullPath("Demo/project_palette.png")))
                {
                    // Only membership is checked, so the palette may hold other colours in any
                    // order.
                    var entries = palette.Palette.Entries.Select(c => c.ToArgb()).ToList();
                    Assert.Contains(Color.Red.ToArgb(), entries);
                    Assert.Contains(Color.Lime.ToArgb(), entries);
                    Assert.Contains(Color.Blue.ToArgb(), entries);
                }

                // Read as a tile sheet, the slot after the last sprite is filled black within the sheet.
                using (var sheet = new Scorpion.Import.AMSP(run.FullPath("hero.abk"), true).TileMap)
                    Assert.Equal(Color.Black.ToArgb(), sheet.GetPixel(16, 1).ToArgb());
            }
        }
    }
}
