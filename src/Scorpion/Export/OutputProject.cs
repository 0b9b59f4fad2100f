/*
 * Collects every project-wide table the exporter fills and, through Export, turns them into output
 * files in the data folder. Those files are project.dat (settings and tables), project.gfx
 * (interleaved image bytes) and project.vm (variable start values and serialized commands), plus
 * copied anim5, music and sound sources and each map's own export. The constructor sets the static
 * Instance and seeds most tables with a blank entry, so NumericID 0 or index 0 is an empty
 * placeholder; that is why several logged counts subtract one while the written counts do not.
 * Export has to run after knots, variables and maps are filled, because it resolves knot names to
 * offsets and variable and level names to numeric IDs as it writes. The dat layout depends on
 * order: each section writes its count, then one record per entry in NumericID, key or list order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Security.Cryptography;
using System.Diagnostics;

namespace Scorpion.Export
{
    public class OutputProject
    {
        /// <summary>
        /// Set by the constructor, so it points at the most recently constructed project.
        /// </summary>
        public static OutputProject Instance;

        /// <summary>
        /// Fallback palette: during Export, any image whose Palette is null is given this list.
        /// </summary>
        public List<Color> ProjectPalette = new List<Color>();
        public List<Color> TalkpadPalette = new List<Color>();

        /// <summary>
        /// Keyed by string ID, but Export writes entries ordered by NumericID, not by key.
        /// </summary>
        public Dictionary<string, GameActor> Actors = new Dictionary<string, GameActor>();
        public Dictionary<string, GameBlock> Blocks = new Dictionary<string, GameBlock>();
        public Dictionary<string, GameAnimation> Animations = new Dictionary<string, GameAnimation>();
        public Dictionary<string, OutputMap> Maps = new Dictionary<string, OutputMap>();
        /// <summary>
        /// Written in ascending key order; key 0 is the placeholder added by the constructor.
        /// </summary>
        public Dictionary<int, GameTeleportSource> TeleportSources = new Dictionary<int, GameTeleportSource>();
        public List<GamePanel> Panels = new List<GamePanel>();
        public List<GameMusic> Music = new List<GameMusic>();
        public List<GameSound> Sound = new List<GameSound>();
        public List<GameNumberFont> NumberFonts = new List<GameNumberFont>();
        public List<GameAnim5> Anim5s = new List<GameAnim5>();
        /// <summary>
        /// Written as the first word after the MD5 in project.dat.
        /// </summary>
        public int FrameWait = 1;
        
        public Dictionary<string, string> AnimationEndTriggers = new Dictionary<string, string>();
        public int Talkpad_TextX, Talkpad_TextY, Talkpad_TextYSpacing, Talkpad_TextMaxWidth;
        public int Talkpad_PortraitX, Talkpad_PortraitY;
        public int Talkpad_ChoiceOffset;
        public int Talkpad_ChoiceIndicator;
        public int Talkpad_FireIndicator;
        public string Talkpad_PortraitRoot = "";
        public bool Talkpad_FontLoaded;
        public int Talkpad_TextMaxLines;

        public int Context_Dialogue, Context_Interact;

        /// <summary>
        /// Export writes exactly entries 0 to 127, so the array must hold at least 128 values.
        /// </summary>
        public int[] Talkpad_Characters = new int[128];

        public Dictionary<string, VM_Variable> VM_Variables = new Dictionary<string, VM_Variable>();
        public Dictionary<string, VM_Constant> VM_Constants = new Dictionary<string, VM_Constant>();
        public Dictionary<string, VM_Knot> VM_Knots = new Dictionary<string, VM_Knot>();
        public List<VM_Command> VM_Commands = new List<VM_Command>();
        public Dictionary<string, VM_Portrait> VM_Portrait = new Dictionary<string, VM_Portrait>();
        public List<GameImage> Images = new List<GameImage>();
        /// <summary>
        /// Knot name resolved to an offset with VM_Knot.TryGetOffsetSafe and written right after
        /// FrameWait.
        /// </summary>
        internal string Divert_Escape;

        /// <summary>
        /// Stores a constant under a trimmed, lowercased ID, so " Max_HP" and "max_hp" collide. It
        /// throws if the ID is already a constant or a variable, or contains any operator in
        /// VariableForbidList; for example "hp-max" contains "-" and is rejected with the context
        /// in the message.
        /// </summary>
        public void AddConstant(string ID, short value, string context)
        {
            ID = ID.Trim().ToLower();
            if (VM_Constants.ContainsKey(ID))
                throw new Exception(string.Format("Cannot add constant {0} for type {1} as already defined for type {2}", ID, context, VM_Constants[ID].Context));
            if (VM_Variables.ContainsKey(ID))
                throw new Exception("Tried to create variable when constant already exists: " + ID);

            // Substring check, so the operator is rejected anywhere in the ID, not only as the
            // whole ID.
            foreach (string s in VariableForbidList)
            {
                if (ID.Contains(s))
                    throw new Exception("Constant " + ID + " must not contain " + s + " (" + context + ")");
            }

            VM_Constants.Add(ID, new VM_Constant() { ID = ID, Value = value,  Context = context });


        }

        /// <summary>
        /// Characters that AddConstant refuses inside an ID.
        /// </summary>
        public static string[] VariableForbidList = {"=","+","-","/", "*"};

        /// <summary>
        /// Registers itself as Instance, then puts an empty entry at key "", key 0 or index 0 in
        /// most tables.
        /// </summary>
        public OutputProject()
        {
            Instance = this;
            Blocks.Add("", new GameBlock());
            Actors.Add("", new GameActor());
            Animations.Add("", new GameAnimation());
            TeleportSources.Add(0, new GameTeleportSource());
            VM_Portrait.Add("", new VM_Portrait());
            Music.Add(new GameMusic());
            Sound.Add(new GameSound());
            Panels.Add(new GamePanel());
            Maps.Add("", new OutputMap());
            Images.Add(new GameImage());
            NumberFonts.Add(new GameNumberFont());
            Anim5s.Add(new GameAnim5());

            // Created only for what its constructor does; the reference is not kept.
            new VM_Variable("", 0);
        }

        /// <summary>
        /// Builds project.dat and project.gfx side by side, then project.vm, then exports every
        /// real map. The palette argument reaches only the map exports; images use their own
        /// palette or ProjectPalette.
        /// </summary>
        internal void Export(List<System.Drawing.Color> palette)
        {
            //Export governing project data
            List<byte> data = new List<byte>();
            List<byte> gfx = new List<byte>();
            List<byte> vm = new List<byte>();

            //MD5 identifier for cart
            var md5 = GetMD5();
            // The hash goes both to a file named md5 in the working directory and to the start of
            // project.dat.
            File.WriteAllBytes("md5", md5);
            data.AddRange(md5);


            Function.AddWord(data, FrameWait);

            Function.AddLong(data, VM_Knot.TryGetOffsetSafe(Divert_Escape));

            // Always 128 words, whatever the talkpad font defines.
            for (int i = 0; i < 128; i++)
                Function.AddWord(data, Talkpad_Characters[i]);

            Function.AddWord(data, Talkpad_TextX);
            Function.AddWord(data, Talkpad_TextY);
            Function.AddWord(data, Talkpad_TextYSpacing);
            Function.AddWord(data, Talkpad_TextMaxWidth);
            Function.AddWord(data, Talkpad_PortraitX);
            Function.AddWord(data, Talkpad_PortraitY);

            Function.AddWord(data, Talkpad_ChoiceOffset);
            Function.AddWord(data, Talkpad_ChoiceIndicator);
            Function.AddWord(data, Talkpad_FireIndicator);

            Function.AddWord(data, Context_Dialogue);
            Function.AddWord(data, Context_Interact);

            // Checked before any image is written, so an oversized project leaves no partial image
            // table.
            if(Images.Count > 1024)
                throw new Exception("Max 1024 frames supported per project");

            Function.AddWord(data, Images.Count);
            foreach (GameImage img in Images)
            {
                // An image slot with no bitmap still writes the same sequence of fields as a real
                // image, all zero, so every record keeps the same size and order.
                if (img.Image == null)
                {
                    Function.AddWord(data, 0); //width
                    Function.AddWord(data, 0); //height
                    Function.AddWord(data, 0); // size of gfx
                    Function.AddByte(data, 0);    // depth
                    Function.AddByte(data, 0);    //masked : true for transparency
                    Function.AddWord(data, 0); // position
                    Function.AddWord(data, 0);
                    Function.AddWord(data, 0);  // handle
                    Function.AddWord(data, 0);
                }
                else
                {
                    // This assignment stays on the image object after Export returns.
                    if (img.Palette == null)
                        img.Palette = ProjectPalette;

                    Function.AddWord(data, img.Image.Width); //width
                    Function.AddWord(data, img.Image.Height); //height
                    // Height times depth; for example a 16-pixel-high image at depth 4 gives 64.
                    Function.AddWord(data, img.Image.Height * Function.GetDepth(img.Palette)); // size of gfx
                    Function.AddByte(data, Function.GetDepth(img.Palette));    // depth

                    if (img.Masked)
                    {
                        // -1 flags the image as masked; its bytes go to gfx with an interleaved
                        // mask.
                        Function.AddByte(data, -1);    //masked : true for transparency
                        Function.AddImageInterleavedMask(gfx, img.Palette, img.Image);
                    }
                    else
                    {
                        Function.AddByte(data, 0);    //masked : true for transparency
                        Function.AddImageInterleaved(gfx, img.Palette, img.Image);
                    }

                    Function.AddWord(data, img.X);
                    Function.AddWord(data, img.Y);
                    // Handles are stored negated, so HandleX 8 is written as -8.
                    Function.AddWord(data, -img.HandleX); // handle
                    Function.AddWord(data, -img.HandleY);
                }
            }


            // The log leaves out the placeholder actor; the count written below includes it.
            Console.WriteLine("Project actors: " + (Actors.Count()-1));
            Function.AddWord(data, Actors.Count);
            foreach (GameActor actor in Actors.Values.OrderBy(p => p.NumericID))
            {
				bool hasAttack = !String.IsNullOrEmpty(actor.DivertAttack);
                // Only real actors, not the placeholder, get gap filling over the 9 direction
                // slots. An empty idle takes that slot's walk, or an empty walk takes the idle;
                // with Idles[3] empty and Walks[3] "run", both become "run". hasAttack also turns
                // true if any attack slot is set.
                if (actor.NumericID > 0)
                {
                    for(int i = 0; i < 9; i++) {
                        if (String.IsNullOrEmpty(actor.Idles[i]))
                            actor.Idles[i] = actor.Walks[i];
                        else if (String.IsNullOrEmpty(actor.Walks[i]))
                            actor.Walks[i] = actor.Idles[i];
						hasAttack = hasAttack || !String.IsNullOrEmpty(actor.Attacks[i]);
                    }
                        
                    //Error trap missing default lookdir
                    if (String.IsNullOrEmpty(actor.Idles[(int)actor.DefaultLookDir]))
                        throw new Exception(String.Format("No idle or walk animation defined for actor {0}'s default lookdir, {1}. Either set an animation or change the default direction.", actor.ID, actor.DefaultLookDir));
                }
                Function.AddQuick(data, actor.SpeedLeft);
                Function.AddQuick(data, actor.SpeedRight);
                Function.AddQuick(data, actor.SpeedUp);
                Function.AddQuick(data, actor.SpeedDown);
                // An unset acceleration falls back to the speed in the same direction.
                Function.AddQuick(data, actor.AccelLeft.HasValue ? actor.AccelLeft.Value : actor.SpeedLeft);
                Function.AddQuick(data, actor.AccelRight.HasValue ? actor.AccelRight.Value : actor.SpeedRight);
                Function.AddQuick(data, actor.AccelUp.HasValue ? actor.AccelUp.Value : actor.SpeedUp);
                Function.AddQuick(data, actor.AccelDown.HasValue ? actor.AccelDown.Value : actor.SpeedDown);
                Function.AddWord(data, actor.Timer);
				// Any actor with an attack divert or attack animation gets a delay of at least 1;
				// this changes the actor itself.
				if(hasAttack && actor.AttackDelay == 0)
					actor.AttackDelay = 1;
                Function.AddByte(data, (byte)actor.ClassType);
                Function.AddByte(data, actor.AttackDelay);
                Function.AddByte(data, (byte)actor.MoveType);
                Function.AddByte(data, (byte)actor.CollType);
                Function.AddByte(data, actor.Max);
                Function.AddByte(data, (byte)actor.DefaultLookDir);
                Function.AddByte(data, actor.NudgeX);
                Function.AddByte(data, actor.NudgeY);
                Function.AddAnimSet(data, actor.Idles);
                Function.AddAnimSet(data, actor.Walks);
                Function.AddAnimSet(data, actor.Attacks);
                // Every box is written together with CollBox as its second argument, including
                // CollBox itself.
                Function.AddBox(data, actor.CollBox, actor.CollBox);
                Function.AddBox(data, actor.HitBox, actor.CollBox);
                Function.AddBox(data, actor.TalkBox, actor.CollBox);

                int dialogueOffset = VM_Knot.TryGetOffsetSafe(actor.DivertPlayerDialogue);
                int collisionOffset = VM_Knot.TryGetOffsetSafe(actor.DivertPlayerCollision);
                int hitOffset = VM_Knot.TryGetOffsetSafe(actor.DivertPlayerHit);
                int projectileOffset = VM_Knot.TryGetOffsetSafe(actor.DivertPlayerProjectileCollision);

                // Player-collision kind, matching PlayerCollisionTypes: 2 (dialogue) when a
                // dialogue knot resolves, else 1 (normal) if any collision, hit or projectile knot
                // resolves, else 0 (none). A dialogue knot wins even when the others are set.
                if (dialogueOffset > 0)
                    Function.AddWord(data, 2);
                else if (collisionOffset > 0 || hitOffset > 0 || projectileOffset > 0)
                    Function.AddWord(data, 1);
                else
                    Function.AddWord(data, 0);

                Function.AddLong(data, dialogueOffset);
                Function.AddLong(data, collisionOffset);
                Function.AddLong(data, hitOffset);
                Function.AddLong(data, projectileOffset);
                Function.AddLong(data, VM_Knot.TryGetOffsetSafe(actor.DivertAttack));
                Function.AddLong(data, VM_Knot.TryGetOffsetSafe(actor.DivertSpawn));
                Function.AddLong(data, VM_Knot.TryGetOffsetSafe(actor.DivertTimer));
                Function.AddLong(data, VM_Knot.TryGetOffsetSafe(actor.DivertOutOfScreen));
            }

            Function.AddWord(data, Blocks.Count);
            // Block records are written in NumericID order, so the placeholder block comes first.
            foreach (GameBlock block in Blocks.Values.OrderBy(p => p.NumericID))
            {
                Function.AddWord(data, block.ImageID);
                Function.AddWord(data, block.IsSolid ? -1 : 0);
                if (block.IsPushable)
                {
                    // "true" writes -1 (push always allowed). Any other name is looked up in
                    // VM_Variables and its NumericID written; an unknown name throws
                    // KeyNotFoundException.
                    string varName = block.PushVar.Trim().ToLower();

                    if (varName == "true")
                        Function.AddWord(data, -1);
                    else
                        Function.AddWord(data, VM_Variables[varName].NumericID);
                }
                else
                    Function.AddWord(data, 0);
                Function.AddLong(data, VM_Knot.TryGetOffsetSafe(block.Divert_PlayerHit));
                Function.AddLong(data, VM_Knot.TryGetOffsetSafe(block.Divert_PlayerCollision));
                Function.AddLong(data, VM_Knot.TryGetOffsetSafe(block.Divert_PlayerProjectileCollision));
                // Trailing zero long that ends each block record.
                Function.AddLong(data, 0);
            }

            Console.WriteLine("Project animations: " + (Animations.Count()-1));
            Function.AddWord(data, Animations.Count);
            foreach (GameAnimation anim in Animations.Values.OrderBy(p => p.NumericID))
            {
                Function.AddAnimation(data, anim);
            }

            Console.WriteLine("Project anim5s: " + Anim5s.Count());
            Function.AddWord(data, Anim5s.Count);
            // Only the frame delay goes into project.dat; a source file, if set, is copied as
            // <NumericID>.anim.
            foreach (GameAnim5 anim5 in Anim5s)
            {
                Function.AddWord(data, anim5.FrameDelay);
                if (!String.IsNullOrEmpty(anim5.Source))
                {
                    File.Copy(Program.ImportFolder + anim5.Source, Program.OutputFolderData + anim5.NumericID + ".anim", true);
                }
            }

            Console.WriteLine("Project panels: " + Panels.Count());
            Function.AddWord(data, Panels.Count);
            foreach (GamePanel panel in Panels)
            {
                Function.AddWord(data, panel.FadeIn);
                Function.AddWord(data, panel.FadeOut);
                Function.AddWord(data, panel.Icon);
                Function.AddWord(data, panel.GamePanelOptions.Count);
                // Options are padded with zero pairs up to MAXOPTIONS, so every panel has the same
                // number of option slots.
                for (int i = 0; i < GamePanel.MAXOPTIONS; i++)
                {
                    if (i < panel.GamePanelOptions.Count)
                    {
                        Function.AddWord(data, panel.GamePanelOptions[i].X);
                        Function.AddWord(data, panel.GamePanelOptions[i].Y);
                    }
                    else
                    {
                        Function.AddWord(data, 0);
                        Function.AddWord(data, 0);
                    }
                }
                Function.AddWord(data, panel.Elements.Count);
                for (int i = 0; i < GamePanel.MAXELEMENTS; i++)
                {
                    if (i < panel.Elements.Count)
                    {
                        GamePanelElement element = panel.Elements[i];
                        Function.AddWord(data, VM_Variable.TryGetNumericID(element.Variable));
                        Function.AddWord(data, 0); // variable index
                        Function.AddByte(data, element.XSpacing);
                        Function.AddByte(data, element.YSpacing);
                        Function.AddWord(data, element.X);
                        Function.AddWord(data, element.Y);
                        Function.AddWord(data, element.Icon);
                        Function.AddWord(data, element.Counter1);
                        Function.AddWord(data, element.Counter1Anim);
                        Function.AddWord(data, element.Counter2);
                        Function.AddWord(data, element.Counter2Anim);
                        if (!String.IsNullOrEmpty(element.NumberFont))
                            Function.AddWord(data, NumberFonts.FirstOrDefault(p => p.ID == element.NumberFont).ImageOffset); // number font
                        else
                            Function.AddWord(data, 0);
                        Function.AddByte(data, element.Digits); // digits
                        // Counter2Anim takes precedence over Counter1Anim when both are set.
                        if(element.Counter2Anim > 0)
                            Function.AddByte(data, 2); // animtype: 0: static, 1: counter1, 2: counter2
                        else if(element.Counter1Anim > 0)
                            Function.AddByte(data, 1); // animtype: 0: static, 1: counter1, 2: counter2
                        else
                            Function.AddByte(data, 0); // animtype: 0: static, 1: counter1, 2: counter2
                        Function.AddWord(data, -1); // size
                    }
                    else
                    {
                        //write empty element
                        for (int j = 0; j < 13; j++)
                            Function.AddWord(data, 0);
                    }
                }
                // The placeholder panel has no source image and is skipped.
                if(panel.NumericID > 0)
                    OutputGFX.Export(panel.SourceImage, panel.NumericID.ToString(), "img");
            }

            

            Console.WriteLine("Project music: " + (Music.Count-1));
            Function.AddWord(data, Music.Count);
            // Writes only the channel count per song; the module file is copied as
            // <NumericID>.mod.
            foreach (GameMusic song in Music)
            {
                Function.AddWord(data, song.NumberOfChannels);
                if (!String.IsNullOrEmpty(song.SourceSong))
                {
                    File.Copy(Program.ImportFolder + song.SourceSong, Program.OutputFolderData + song.NumericID + ".mod", true);
                }
            }

            Console.WriteLine("Project sounds: " + (Sound.Count-1));
            Function.AddWord(data, Sound.Count);
            // Sounds add nothing but their count to project.dat; each source is copied as
            // <NumericID>.snd.
            foreach (GameSound sound in Sound)
            {
                if (!String.IsNullOrEmpty(sound.Source))
                {
                    File.Copy(Program.ImportFolder + sound.Source, Program.OutputFolderData + sound.NumericID + ".snd", true);
                }
            }

            Console.WriteLine("Project teleporters: " + (TeleportSources.Count() - 1));
            Function.AddWord(data, TeleportSources.Count);
            foreach (KeyValuePair<int, GameTeleportSource> source in TeleportSources.OrderBy(p => p.Key))
            {
                // The level name is resolved through Maps to its NumericID; an empty name writes
                // 0, the placeholder map.
                if(!String.IsNullOrEmpty(source.Value.LevelID))
                    Function.AddWord(data, Maps[source.Value.LevelID].NumericID);
                else
                    Function.AddWord(data, 0);

                Function.AddWord(data, source.Value.X);
                Function.AddWord(data, source.Value.Y);
            }

            // Both files are written only after every section above has been appended.
            File.WriteAllBytes(Program.OutputFolderData + "project.dat", data.ToArray());
            File.WriteAllBytes(Program.OutputFolderData + "project.gfx", gfx.ToArray());

            //VM
            Function.AddWord(vm, VM_Variables.Count);
            // The VM file starts with the variable count and each starting value in NumericID
            // order, then every command serialized in list order.
            foreach (VM_Variable variable in VM_Variables.Values.OrderBy(p => p.NumericID))
            {
                Function.AddWord(vm, variable.Value);
            }

            foreach (VM_Command command in VM_Commands)
                command.Serialize(vm);
            

            File.WriteAllBytes(Program.OutputFolderData + "project.vm", vm.ToArray());




            foreach (OutputMap map in Maps.Values.OrderBy(p => p.NumericID))
            {
                // Skips the placeholder map added by the constructor.
                if (map.NumericID == 0)
                    continue;
                map.Export(palette);
            }

            
        }

        /// <summary>
        /// Hashes the running exporter executable, not the project, so the identifier changes only
        /// when the exporter binary changes.
        /// </summary>
        private byte[] GetMD5()
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            FileStream appstream = new FileStream(Process.GetCurrentProcess().MainModule.FileName, FileMode.Open, FileAccess.Read);
            md5.ComputeHash(appstream);
            appstream.Close();
            return md5.Hash;
        }
    }

    public struct Box
    {
        public int Width;
        public int Height;
        public int X;
        public int Y;
    }

    /// <summary>
    /// Written into each actor record as a single byte.
    /// </summary>
    public enum ClassTypes
    {
        actor = 0x0,
        player,
        playerprojectile,
        plain
    }
    /// <summary>
    /// Unlisted members continue from the one before, so cpu_path is 4 and stationary is 9; written
    /// as a byte.
    /// </summary>
    public enum MoveTypes
    {
        cpu = 0x0,
        control = 0x1,
        cpu_platform = 0x2,
        control_platform = 0x3,
        cpu_path,
        cpu_pursuit = 0x8,
        stationary
    }

    /// <summary>
    /// Written as a byte in actor records; block is 0, the default.
    /// </summary>
    public enum CollisionTypes
    {
        block,
        none,
        bounce,
        destroy,
        expiretimer,
    }

    /// <summary>
    /// Matches the 0, 1, 2 player-collision word written for each actor.
    /// </summary>
    public enum PlayerCollisionTypes
    {
        none,
        normal,
        dialogue
    }
    /// <summary>
    /// A 3x3 grid in reading order with na at the center (4); these values index the 9-slot idle,
    /// walk and attack arrays.
    /// </summary>
    public enum LookDirs
    {
        upleft,
        up,
        upright,
        left,
        na,
        right,
        downleft,
        down,
        downright,
        /// <summary>
        /// The slot that no direction fills: the spawn animation's place in an animation set.
        /// </summary>
        LOOK_DEFAULT = na
    }
}
