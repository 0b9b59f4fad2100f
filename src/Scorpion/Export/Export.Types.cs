/*
 * Defines the project's exported objects: blocks, actors, animations, images, fonts, sounds,
 * panels, teleports and music. Many of these types have a parameterless constructor and an id
 * constructor. The id constructor trims and lowercases the id, takes the current count of its
 * OutputProject.Instance collection as NumericID, adds itself there and usually adds a named
 * constant. Numeric ids therefore follow creation order, and OutputProject.Instance must exist
 * before any id constructor runs. Images are numbered by their position in
 * OutputProject.Instance.Images, and blocks take their 16x16 picture from a "path:x:y" source.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Scorpion.Export
{
    /// <summary>
    /// A 16x16 map tile with a solid flag, an optional push variable and divert names, whose
    /// picture is copied from a source sheet into a registered image.
    /// </summary>
    public class GameBlock
    {
        public string ID;
        public short NumericID;

        public int ImageID;

        public bool IsSolid = false;
        /// <summary>
        /// Derived rather than stored: true only when PushVar is neither null nor empty.
        /// </summary>
        public bool IsPushable { get { return !string.IsNullOrEmpty(PushVar); } }
        public string PushVar = null;

        public string Divert_PlayerHit = null;
        public string Divert_PlayerCollision = null;
        public string Divert_PlayerProjectileCollision = null;

        public Bitmap Image = new Bitmap(16, 16);

        public GameBlock()
        {
        }

        public GameBlock(string id)
        {
            ID = id.Trim().ToLower();
            // NumericID is the number of blocks registered before this one, so the first block
            // gets 0. If the same lowercased id was already added, Blocks.Add throws, but only
            // after AddConstant has run.
            NumericID = (short)OutputProject.Instance.Blocks.Count;
            OutputProject.Instance.AddConstant(ID, NumericID, "block");
            OutputProject.Instance.Blocks.Add(ID, this);
        }

        internal void ParseSource(string imagePath)
        {
            // The first part is used as a file path exactly as given, without the ImportFolder
            // prefix that GameImage.Parse adds.
            var sourceParts = Function.Split(imagePath, ":");
            Bitmap bmImg = (Bitmap)System.Drawing.Image.FromFile(sourceParts[0]);

            //Grid offset
            int offsetX = 0;
            int offsetY = 0;
            if (sourceParts.Length >= 2)
            {
                // The offsets are pixel positions in the source sheet. For example,
                // "tiles.png:32:16" copies pixels x 32 to 47 and y 16 to 31.
                offsetX = int.Parse(sourceParts[1]);
                offsetY = int.Parse(sourceParts[2]);
            }

            for (int px = 0; px < 16; px++)
            {
                for (int py = 0; py < 16; py++)
                {
                    Image.SetPixel(px, py, bmImg.GetPixel(px + offsetX, py + offsetY));
                }
            }
            bmImg.Dispose();

            // The copied bitmap becomes a new entry in Images, coloured with the project palette,
            // and ImageID is that entry's index.
            ImageID = GameImage.Parse(Image, OutputProject.Instance.ProjectPalette);
        }
    }

    /// <summary>
    /// An actor type: speeds and optional accelerations per direction, kinds of movement, collision
    /// and class, animation names, boxes, and divert names for its events.
    /// </summary>
    public class GameActor
    {
        public string ID;
        public short NumericID;

        public int Timer = 50;
        public double SpeedUp = 0;
        public double SpeedDown = 0;
        public double SpeedLeft = 0;
        public double SpeedRight = 0;

        public double? AccelUp = null;
        public double? AccelDown = null;
        public double? AccelLeft = null;
        public double? AccelRight = null;

        public MoveTypes MoveType = MoveTypes.stationary;
        public CollisionTypes CollType = CollisionTypes.none;
        public ClassTypes ClassType = ClassTypes.plain;

        public int AttackDelay = 0;

        public int Max = 0;

        public LookDirs DefaultLookDir = LookDirs.right;

        public int NudgeX = 8;
        public int NudgeY = 8;

        /// <summary>
        /// Each of these arrays has nine slots of animation names.
        /// </summary>
        public string[] Idles = new string[9];
        public string[] Walks = new string[9];
        public string[] Attacks = new string[9];

        /// <summary>
        /// The default collision box is 8x8 with its corner at -4,-4, so it spans -4 to 3 on both
        /// axes around the actor's origin.
        /// </summary>
        public Box CollBox = new Box() { Width = 8, Height = 8, X = -4, Y = -4 };
        public Box HitBox = new Box();
        public Box TalkBox = new Box();

        //commands
        public string DivertAttack;
        public string DivertSpawn;
        public string DivertPlayerDialogue;
        public string DivertPlayerCollision;
        public string DivertPlayerHit;
        public string DivertPlayerProjectileCollision;
        public string DivertTimer;
        public string DivertOutOfScreen;

        public GameActor()
        {
        }

        public GameActor(string id)
        {
            ID = id.Trim().ToLower();
            NumericID = (short)OutputProject.Instance.Actors.Count;
            OutputProject.Instance.AddConstant(ID, NumericID, "actor");
            OutputProject.Instance.Actors.Add(ID, this);
        }


        /// <summary>
        /// Copies an existing actor by a JSON round trip, so the clone gets its own arrays and
        /// boxes. Deserialization goes through the parameterless constructor, which does not
        /// register anything. The clone is then renumbered and registered explicitly below. The new
        /// ID is stored as given, without trimming or lowercasing.
        /// </summary>
        internal static GameActor Clone(string ID, string cloneID)
        {
            try
            {
                string json = JsonConvert.SerializeObject(OutputProject.Instance.Actors[cloneID]);
                var clone = JsonConvert.DeserializeObject<GameActor>(json);

                clone.ID = ID;
                clone.NumericID = (short)OutputProject.Instance.Actors.Count;
                OutputProject.Instance.AddConstant(ID, clone.NumericID, "actor");
                OutputProject.Instance.Actors.Add(ID, clone);

                return clone;
            }
            catch (Exception ex)
            {
                // An unknown cloneID and a duplicate ID both end up here, wrapped with the source
                // id and keeping the inner exception.
                throw new Exception("Could not clone actor " + cloneID, ex);
            }
        }
    }
    /// <summary>
    /// Holds an actor id and resolves it only when GameActor is read. A link can therefore be made
    /// before its actor exists, but the read throws if the actor is still unknown.
    /// </summary>
    public class GameActorLink
    {
        public string ID;

        public GameActorLink(string id)
        {
            ID = id;
        }

        public GameActor GameActor
        {
            get
            {
                if (!OutputProject.Instance.Actors.ContainsKey(ID))
                {
                    throw new Exception("Unknown actor: " + ID);
                }
                return OutputProject.Instance.Actors[ID];
            }
        }
    }

    public class GameAnim5
    {
        public string ID;
        public short NumericID;
        public string Source;
        public int FrameDelay = 1;

        public GameAnim5()
        {
        }

        public GameAnim5(string id)
        {
            ID = id.Trim().ToLower();
            NumericID = (short)OutputProject.Instance.Anim5s.Count();
            OutputProject.Instance.Anim5s.Add(this);
            // The constant is named with the raw id argument, not the trimmed and lowercased ID.
            OutputProject.Instance.AddConstant(id, NumericID, "anim5");
        }
    }

    public class GameAnimation
    {
        public const int MaxAnimFrames = 24;

        public string ID;
        public short NumericID;
        public int[] AnimFrames = new int[MaxAnimFrames];
        public int[] AnimDelays = new int[MaxAnimFrames];
        public Box[] AnimBox = new Box[MaxAnimFrames];
        /// <summary>
        /// Counts frames up to the first zero entry, so 0 ends the list. For example, {5,7,0,...}
        /// gives 2, and 24 non-zero entries give 24. A frame that points at image 0 ends the count.
        /// </summary>
        public int TotalFrames
        {
            get
            {
                for (int f = 0; f < AnimFrames.Length; f++)
                {
                    if (AnimFrames[f] == 0) return f;
                }
                return AnimFrames.Length;
            }
        }

        public bool AnimRandom = false;

        public string AnimVariable = null;

        public GameAnimation()
        {
        }

        public GameAnimation(string id, bool useAbsoluteImageID)
        {
            id = id.Trim().ToLower();
            ID = id;

            // If the id is already registered, this object is not added and its NumericID stays 0.
            if (!OutputProject.Instance.Animations.ContainsKey(id))
            {
                NumericID = (short)OutputProject.Instance.Animations.Count();
                OutputProject.Instance.Animations.Add(id, this);
            }
        }

        /// <summary>
        /// A null or empty name maps to 0. Any other name is looked up as given, so a name with
        /// capitals or surrounding spaces will not match the lowercased keys and throws.
        /// </summary>
        internal static int GetAnimationNumericID(string anim)
        {
            if (string.IsNullOrEmpty(anim))
            {
                return 0;
            }

            if (!OutputProject.Instance.Animations.ContainsKey(anim))
            {
                throw new Exception(string.Format("Cannot find animation {0}", anim));
            }

            return OutputProject.Instance.Animations[anim].NumericID;
        }
    }

    public class GameImage
    {
        public Bitmap Image = null;
        public bool Masked = true;
        public List<Color> Palette = null;
        public int X = 0;
        public int Y = 0;
        public int NumericID = 0;

        public int HandleX = 0;
        public int HandleY = 0;

        public Box Box;

        internal static Dictionary<string, GameImage> UniqueFrames = new Dictionary<string, GameImage>();
        /// <summary>
        /// A cache of frame placeholders keyed by trimmed lowercase id.
        /// </summary>
        internal static Dictionary<string, GameImage> Frames = new Dictionary<string, GameImage>();

        public GameImage(Bitmap image, bool masked, List<Color> palette, int x = 0, int y = 0)
        {
            Image = image;
            Masked = masked;
            Palette = palette;
            X = x;
            Y = y;

            // NumericID is set to the image's index in Images, taken before the image is added.
            NumericID = OutputProject.Instance.Images.Count;
            OutputProject.Instance.Images.Add(this);
        }

        public GameImage()
        {
        }

        /// <summary>
        /// Returns the same object for repeated ids. A new placeholder is masked, is not added to
        /// Images here and keeps NumericID 0.
        /// </summary>
        internal static GameImage FromFrame(string id)
        {
            id = id.Trim().ToLower();

            if (Frames.ContainsKey(id))
            {
                return Frames[id];
            }
            else
            {
                var frame = new GameImage()
                {
                    Masked = true
                };
                Frames.Add(id, frame);
                return frame;
            }
        }

        /// <summary>
        /// The value is "file:x:y" relative to ImportFolder, with x and y optional. For example,
        /// "hero.png:4" gives x 4 and y 0. These numbers are stored as X and Y, not used for
        /// cropping.
        /// </summary>
        internal static int Parse(string value, List<Color> palette)
        {
            if (palette == null || palette.Count == 0) throw new Exception("Palette not yet initialised");

            int x = 0;
            int y = 0;
            string[] values = value.Split(':');
            Bitmap image = (Bitmap)System.Drawing.Image.FromFile(Program.ImportFolder + values[0]);
            if (values.Length > 1) x = Int32.Parse(values[1]);
            if (values.Length > 2) y = Int32.Parse(values[2]);

            return Parse(image, palette, x, y);
        }

        internal static int Parse(Bitmap image, List<Color> palette, int x = 0, int y = 0)
        {
            if (palette == null || palette.Count == 0) throw new Exception("Palette not yet initialised");

            new GameImage(image, true, palette, x, y);
            // The constructor has just appended the image, so Count - 1 equals its NumericID.
            return OutputProject.Instance.Images.Count - 1;
        }
    }

    public class GameNumberFont
    {
        public string ID;
        public short NumericID;
        public Bitmap Source = null;
        public List<Color> Palette = null;
        public int ImageOffset;
        public int Spacing = 0;

        public GameNumberFont()
        {
        }

        /// <summary>
        /// Follows the same registration as the other id constructors, and names its constant with
        /// the untrimmed id.
        /// </summary>
        public GameNumberFont(string id)
        {
            ID = id.Trim().ToLower();
            NumericID = (short)OutputProject.Instance.NumberFonts.Count();
            OutputProject.Instance.NumberFonts.Add(this);
            OutputProject.Instance.AddConstant(id, NumericID, "numberfont");
        }
    }

    public class GamePath_Node
    {
        public int X = 0;
        public int Y = 0;

        public GamePath_Node()
        {
        }
    }

    public class GamePath
    {
        public List<GamePath_Node> Nodes = new List<GamePath_Node>();

        /// <summary>
        /// Nodes itself is not limited to this count here.
        /// </summary>
        public const int MaxPathNodes = 16;

        public GamePath()
        {
        }
    }

    public class GameSound
    {
        public string ID;
        public short NumericID;
        public string Source = null;

        public GameSound()
        {
        }

        public GameSound(string id)
        {
            ID = id.Trim().ToLower();
            NumericID = (short)OutputProject.Instance.Sound.Count();
            OutputProject.Instance.Sound.Add(this);
            OutputProject.Instance.AddConstant(id, NumericID, "sound");
        }
    }

    public class GamePanelOption
    {
        public int X = 0;
        public int Y = 0;

        /// <summary>
        /// Expects "x:y". A value without a second part, or with text that is not a number, throws.
        /// </summary>
        public GamePanelOption(string value)
        {
            string[] xy = Function.Split(value, ":");
            X = int.Parse(xy[0]);
            Y = int.Parse(xy[1]);
        }
    }

    public class GamePanelElement
    {
        public string Variable;
        public int Icon;
        public int Counter1;
        public int Counter2;
        public int X;
        public int Y;
        public int XSpacing;
        public int YSpacing;
        public int Counter1Anim;
        public int Counter2Anim;

        internal string NumberFont;
        internal int Digits;

        /// <summary>
        /// The key is "panel:variable", lowercased as a whole. SingleOrDefault throws if two panels
        /// share the key. An unknown panel throws after Variable is set, and a known panel gets
        /// this element appended to its Elements.
        /// </summary>
        public GamePanelElement(string key)
        {
            string[] split = Function.Split(key.ToLower(), ":");

            GamePanel panel = OutputProject.Instance.Panels.SingleOrDefault(p => p.Key == split[0].Trim());
            Variable = split[1].Trim();

            if (panel == null)
            {
                throw new Exception("Panel not defined: " + split[0].Trim());
            }

            panel.Elements.Add(this);
        }


    }

    public class GamePanel
    {
        public string Key;
        public short NumericID;
        public string SourceImage;

        public List<GamePanelOption> GamePanelOptions = new List<GamePanelOption>();
        public int FadeIn = 0;
        public int FadeOut = 0;
        public int Icon = 0;

        public List<GamePanelElement> Elements = new List<GamePanelElement>();

        public const int MAXOPTIONS = 8;
        public const int MAXELEMENTS = 8;

        public GamePanel()
        {
        }

        public GamePanel(string key)
        {
            Key = key.Trim().ToLower();
            NumericID = (short)OutputProject.Instance.Panels.Count();
            OutputProject.Instance.Panels.Add(this);
            OutputProject.Instance.AddConstant(Key, NumericID, "panel");
        }

        /// <summary>
        /// Each read opens SourceImage again and builds a new list from it, so repeated reads cost
        /// a file load each.
        /// </summary>
        public List<Color> Palette
        {
            get
            {
                List<Color> pal = new List<Color>();
                using (var file = (Bitmap)Image.FromFile(Program.ImportFolder + SourceImage))
                {
                    Function.SetPalette(pal, file);
                }
                return pal;
            }
        }
    }

    public class GameTeleportSource
    {
        public short ID;

        public string LevelID;
        public string TeleporterName;
        public int X;
        public int Y;

        public GameTeleportSource()
        {
        }

        public GameTeleportSource(string levelID, string name, int x, int y)
        {
            // ID is the number of teleport sources registered before this one.
            ID = (short)OutputProject.Instance.TeleportSources.Count();
            LevelID = levelID;
            TeleporterName = name;
            // Both coordinates are stored shifted by 16. For example, (100, 40) is stored as (116,
            // 56).
            X = x + 16;
            Y = y + 16;

            OutputProject.Instance.TeleportSources.Add(ID, this);

            // The constant uses the teleporter name as given, not normalised.
            OutputProject.Instance.AddConstant(TeleporterName, ID, "Teleport destination");
        }
    }

    public class GameMusic
    {
        public string ID;
        public short NumericID;
        public string SourceSong = null;
        public int NumberOfChannels = 4;

        public GameMusic()
        {
        }

        public GameMusic(string id)
        {
            ID = id.Trim().ToLower();
            NumericID = (short)OutputProject.Instance.Music.Count();
            OutputProject.Instance.Music.Add(this);
            // Music follows the same numbering and constant rules as sound, with four channels by
            // default.
            OutputProject.Instance.AddConstant(id, NumericID, "music");
        }
    }
}
