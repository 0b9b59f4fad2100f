/*
 * Runs the compiler, one process per case, on the sample project with a single project.txt line
 * swapped, and checks that each broken rule prints its message and no "Success.". A second test
 * compiles two dialogue lines and reads their instructions back out of project.vm by searching for
 * the text bytes. Every test works in its own CompilerRun folder and writes the sample project
 * first, so the files it overwrites must be written after SampleProject.Write.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Scorpion.Tests
{
    public class CompileRuleTests
    {
        [Theory]
        [InlineData("source=digits.png", "source=font.png", "Numberfont digits is not a multiple of ten size")]
        [InlineData("[panel hud]", "[project]", "Project settings must come first")]
        [InlineData("[panelelement hud:score]", "[panelelement menu:score]", "Panel not defined: menu")]
        [InlineData("anim_idleright=walk", "anim_idleleft=walk", "No idle or walk animation defined for actor hero's default lookdir")]
        [InlineData("solid=true", "solid=true\ndivert_playerhit=nowhere", "Cannot find knot for nowhere")]
        public void ProjectRulesStopTheCompile(string line, string replacement, string message)
        {
            using (var run = new CompilerRun())
            {
                SampleProject.Write(run);
                // string.Replace swaps every occurrence of the line, and a line that does not
                // occur leaves the project unchanged. In that case the compile succeeds and the
                // message assertion fails, so each case's first argument must occur in ProjectTxt.
                run.Write("game/project.txt", SampleProject.ProjectTxt.Replace(line, replacement));

                string output = run.Run("", "game");

                Assert.Contains(message, output);
                Assert.DoesNotContain("Success.", output);
            }
        }

        [Fact]
        public void ASpaceInTheSpeakerPartMakesTheLineNarration()
        {
            using (var run = new CompilerRun())
            {
                SampleProject.Write(run);
                run.Write("game/project.txt", SampleProject.ProjectTxt.Replace("talkpad_choiceoffset=16", "talkpad_choiceoffset=16\ntalkpad_portraitroot=faces"));
                run.Write("game/project.ink", "VAR score = 0\n== meet ==\nhero: Hi\nold man: Yo\n-> end\n");
                // Both speakers get a portrait, so a zero portrait for the second line can only
                // come from the space in its speaker part, not from a missing image.
                foreach (string face in new[] { "hero", "old man" })
                    run.Png("game/faces/" + face + ".png", 16, 16, SampleProject.Palette, (x, y) => 1);

                Assert.Contains("Success.", run.Run("", "game"));

                byte[] vm = File.ReadAllBytes(run.FullPath("out/data/project.vm"));
                // Dialogue: opcode 10, the portrait's image number (0 for none), the text.
                int hero = IndexOf(vm, Encoding.ASCII.GetBytes("Hi")) - 4;
                Assert.Equal(new byte[] { 0, 10 }, vm.Skip(hero).Take(2));
                Assert.NotEqual(0, vm[hero + 2] << 8 | vm[hero + 3]);
                int narration = IndexOf(vm, Encoding.ASCII.GetBytes("old man: Yo")) - 4;
                // The whole line, speaker included, stays as the text, and the portrait word is 0.
                Assert.Equal(new byte[] { 0, 10, 0, 0 }, vm.Skip(narration).Take(4));
            }
        }

        /// <summary>
        /// Compares the needle at every start position and returns the first match, or -1 if there
        /// is none.
        /// </summary>
        static int IndexOf(byte[] haystack, byte[] needle)
        {
            for (int i = 0; i + needle.Length <= haystack.Length; i++)
                if (haystack.Skip(i).Take(needle.Length).SequenceEqual(needle))
                    return i;
            return -1;
        }
    }
}
