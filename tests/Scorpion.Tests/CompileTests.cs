/*
 * Drives the compiler end to end through CompilerRun and checks what it writes. The checks cover
 * the output files and fixed offsets inside project.dat, project.vm, 1.map and 1.img, the
 * project-selection menu shown when no folder is named, and the error for an unknown project key.
 * The offset constants and the Word and Long readers encode the big-endian layout that the checks
 * walk, so they must change together with the output format. Each test owns a fresh folder and
 * every Run is a separate process, so in the menu test only the files on disk carry over between
 * runs.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Scorpion.Tests
{
    public class CompileTests
    {
        /// <summary>
        /// Big-endian 16-bit read, sign-extended through short: bytes FF FE give -2.
        /// </summary>
        static int Word(byte[] b, int at) => (short)(b[at] << 8 | b[at + 1]);
        /// <summary>
        /// Big-endian 32-bit read: bytes 00 03 00 00 give 196608, which is 3 &lt;&lt; 16.
        /// </summary>
        static int Long(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

        // project.dat: md5, frame wait, escape knot, 128 glyph words, 11 talkpad words, then the
        // image count and a 16-byte record per image, then the actors.
        const int FrameWaitAt = 16;
        /// <summary>
        /// 16 + 2 + 4 + 256 + 22 = 300, the offset of the image-count word.
        /// </summary>
        const int ImageCountAt = 16 + 2 + 4 + 256 + 22;
        const int ImageRecord = 16;
        /// <summary>
        /// Used only to step over the first actor's record to reach the hero, which is the second
        /// record.
        /// </summary>
        const int ActorRecord = 196;

        [Fact]
        public void CompilesAProjectWithEverySection()
        {
            using (var run = new CompilerRun())
            {
                SampleProject.Write(run);

                string output = run.Run("", "game");

                Assert.Contains("Success.", output);
                // Each path is passed as the assertion message, so a failure names the missing
                // file.
                foreach (string file in new[] { "game.exe", "game.exe.info", "data/project.dat", "data/project.gfx", "data/project.vm", "data/talkpad.gfx", "data/1.map", "data/1.gfx", "data/1.img" })
                    Assert.True(File.Exists(run.FullPath("out/" + file)), file);

                byte[] dat = File.ReadAllBytes(run.FullPath("out/data/project.dat"));
                Assert.Equal(2, Word(dat, FrameWaitAt));
                // The blank image, 128 glyphs, 2 animation frames, 1 block, 10 digits.
                int images = Word(dat, ImageCountAt);
                Assert.Equal(1 + 128 + 2 + 1 + 10, images);
                // With 142 images the actor count sits at 300 + 2 + 142 * 16 = 2574.
                int actors = ImageCountAt + 2 + images * ImageRecord;
                Assert.Equal(2, Word(dat, actors));
                int hero = actors + 2 + ActorRecord;
                // speed 1.5 times frame wait 2, in 16.16 fixed point; class player.
                Assert.Equal(3 << 16, Long(dat, hero));
                Assert.Equal(1, dat[hero + 34]);

                byte[] vm = File.ReadAllBytes(run.FullPath("out/data/project.vm"));
                // The blank variable, score = 5, met = false.
                Assert.Equal(new[] { 3, 0, 5, 0 }, new[] { Word(vm, 0), Word(vm, 2), Word(vm, 4), Word(vm, 6) });
                Assert.Contains("VM Length: ", output);
                // The project.vm bytes are decoded as ASCII only to find a string from the ink
                // script somewhere in them.
                Assert.Contains("Bye-bye", System.Text.Encoding.ASCII.GetString(vm));

                // The one foreground tile gets index 1 of the two foreground indices, in the padded map.
                byte[] map = File.ReadAllBytes(run.FullPath("out/data/1.map"));
                Assert.Equal(2, Word(map, 12));
                // The offset steps over the count word at 14 and its 4-byte entries, then 64 more
                // bytes, then 6. With a count of 0 the byte read is 14 + 2 + 0 + 64 + 6 = 86.
                Assert.Equal(1, map[14 + 2 + 4 * Word(map, 14) + 4 * 16 + 6]);

                // The panel is 18 pixels wide: its second row's plane 1 holds 18 set bits, padded to 32.
                byte[] img = File.ReadAllBytes(run.FullPath("out/data/1.img"));
                // The offset skips the word at 6 times 4 bytes and the word at 4 times 4 bytes.
                // The plus 4 below then moves past plane 0 to plane 1.
                int row = 6 + 2 + 4 * Word(img, 6) + 4 * Word(img, 4);
                // FF, FF and C0 hold 8 + 8 + 2 = 18 set bits, and the last byte is the padding up
                // to 32 bits.
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xC0, 0 }, img.Skip(row + 4).Take(4));
            }
        }

        [Fact]
        public void MenuListsProjectFoldersAndCompilesTheChosenOne()
        {
            using (var run = new CompilerRun())
            {
                foreach (string folder in new[] { "alpha", "mytemplate" })
                {
                    run.Write(folder + "/project.txt", "[project]\noutput=" + folder + "-out\n");
                    run.Write(folder + "/project.ink", "");
                    run.Png(folder + "/project_palette.png", 16, 16, SampleProject.Palette, (x, y) => 0);
                }
                Directory.CreateDirectory(run.FullPath("beta"));

                // With no folder argument the compiler shows the menu, and an empty answer
                // compiles nothing, as the alpha-out check confirms.
                string menu = run.Run("\n");
                Assert.Contains("Compile Project Selection:", menu);
                Assert.Contains("1: alpha", menu);
                Assert.DoesNotContain("beta", menu);
                // mytemplate has the same files as alpha but must still be left out of the menu,
                // while beta is left out because it has no project files at all.
                Assert.DoesNotContain("mytemplate", menu);
                Assert.Contains("B: From Base Image", menu);
                Assert.False(Directory.Exists(run.FullPath("alpha-out")));

                Assert.Contains("Success.", run.Run("1\n"));
                Assert.True(File.Exists(run.FullPath("alpha-out/data/project.dat")));

                // 7 matches no menu entry.
                Assert.Contains("Fatal error.", run.Run("7\n"));
            }
        }

        [Fact]
        public void UnknownKeyStopsTheCompileWithItsLine()
        {
            using (var run = new CompilerRun())
            {
                SampleProject.Write(run);
                run.Write("game/project.txt", SampleProject.ProjectTxt.Replace("framewait=2", "framewait=2\nbogus=1"));

                string output = run.Run("", "game");

                Assert.Contains("Fatal error parsing bogus=1 on line 4", output);
                Assert.Contains("Unknown project key bogus", output);
                Assert.DoesNotContain("Success.", output);
            }
        }
    }
}
