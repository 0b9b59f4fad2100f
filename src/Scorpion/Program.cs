/*
 * Compiles one project folder into game output. It picks the folder from the first argument or
 * from a console menu, loads project_palette.png into the shared OutputProject.Instance, then
 * reads project.txt in file order. Bracketed headers set a mode and create the current object for
 * that section, and key = value lines are routed by that mode into that object or into project
 * settings. After parsing, number fonts are cut into digit images, the queued ink scripts are
 * parsed, and OutputProject.Instance.Export writes the result. Any exception prints its text and
 * waits for a key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using Scorpion.Export;
using Scorpion.Import;

namespace Scorpion
{
    class Program
    {
        /// <summary>
        /// Set once, before project.txt is read, to the chosen folder plus a trailing '/', so every
        /// path below is formed as ImportFolder + file name.
        /// </summary>
        public static string ImportFolder = null;
        /// <summary>
        /// Null until the project section's output key is read; it then ends in '/'.
        /// </summary>
        public static string OutputFolder = null;
        /// <summary>
        /// The data/ subfolder of OutputFolder, created together with it.
        /// </summary>
        public static string OutputFolderData = null;

        /// <summary>
        /// Section modes for the parser. mode starts at output_project, so key lines before any
        /// header are project settings; the values only need to differ from each other.
        /// </summary>
        const int output_project = 0;
        const int output_actor = 1;
        const int output_block = 2;
        const int output_level = 3;
        const int output_animation = 4;
        const int output_panelelement = 5;
        const int output_panel = 6;
        const int output_gameMusic = 7;
        const int output_anim5 = 8;
        const int output_sound = 9;
        const int output_numberfont = 10;

        /// <summary>
        /// Ink files to parse, taken from the front of the list after project.txt has been read;
        /// the loop re-reads Count on each pass, so entries added during Ink.Parse are parsed too.
        /// </summary>
        public static List<string> InkScripts = new List<string>();
        
        static void Main(string[] args)
        {
            try
            {
                // Without arguments the user picks a folder from a menu or chooses a generator
                // instead; with an argument that folder is compiled directly.
                if (args.Length == 0)
                {
                    List<string> compileFolders = new List<string>();
                    // Keeps subfolders of the working directory that hold a project.txt and whose
                    // name does not contain 'template' in any letter case. GetDirectories(".")
                    // yields paths starting with "./", which is why the menu prints Substring(2).
                    foreach (string dir in Directory.GetDirectories("."))
                    {
                        if (File.Exists(dir + "/project.txt") && !dir.ToLower().Contains("template"))
                        {
                            compileFolders.Add(dir);
                        }
                    }

                    Console.WriteLine("-----------------------------------");
                    Console.WriteLine("Scorpion Compiler Pre-Release Alpha");
                    Console.WriteLine("-----------------------------------");
                    Console.WriteLine("");

                    if (compileFolders.Count > 0)
                    {
                        Console.WriteLine("Compile Project Selection:");
                        // Menu numbers start at 1 and follow compileFolders order; the selection
                        // subtracts 1 again, so typing 2 picks compileFolders[1].
                        int counter = 1;
                        foreach (string p in compileFolders)
                        {
                            Console.WriteLine("{0}: {1}", counter, p.Substring(2));
                            counter++;
                        }
                    }

                    Console.WriteLine("");

                    Console.WriteLine("Generate Project Selection:");
                    Console.WriteLine("B: From Base Image");

                    var userInput = Console.ReadLine().ToLower();

                    // Empty or blank input quits without compiling anything.
                    if (string.IsNullOrWhiteSpace(userInput))
                    {
                        return;
                    }

                    // Only the first character decides between the generators, so 'bitmap' also
                    // picks B, and 'z' runs Backbone.FromBackbone although the menu does not print
                    // it. Any other input is treated as a menu number.
                    var userInputSub = userInput.Substring(0, 1);

                    if (userInputSub == "b")
                    {
                        ImportBase.FromBitmap();
                        return;
                    }
                    else if (userInputSub == "z")
                    {
                        Backbone.FromBackbone();
                        return;
                    }
                    else
                    {
                        // The whole input, not just its first character, is parsed as the number;
                        // text that is not an integer, or a number outside 1 to Count, throws and
                        // reaches the outer catch.
                        ImportFolder = compileFolders[int.Parse(userInput) - 1] + "/";
                    }                    
                }
                else
                {
                    // Only the first argument is used; any others are ignored.
                    ImportFolder = args[0] + "/";
                }

                Console.WriteLine("Compiling project folder at " + ImportFolder);

                // Constructed before anything reads OutputProject.Instance; every later step reads
                // or fills that shared instance.
                new OutputProject();

                // The project palette is required up front because many sections fall back to it.
                if (!File.Exists(ImportFolder + "project_palette.png"))
                {
                    throw new Exception("project_palette.png file does not exist for the project");
                }

                // The bitmap is disposed as soon as SetPalette returns, so only what SetPalette
                // stores in ProjectPalette outlives this block.
                using (Bitmap projectPalette = new Bitmap(ImportFolder + "project_palette.png"))
                {
                    Function.SetPalette(OutputProject.Instance.ProjectPalette, projectPalette);
                }

                // ReadLines streams the file lazily, so lines are handled one at a time in file
                // order.
                IEnumerable<string> raw = File.ReadLines(ImportFolder + "project.txt");

                // The object being filled for each section kind. A header replaces the one for its
                // kind and leaves the others as they were; key lines write to the one matching the
                // current mode, except panel element images, which use the most recent panel's
                // palette.
                GameActor thisActor = null;
                GameBlock thisBlock = null;
                string thisLevel = null;
                GamePanelElement thisPanelElement = null;
                GameAnimation thisAnim = null;
                GamePanel thisPanel = null;
                GameMusic thisMusic = null;
                GameAnim5 thisAnim5 = null;
                GameSound thisSound = null;
                GameNumberFont thisNumberFont = null;

                // Palette for image keys in the current animation section; reset to the project
                // palette by each [animation] header and replaced by that section's palette key.
                List<Color> animPalette = null;

                int mode = 0;
                // Counts every physical line, blank and comment lines included, so the error
                // message points at the real line in project.txt.
                int lineNumber = 0;

                foreach (string r in raw)
                {
                    lineNumber++;
                    try
                    {
                        // Truly empty lines are skipped here; lines of only spaces or only a
                        // comment are caught by the check after trimming.
                        if (string.IsNullOrEmpty(r))
                        {
                            continue;
                        }

                        // Trims and lowercases the whole line, then keeps only the text before the
                        // first '//'. For example '  Speed = 2 // fast' becomes 'speed = 2'. All
                        // names and file paths taken from project.txt are therefore lowercase, and
                        // a value containing '//' is cut at that point.
                        string line = Function.Split(r.Trim().ToLower().Replace("//", "\n"), "\n")[0].Trim();

                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }
                        else if (line == "[project]")
                        {
                            // [project] is accepted only while no other section header has been
                            // read yet.
                            if (mode != output_project)
                            {
                                throw new Exception("Project settings must come first");
                            }
                        }
                        else if (line.StartsWith("[actor "))
                        {
                            // The name is what remains after removing the '[actor ' prefix and
                            // every ']'. With 'a:b' the two colon-separated names are passed to
                            // GameActor.Clone in that order; without a colon a new actor is made.
                            string actorExtract = line.Replace("[actor ", "").Replace("]", "").Trim();

                            if (actorExtract.Contains(":"))
                            {
                                string[] actorExtractSplit = actorExtract.Split(':');
                                thisActor = GameActor.Clone(actorExtractSplit[0].Trim(), actorExtractSplit[1].Trim());
                            }
                            else
                            {
                                thisActor = new GameActor(actorExtract);
                            }
                            mode = output_actor;
                        }
                        else if (line.StartsWith("[block "))
                        {
                            string blockExtract = line.Replace("[block ", "").Replace("]", "").Trim();
                            thisBlock = new GameBlock(blockExtract);
                            mode = output_block;
                        }
                        else if (line.StartsWith("[level "))
                        {
                            mode = output_level;
                            // The level name is kept as a plain string; the level's source and
                            // palette lines use it as the map name.
                            thisLevel = line.Replace("[level ", "").Replace("]", "").Trim().ToLower();
                        }
                        else if (line.StartsWith("[animation "))
                        {
                            mode = output_animation;
                            thisAnim = new GameAnimation(line.Replace("[animation ", "").Replace("]", "").Trim().ToLower(), false);
                            animPalette = OutputProject.Instance.ProjectPalette;
                        }
                        else if (line.StartsWith("[panelelement "))
                        {
                            mode = output_panelelement;
                            string panelElementExtract = line.Replace("[panelelement ", "").Replace("]", "").Trim().ToLower();
                            thisPanelElement = new GamePanelElement(panelElementExtract);
                        }
                        else if (line.StartsWith("[panel "))
                        {
                            mode = output_panel;
                            string panelExtract = line.Replace("[panel ", "").Replace("]", "").Trim().ToLower();
                            thisPanel = new GamePanel(panelExtract);
                        }
                        else if (line.StartsWith("[music "))
                        {
                            mode = output_gameMusic;
                            string musicExtract = line.Replace("[music ", "").Replace("]", "").Trim().ToLower();
                            thisMusic = new GameMusic(musicExtract);
                        }
                        else if (line.StartsWith("[anim5 "))
                        {
                            mode = output_anim5;
                            string anim5extract = line.Replace("[anim5 ", "").Replace("]", "").Trim().ToLower();
                            thisAnim5 = new GameAnim5(anim5extract);
                        }
                        else if (line.StartsWith("[sound"))
                        {
                            mode = output_sound;
                            string soundExtract = line.Replace("[sound ", "").Replace("]", "").Trim().ToLower();
                            thisSound = new GameSound(soundExtract);
                        }
                        else if (line.StartsWith("[numberfont"))
                        {
                            mode = output_numberfont;
                            string numberFontExtract = line.Replace("[numberfont ", "").Replace("]", "").Trim().ToLower();
                            thisNumberFont = new GameNumberFont(numberFontExtract);
                        }
                        else if (line.StartsWith("["))
                        {
                            // Any other bracketed line is rejected as an unknown section type.
                            throw new Exception("Unknown type: " + line);
                        }
                        else if (line.Contains("="))
                        {
                            // split has at least two parts because the line contains '='; text
                            // after a second '=' is dropped, and 'key=' gives an empty value.
                            string[] split = line.Split('=');

                            string key = split[0].Trim().ToLower();
                            string value = null;

                            if (line.Length > 1)
                            {
                                value = split[1].Trim().ToLower();
                            }

                            // Dispatch by the most recent header. Project, actor, block and panel
                            // sections throw on an unknown key, while level, animation, number
                            // font, panel element, music, anim5 and sound sections ignore keys
                            // they do not handle.
                            switch (mode)
                            {
                                case output_project:
                                    switch (key)
                                    {
                                        case "output":
                                            // Output paths are built by adding slashes, so the
                                            // value is a folder path without a trailing separator.
                                            // The runtime files are overwritten on every compile.
                                            OutputFolder = value + "/";
                                            OutputFolderData = OutputFolder + "data/";
                                            Directory.CreateDirectory(OutputFolder);
                                            Directory.CreateDirectory(OutputFolderData);
                                            // game.exe and game.exe.info are read from the working
                                            // directory, not from the project folder.
                                            File.Copy("game.exe", OutputFolder + "game.exe", true);
                                            File.Copy("game.exe.info", OutputFolder + "game.exe.info", true);
                                            break;
                                        // Exports the talkpad image and loads its colours into
                                        // TalkpadPalette; talkpad_font and the talkpad indicator
                                        // keys read TalkpadPalette when their own line is parsed,
                                        // so this key must come before them.
                                        case "talkpad":
                                            OutputGFX.Export(value, "talkpad", "gfx");
                                            using (Bitmap talkpadBitmap = new Bitmap(ImportFolder + value))
                                            {
                                                Function.SetPalette(OutputProject.Instance.TalkpadPalette, talkpadBitmap);
                                            }
                                            break;
                                        case "framewait":
                                            // Actor speed and accel values are multiplied by
                                            // FrameWait as they are parsed, so framewait must
                                            // appear before the actor sections it should affect.
                                            OutputProject.Instance.FrameWait = Int32.Parse(value);
                                            break;
                                        case "talkpad_font":
                                            using (Bitmap talkpadFontBitmap = new Bitmap(ImportFolder + value))
                                            {
                                                // The sheet bitmap is disposed once LoadTalkpadFont
                                                // has cut its glyph images out of it.
                                                LoadTalkpadFont(talkpadFontBitmap, OutputProject.Instance.TalkpadPalette);
                                            }
                                            break;
                                        case "talkpad_textx":
                                            OutputProject.Instance.Talkpad_TextX = Int32.Parse(value);
                                            break;
                                        case "talkpad_texty":
                                            OutputProject.Instance.Talkpad_TextY = Int32.Parse(value);
                                            break;
                                        case "talkpad_textyspacing":
                                            OutputProject.Instance.Talkpad_TextYSpacing = Int32.Parse(value);
                                            break;
                                        case "talkpad_textmaxwidth":
                                            OutputProject.Instance.Talkpad_TextMaxWidth = Int32.Parse(value);
                                            break;
                                        case "talkpad_textmaxlines":
                                            OutputProject.Instance.Talkpad_TextMaxLines = Int32.Parse(value);
                                            break;
                                        case "talkpad_choiceoffset":
                                            OutputProject.Instance.Talkpad_ChoiceOffset = Int32.Parse(value);
                                            break;
                                        case "talkpad_choiceindicator":
                                            OutputProject.Instance.Talkpad_ChoiceIndicator = GameImage.Parse(value, OutputProject.Instance.TalkpadPalette);
                                            break;
                                        case "talkpad_fireindicator":
                                            OutputProject.Instance.Talkpad_FireIndicator = GameImage.Parse(value, OutputProject.Instance.TalkpadPalette);
                                            break;
                                        case "talkpad_portraitroot":
                                            OutputProject.Instance.Talkpad_PortraitRoot = value;
                                            break;
                                        case "talkpad_portraitx":
                                            OutputProject.Instance.Talkpad_PortraitX = Int32.Parse(value);
                                            break;
                                        case "talkpad_portraity":
                                            OutputProject.Instance.Talkpad_PortraitY = Int32.Parse(value);
                                            break;
                                        case "context_dialogue":
                                            // Context images use the project palette, unlike the
                                            // talkpad images above.
                                            OutputProject.Instance.Context_Dialogue = GameImage.Parse(value, OutputProject.Instance.ProjectPalette);
                                            break;
                                        case "context_interact":
                                            OutputProject.Instance.Context_Interact = GameImage.Parse(value, OutputProject.Instance.ProjectPalette);
                                            break;
                                        case "divert_escape":
                                            OutputProject.Instance.Divert_Escape = value;
                                            break;
                                        case "spriterfile":
                                            Spriter.Parse(value);
                                            break;
                                        case "animationendtrigger":
                                            // Format 'name : target'; for example 'walk:idle'
                                            // stores AnimationEndTriggers["walk"] = "idle". A
                                            // value without ':' throws and is reported with its
                                            // line, and a repeated name is assigned again through
                                            // the indexer.
                                            string[] animationEnd = value.Split(':');
                                            OutputProject.Instance.AnimationEndTriggers[animationEnd[0].Trim().ToLower()] = animationEnd[1].Trim().ToLower();
                                            break;
                                        default:
                                            throw new Exception("Unknown project key " + key);
                                    }
                                    break;
                                case output_actor:
                                    switch (key)
                                    {
                                        case "class":
                                            thisActor.ClassType = value.ToEnum<ClassTypes>();
                                            break;
                                        case "speed":
                                            // Sets all four directions, scaled by FrameWait: speed
                                            // = 1.5 with framewait = 2 gives 3.0. speed_x and
                                            // speed_y overwrite only their pair, so they must
                                            // follow speed to keep their values.
                                            thisActor.SpeedRight = thisActor.SpeedLeft = thisActor.SpeedUp = thisActor.SpeedDown = double.Parse(value) * OutputProject.Instance.FrameWait;
                                            break;
                                        case "speed_x":
                                            thisActor.SpeedRight = thisActor.SpeedLeft = double.Parse(value) * OutputProject.Instance.FrameWait;
                                            break;
                                        case "speed_y":
                                            thisActor.SpeedUp = thisActor.SpeedDown = double.Parse(value) * OutputProject.Instance.FrameWait;
                                            break;
                                        case "accel":
                                            // Scaled and paired exactly like the speed keys, with
                                            // the same ordering rule against accel_x and accel_y.
                                            thisActor.AccelLeft = thisActor.AccelUp = thisActor.AccelRight = thisActor.AccelDown = double.Parse(value) * OutputProject.Instance.FrameWait;
                                            break;
                                        case "accel_x":
                                            thisActor.AccelLeft = thisActor.AccelRight = double.Parse(value) * OutputProject.Instance.FrameWait;
                                            break;
                                        case "accel_y":
                                            thisActor.AccelUp = thisActor.AccelDown = double.Parse(value) * OutputProject.Instance.FrameWait;
                                            break;
                                        case "nudge_x":
                                            thisActor.NudgeX = Int32.Parse(value);
                                            break;
                                        case "nudge_y":
                                            thisActor.NudgeY = Int32.Parse(value);
                                            break;

                                        case "attackdelay":
                                            thisActor.AttackDelay = Int32.Parse(value);
                                            break;
                                        case "movetype":
                                            thisActor.MoveType = value.ToEnum<MoveTypes>();
                                            break;
                                        case "colltype":
                                            thisActor.CollType = value.ToEnum<CollisionTypes>();
                                            break;
                                        case "hitbox_height":
                                            thisActor.HitBox.Height = Int32.Parse(value);
                                            break;
                                        case "hitbox_width":
                                            thisActor.HitBox.Width = Int32.Parse(value);
                                            break;
                                        case "hitbox_x":
                                            thisActor.HitBox.X = Int32.Parse(value);
                                            break;

                                        case "hitbox_y":
                                            thisActor.HitBox.Y = Int32.Parse(value);
                                            break;
                                        case "collbox_height":
                                            thisActor.CollBox.Height = Int32.Parse(value);
                                            break;
                                        case "collbox_width":
                                            thisActor.CollBox.Width = Int32.Parse(value);
                                            break;
                                        case "collbox_x":
                                            thisActor.CollBox.X = Int32.Parse(value);
                                            break;
                                        case "collbox_y":
                                            thisActor.CollBox.Y = Int32.Parse(value);
                                            break;
                                        case "talkbox_height":
                                            thisActor.TalkBox.Height = Int32.Parse(value);
                                            break;
                                        case "talkbox_width":
                                            thisActor.TalkBox.Width = Int32.Parse(value);
                                            break;
                                        case "talkbox_x":
                                            thisActor.TalkBox.X = Int32.Parse(value);
                                            break;
                                        case "talkbox_y":
                                            thisActor.TalkBox.Y = Int32.Parse(value);
                                            break;
                                        case "divert_playerdialogue":
                                            thisActor.DivertPlayerDialogue = value;
                                            break;
                                        case "divert_playercollision":
                                            thisActor.DivertPlayerCollision = value;
                                            break;
                                        case "divert_playerprojectilecollision":
                                            thisActor.DivertPlayerProjectileCollision = value;
                                            break;
                                        case "divert_outofscreen":
                                            thisActor.DivertOutOfScreen = value;
                                            break;
                                        case "divert_attack":
                                            thisActor.DivertAttack = value;
                                            break;
                                        case "divert_spawn":
                                            thisActor.DivertSpawn = value;
                                            break;
                                        case "divert_playerhit":
                                            thisActor.DivertPlayerHit = value;
                                            break;
                                        case "divert_timer":
                                            thisActor.DivertTimer = value;
                                            break;
                                        case "timer":
                                            // Multiplied by 50 and truncated toward zero: 0.5
                                            // gives 25 and 0.03 gives 1. The panel fadein and
                                            // fadeout and anim5 framedelay keys convert the same
                                            // way.
                                            thisActor.Timer = (int) (double.Parse(value) * 50);
                                            break;
                                        case "max":
                                            thisActor.Max = Int32.Parse(value);
                                            break;
                                        case "anim_spawn":
                                            // The spawn animation is stored in the Idles array at
                                            // the LOOK_DEFAULT slot rather than in a field of its
                                            // own.
                                            thisActor.Idles[(int)LookDirs.LOOK_DEFAULT] = value;
                                            break;
                                        case "lookdir":
                                            thisActor.DefaultLookDir = value.ToEnum<LookDirs>();
                                            break;
                                        default:
                                            // Handles 'anim_idle', 'anim_walk' and 'anim_attack'
                                            // followed by a direction. After the prefix is
                                            // removed, the remaining direction text is converted
                                            // with ToEnum<LookDirs> and its numeric value indexes
                                            // Idles, Walks or Attacks. anim_spawn is matched by
                                            // its own case before this one.
                                            if (key.StartsWith("anim_"))
                                            {
                                                string animKey = key.Substring(5);
                                                string[] extractLook;

                                                if (animKey.StartsWith("idle"))
                                                {
                                                    animKey = animKey.Substring(4);
                                                    extractLook = thisActor.Idles;
                                                }
                                                else if (animKey.StartsWith("walk"))
                                                {
                                                    animKey = animKey.Substring(4);
                                                    extractLook = thisActor.Walks;
                                                }
                                                else if (animKey.StartsWith("attack"))
                                                {
                                                    animKey = animKey.Substring(6);
                                                    extractLook = thisActor.Attacks;
                                                }
                                                else
                                                {
                                                    // An anim_ key whose remainder does not begin with
                                                    // idle, walk or attack is rejected.
                                                    throw new Exception("Unknown actor key: " + key);
                                                }

                                                extractLook[(int)animKey.ToEnum<LookDirs>()] = value;
                                            }
                                            else throw new Exception("Unknown actor key: " + key);
                                            break;
                                    }
                                    break;
                                case output_block:
                                    switch (key)
                                    {
                                        case "source":
                                            // Block sources are resolved against ImportFolder
                                            // here, whereas a level source is handed to
                                            // Tiled.ParseMap as written.
                                            thisBlock.ParseSource(ImportFolder + value);
                                            break;
                                        case "solid":
                                            // bool.Parse accepts only 'true' or 'false'; anything
                                            // else throws and is reported with its line.
                                            thisBlock.IsSolid = bool.Parse(value);
                                            break;
                                        case "pushvar":
                                            thisBlock.PushVar = value;
                                            break;
                                        case "divert_playerhit":
                                            thisBlock.Divert_PlayerHit = value;
                                            break;
                                        case "divert_playercollision":
                                            thisBlock.Divert_PlayerCollision = value;
                                            break;
                                        case "divert_playerprojectilecollision":
                                            thisBlock.Divert_PlayerProjectileCollision = value;
                                            break;
                                        default:
                                            throw new Exception("Unknown block key: " + key);
                                    }
                                    break;
                                case output_level:
                                    switch (key)
                                    {
                                        case "source":
                                            Tiled.ParseMap(OutputProject.Instance.ProjectPalette, value, thisLevel);
                                            break;
                                        case "palette":
                                            using (Bitmap levelPalette = new Bitmap(ImportFolder + value))
                                            {
                                                // Reads Maps[thisLevel] at this point, so it finds
                                                // the map only if one is already stored under this
                                                // level's name.
                                                Function.SetPalette(OutputProject.Instance.Maps[thisLevel].OverridePalette, levelPalette);
                                            }
                                            break;
                                    }
                                    break;
                                case output_animation:
                                    // A palette line does not stop the checks below. It replaces
                                    // animPalette for image lines that follow it, while frames
                                    // listed earlier keep the palette they were parsed with.
                                    if (key == "palette")
                                    {
                                        animPalette = new List<Color>();
                                        using (Bitmap animPaletteBitmap = new Bitmap(ImportFolder + value))
                                        {
                                            Function.SetPalette(animPalette, animPaletteBitmap);
                                        }
                                    }

                                    if (key.StartsWith("image"))
                                    {
                                        // Frame numbers are 1-based in the file: 'image1' fills
                                        // AnimFrames[0]. A bare 'image' key with no number throws
                                        // on the parse.
                                        int frameID = Int32.Parse(key.Substring(5)) - 1;
                                        thisAnim.AnimFrames[frameID] = GameImage.Parse(value, animPalette);
                                    }
                                    else if (key.StartsWith("delay"))
                                    {
                                        int delayID = Int32.Parse(key.Substring(5)) - 1;
                                        // Delays are halved with integer division, so 'delay3 = 5'
                                        // stores 2 in AnimDelays[2].
                                        thisAnim.AnimDelays[delayID] = Int32.Parse(value) / 2;
                                    }
                                    break;
                                case output_numberfont:
                                    switch (key)
                                    {
                                        case "source":
                                            // Not disposed here, because the glyph loop after
                                            // parsing cuts digit images out of this bitmap.
                                            thisNumberFont.Source = new Bitmap(ImportFolder + value);
                                            break;
                                        case "palette":
                                            thisNumberFont.Palette = new List<Color>();
                                            using (Bitmap numberFontPalette = new Bitmap(ImportFolder + value))
                                            {
                                                Function.SetPalette(thisNumberFont.Palette, numberFontPalette);
                                            }
                                            break;
                                    }
                                    break;
                                case output_panelelement:
                                    switch (key)
                                    {
                                        case "numberfont":
                                            thisPanelElement.NumberFont = value.Trim().ToLower();
                                            break;
                                        case "digits":
                                            thisPanelElement.Digits = Int32.Parse(value);
                                            break;
                                        case "counter2animation":
                                            // Resolved to a numeric id when this line is read,
                                            // from whatever Animations holds at that moment.
                                            thisPanelElement.Counter2Anim = OutputProject.Instance.Animations[value].NumericID;
                                            break;
                                        case "counter2":
                                            // Panel element images use the palette of the most
                                            // recent [panel] section; before any [panel] header
                                            // thisPanel is null and this throws, reported with its
                                            // line.
                                            thisPanelElement.Counter2 = GameImage.Parse(value, thisPanel.Palette);
                                            break;
                                        case "counter1animation":
                                            thisPanelElement.Counter1Anim = OutputProject.Instance.Animations[value].NumericID;
                                            break;
                                        case "counter1":
                                            thisPanelElement.Counter1 = GameImage.Parse(value, thisPanel.Palette);
                                            break;
                                        case "icon":
                                            thisPanelElement.Icon = GameImage.Parse(value, thisPanel.Palette);
                                            break;
                                        case "x":
                                            thisPanelElement.X = Int32.Parse(value);
                                            break;
                                        case "y":
                                            thisPanelElement.Y = Int32.Parse(value);
                                            break;
                                        case "xspacing":
                                            thisPanelElement.XSpacing = Int32.Parse(value);
                                            break;
                                        case "yspacing":
                                            thisPanelElement.YSpacing = Int32.Parse(value);
                                            break;
                                    }

                                    break;
                                case output_panel:
                                    switch (key)
                                    {
                                        case "source":
                                            // Only the file name is stored; the icon key opens it
                                            // later to read the panel palette.
                                            thisPanel.SourceImage = value;
                                            break;
                                        case "fadein":
                                            thisPanel.FadeIn = (int)(double.Parse(value) * 50);
                                            break;
                                        case "fadeout":
                                            thisPanel.FadeOut = (int)(double.Parse(value) * 50);
                                            break;
                                        default:
                                            if (key.StartsWith("option"))
                                            {
                                                // The number after 'option' must parse as an
                                                // integer; options are appended in the order their
                                                // lines appear.
                                                int optionID = Int32.Parse(key.Substring(6));
                                                thisPanel.GamePanelOptions.Add(new GamePanelOption(value));
                                            }
                                            else if (key == "icon")
                                            {
                                                // The icon is parsed against the palette read from
                                                // the panel's source image, so source must be set on
                                                // an earlier line.
                                                if (thisPanel.SourceImage == null)
                                                {
                                                    throw new Exception("Menu source must be set before menu icon");
                                                }

                                                List<Color> gamePanelPalette = new List<Color>();

                                                using (Bitmap panelSource = new Bitmap(ImportFolder + thisPanel.SourceImage))
                                                {
                                                    Function.SetPalette(gamePanelPalette, panelSource);
                                                }
                                                thisPanel.Icon = GameImage.Parse(value, gamePanelPalette);
                                            }
                                            else
                                            {
                                                throw new Exception("Unknown panel option: " + key);
                                            }
                                            break;
                                    }
                                    break;
                                case output_gameMusic:
                                    switch (key)
                                    {
                                        case "source":
                                            thisMusic.SourceSong = value;
                                            break;
                                        case "channels":
                                            thisMusic.NumberOfChannels = Int32.Parse(value);
                                            break;
                                    }
                                    break;
                                case output_anim5:
                                    switch (key)
                                    {
                                        case "source":
                                            thisAnim5.Source = value;
                                            break;
                                        case "framedelay":
                                            thisAnim5.FrameDelay = (int) (double.Parse(value) * 50);
                                            break;
                                    }
                                    break;
                                case output_sound:
                                    switch (key)
                                    {
                                        case "source":
                                            thisSound.Source = value;
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The raw line is wrapped with its line number in the file, counting blank
                        // and comment lines, and the original exception is kept as the inner
                        // exception.
                        throw new Exception("Fatal error parsing " + r + " on line " + lineNumber, e);
                    }
                }

                // Runs after all of project.txt has been read, so every number font already has
                // its source and palette keys applied. Fonts with NumericID 0 are skipped without
                // any checks.
                foreach (GameNumberFont numberFont in OutputProject.Instance.NumberFonts)
                {
                    if (numberFont.NumericID == 0)
                    {
                        continue;
                    }

                    if (numberFont.Source == null)
                    {
                        // A font declared without a source key fails here, after parsing, and the
                        // message names the font's ID instead of a line.
                        throw new Exception(string.Format("Numberfont {0} has no source.", numberFont.ID));
                    }

                    // The source must split into ten equal columns: a width of 80 gives Spacing 8,
                    // and a width of 85 throws.
                    if (numberFont.Source.Width % 10 > 0)
                    {
                        throw new Exception(string.Format("Numberfont {0} is not a multiple of ten size", numberFont.ID));
                    }

                    numberFont.Spacing = numberFont.Source.Width / 10;

                    // Without a palette key in the font's section, the project palette is used.
                    List<Color> numberFontPalette = numberFont.Palette ?? OutputProject.Instance.ProjectPalette;

                    // Records how many images existed just before this font's ten glyph images are
                    // constructed.
                    numberFont.ImageOffset = OutputProject.Instance.Images.Count();

                    // Cuts strip i starting at x = Spacing * i at full height, left to right, and
                    // builds a GameImage from it; the returned object is not kept here.
                    for (int i = 0; i < 10; i++)
                    {
                        new GameImage(Function.GetSubBitmap(numberFont.Source, numberFont.Spacing * i, 0, numberFont.Spacing, numberFont.Source.Height), true, numberFontPalette, 0, 0);
                    }
                }

                // StandardLibrary.ink is read from the working directory and parsed before the
                // project's own project.ink.
                InkScripts.Add("StandardLibrary.ink");
                InkScripts.Add(ImportFolder + "project.ink");

                while (InkScripts.Count > 0)
                {
                    // Takes the front entry and removes it only after Ink.Parse returns, so the
                    // list is handled first in, first out.
                    string thisInk = InkScripts[0];
                    Ink.Parse(thisInk);
                    InkScripts.RemoveAt(0);
                }

                // Export runs only after the settings, number fonts and ink scripts have all been
                // processed.
                OutputProject.Instance.Export(OutputProject.Instance.ProjectPalette);

                Console.WriteLine("Success.");
            }
            catch (Exception e)
            {
                // ToString includes the inner exception, so a parsing failure prints both the
                // wrapped message with its line and the original error.
                Console.WriteLine(e.ToString());

                Console.WriteLine("Fatal error. Press any key.");

                // Waits for a key only on failure; a successful run ends without a pause.
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Reads the talkpad font sheet as four bands, band i starting at character code i * 32.
        /// Each band is a one-pixel marker row whose colour changes mark where glyphs end, with the
        /// glyph pixels in the fontHeight rows below it. Each glyph becomes a GameImage using
        /// fontPalette, and its NumericID is stored in Talkpad_Characters under its character code.
        /// </summary>
        private static void LoadTalkpadFont(Bitmap fontBitmap, List<Color> fontPalette)
        {
            // Set before the sheet is read, so it is already true if reading throws.
            OutputProject.Instance.Talkpad_FontLoaded = true;

            Dictionary<Color, int> paletteDict = Function.GetPaletteDict(fontPalette);

            // fontHeight ends as the y of the first opaque pixel below the top of column 0, minus
            // one: if (0,9) is that pixel, fontHeight is 8, bands start at y = 0, 9, 18 and 27,
            // and glyphs span 8 rows. With no opaque pixel there, GetPixel throws once y passes
            // the height.
            int fontHeight = 0;

            while (true)
            {
                if (fontBitmap.GetPixel(0, fontHeight + 1).A == 255)
                {
                    Console.WriteLine("Talkpad font height: " + fontHeight);
                    break;
                }

                fontHeight++;
            }

            for (int i = 0; i < 4; i++)
            {
                int curChar = i * 32;
                int x = 0;
                // Each band's marker row sits fontHeight + 1 pixels below the previous one.
                int y = (fontHeight + 1) * i;
                Color previousColor = fontBitmap.GetPixel(x, y);

                // Counts marker pixels since the last colour change, which is the width of the
                // glyph being measured.
                int charWidth = 0;

                while (x < fontBitmap.Width)
                {
                    Color col = fontBitmap.GetPixel(x, y);

                    // A colour change at x closes the glyph spanning x - charWidth up to x - 1.
                    // For markers A A A B B C, changes at x = 3 and x = 5 give glyphs at x 0 width
                    // 3 and x 3 width 2. The run after the last change in a band emits no glyph,
                    // and codes 128 and above are never written.
                    if (col != previousColor && curChar < 128)
                    {
                        int glyphX = x - charWidth;
                        // Glyph pixels start one row below the marker row.
                        int glyphY = y + 1;
                        Console.WriteLine("Dimensions of character {0} {1}:{2}:{3}:{4}", (char) curChar, glyphX, glyphY, charWidth, fontHeight);
                        OutputProject.Instance.Talkpad_Characters[curChar] = new GameImage(Function.GetSubBitmap(fontBitmap, glyphX, glyphY, charWidth, fontHeight), true, fontPalette, 0, 0).NumericID;

                        // Reset to 0 and raised to 1 just below, because the pixel at x already
                        // belongs to the next glyph.
                        charWidth = 0;
                        previousColor = col;
                        curChar++;
                    }

                    charWidth++;
                    x++;
                }
            }
        }
    }
}
