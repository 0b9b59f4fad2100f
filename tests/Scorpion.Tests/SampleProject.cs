/*
 * Holds the text and images of a small game project and writes them into a CompilerRun's folder.
 * The sections of ProjectTxt refer to each other and to files that Write creates. The animation
 * uses sprites/a.png and b.png, level town reads maps/town.tmx, the panel element names the digits
 * number font, and both the actor hero and the map's dialogue event divert to the ink knot meet.
 * Most images are drawn by palette index through run.Png; the font is drawn directly in white and
 * red.
 */
using System.Drawing;

namespace Scorpion.Tests
{
    /// <summary>
    /// A small game project with every kind of section the compiler reads.
    /// </summary>
    static class SampleProject
    {
        /// <summary>
        /// Order matters: the index functions in Write pick colours by position, so 2 is red and 3
        /// is lime.
        /// </summary>
        public static readonly Color[] Palette = { Color.Black, Color.White, Color.Red, Color.Lime, Color.Blue };

        /// <summary>
        /// Values may carry a trailing // remark, as talkpad_font and image1 do, and image2 adds
        /// two numbers after the file name.
        /// </summary>
        public const string ProjectTxt = @"[project]
output=out
framewait=2
talkpad=talkpad.png
talkpad_font=font.png   // glyphs of codes 0-127
talkpad_textmaxwidth=200
talkpad_textmaxlines=2
talkpad_textyspacing=10
talkpad_choiceoffset=16

[animation walk]
image1=sprites/a.png   // the first frame
delay1=5
image2=sprites/b.png:2:3
delay2=6

[actor hero]
class=player
speed=1.5
anim_idleright=walk
divert_playerdialogue=meet

[block crate]
source=blocks.png:16:0
solid=true

[numberfont digits]
source=digits.png

[level town]
source=maps/town.tmx

[panel hud]
source=panel.png
option1=10:20

[panelelement hud:score]
numberfont=digits
digits=3
";

        /// <summary>
        /// The knot meet is the target of the hero's divert_playerdialogue and of the map's
        /// dialogue event. Its choices lead to end or back to meet.
        /// </summary>
        public const string ProjectInk = @"CONST maxscore = 4*8
VAR score = 5
VAR met = false
== meet ==
{score > 3:
~ score = score + 1
}
hero: Hello there
+ Bye-bye -> end
+ {met == 0} Again -> meet
-> end
";

        /// <summary>
        /// A 2 by 2 map of 16-pixel tiles. Tileset ids 2 and 3 are gids 3 and 4, so the objects
        /// layer's 3 and 4 place a crate block and the hero actor.
        /// </summary>
        const string Map = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<map width=""2"" height=""2"" tilewidth=""16"" tileheight=""16"">
 <tileset firstgid=""1"" name=""t"" tilewidth=""16"" tileheight=""16"" tilecount=""4"" columns=""4"">
  <image source=""tiles.png""/>
  <tile id=""2"" type=""block""><properties><property name=""name"" value=""crate""/></properties></tile>
  <tile id=""3"" type=""actor""><properties><property name=""name"" value=""hero""/></properties></tile>
 </tileset>
 <layer name=""map"" width=""2"" height=""2""><data encoding=""csv"">1,2,2,1</data></layer>
 <layer name=""foreground"" width=""2"" height=""2""><data encoding=""csv"">0,2,0,0</data></layer>
 <layer name=""objects"" width=""2"" height=""2""><data encoding=""csv"">0,3,4,0</data></layer>
 <objectgroup name=""events"">
  <object id=""1"" type=""dialogue"" x=""0"" y=""0"" width=""16"" height=""16""><properties><property name=""divert"" value=""meet""/></properties></object>
 </objectgroup>
</map>";

        /// <summary>Lays the project out in folder "game" of the run's working folder.</summary>
        public static void Write(CompilerRun run)
        {
            run.Write("game/project.txt", ProjectTxt);
            run.Write("game/project.ink", ProjectInk);
            run.Write("game/maps/town.tmx", Map);
            // run.Png takes a size, the palette and a function that maps each pixel to a palette
            // index.
            run.Png("game/project_palette.png", 16, 16, Palette, (x, y) => 0);
            run.Png("game/talkpad.png", 32, 8, Palette, (x, y) => x % 2);
            run.Png("game/panel.png", 18, 8, Palette, (x, y) => 2);
            run.Png("game/sprites/a.png", 16, 16, Palette, (x, y) => 2);
            run.Png("game/sprites/b.png", 16, 16, Palette, (x, y) => 3);
            // Two 16-pixel halves, white then blue.
            run.Png("game/blocks.png", 32, 16, Palette, (x, y) => x < 16 ? 1 : 4);
            // The colour alternates white and red every 8 pixels, giving ten bands across 80
            // pixels.
            run.Png("game/digits.png", 80, 8, Palette, (x, y) => 1 + x / 8 % 2);
            // Four 16-pixel tiles of indices 1-4, each its own colour, matching the map's
            // four-column tileset.
            run.Png("game/maps/tiles.png", 64, 16, Palette, (x, y) => 1 + x / 16);
            Font(run, "game/font.png");
        }

        /// <summary>
        /// Four rows of 32 glyphs, 4 pixels wide and 4 high: each row is a marker line whose
        /// colour changes at every glyph, then the glyph rows; column 0 of the glyph rows is clear.
        /// </summary>
        static void Font(CompilerRun run, string relative)
        {
            // Each glyph row takes 5 lines, one marker line and four glyph lines, so four rows
            // need 20. The width is 33 glyphs of 4 pixels.
            using (var bm = new Bitmap(33 * 4, 20))
            {
                for (int row = 0; row < 4; row++)
                    for (int x = 0; x < bm.Width; x++)
                    {
                        // The marker colour flips every 4 pixels, once per glyph.
                        bm.SetPixel(x, row * 5, x / 4 % 2 == 0 ? Color.White : Color.Red);
                        // Draws one white dot per glyph, in its third column on its second glyph
                        // line.
                        if (x % 4 == 2)
                            bm.SetPixel(x, row * 5 + 2, Color.White);
                    }
                bm.Save(run.FullPath(relative), System.Drawing.Imaging.ImageFormat.Png);
            }
        }
    }
}
