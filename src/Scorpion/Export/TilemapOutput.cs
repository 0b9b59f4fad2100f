/*
 * Turns one level's tile layers, events and paths into two binary files named after the level's
 * numeric id: a .map file with a header, palette and per-cell sections, and a .gfx file with the
 * tile images. Building an OutputMap registers it with OutputProject.Instance. Export first gives
 * every background and foreground tile id used a dense index, then pads the grid and writes the
 * sections in a fixed order. TileDataDict must hold an entry for id 0 and for every background and
 * object id in the layers, or the lookups throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using Newtonsoft.Json;

namespace Scorpion.Export
{
    public class TileData
    {
        /// <summary>
        /// ObjectType value for a block; the object section then writes the negated NumericID of
        /// the block named by BlockLink.
        /// </summary>
        public const int ObjectType_Block = 1;

        public const int ObjectType_Actor = 2;

        public TileSet TileSet;

        public GameAnimation Animation = new GameAnimation();

        public bool IsSolid;

        public bool IsPressurePlate;

        public int ObjectType;

        /// <summary>
        /// Read only when ObjectType is ObjectType_Actor; its GameActor's NumericID goes into the
        /// object section.
        /// </summary>
        public GameActorLink ActorLink;

        public int PathID;

        /// <summary>
        /// Tile number inside TileSet.bitmap that is drawn into the .gfx file for this tile.
        /// </summary>
        public int RelativeID;

        /// <summary>
        /// Key into OutputProject.Instance.Blocks; when set, the block's flags decide the cell's
        /// solidity.
        /// </summary>
        public string BlockLink;
    }

    public class GameEvent
    {
        public const int EVENTTYPE_TRIGGER = 1;

        public const int EVENTTYPE_DIALOGUE = 2;

        public const int EVENTTYPE_INTERACTION = 3;


        public const int PUSHOUT_UP = 1;
        public const int PUSHOUT_DOWN = 2;
        public const int PUSHOUT_LEFT = 3;
        public const int PUSHOUT_RIGHT = 4;


        public int EventType;

        /// <summary>
        /// Knot id whose VM offset is written for the event; empty writes offset 0.
        /// </summary>
        public string Divert;

        public int X;

        public int Y;

        public int Width;

        public int Height;

        /// <summary>
        /// Variable name resolved through VM_Variable.TryGetNumericID; empty writes id 0.
        /// </summary>
        public string EnableVariable;

        public string DisableVariable;

        /// <summary>
        /// Written as one byte beside the event type, taking a PUSHOUT_ value.
        /// </summary>
        public int PushOut;

    }

    public class TileSet
    {
        public Bitmap bitmap;

        public int firstGid;
    }
    public class OutputMap
    {
        /// <summary>
        /// Cells added on each side of the map on export; the border cells are always flagged
        /// solid.
        /// </summary>
        public const int Padding = 1;

        public List<TileSet> Tilesets = new List<TileSet>();

        public Dictionary<int, TileData> TileDataDict = new Dictionary<int, TileData>();

        public string Name;

        public short NumericID;

        public string ID;

        public int Width;

        public int Height;

        public int Depth;

        public List<GameEvent> Events = new List<GameEvent>();

        public List<GamePath> Paths = new List<GamePath>();

        public int[,] BGTileMap;

        public int[,] ObjectTileMap;

        public int[,] FGTileMap;

        public List<Color> OverridePalette = new List<Color>();


        /// <summary>
        /// Bit positions ORed into each packed background value above the tile index; for example
        /// index 5 on a solid tile gives 5 | 1 &lt;&lt; 30 = 0x40000005.
        /// </summary>
        public const int TileFlag_IsSolid = 30;

        public const int TileFlag_HasForeground = 29;

        public const int TileFlag_HasAnimation = 28;

        public const int TileFlag_HasObject = 27;

        public const int TileFlag_IsPressurePlate = 26;
        public OutputMap() { }

        /// <summary>
        /// The layer arrays are indexed [x, y]. NumericID is the number of maps held before this
        /// one is added, and the id is also registered as a "level" constant.
        /// </summary>
        public OutputMap(string name, string id, int width, int height)
        {
            Name = name.Trim().ToLower();
            ID = id.Trim().ToLower();
            Width = width;
            Height = height;
            BGTileMap = new int[Width, Height];
            FGTileMap = new int[Width, Height];
            ObjectTileMap = new int[Width, Height];
            NumericID = (short)OutputProject.Instance.Maps.Count;
            OutputProject.Instance.AddConstant(ID, NumericID, "level");
            OutputProject.Instance.Maps[ID] = this;

            // Entry 0 of Events and Paths is a blank placeholder that is exported like the others;
            // the log counts subtract it.
            Events.Add(new GameEvent());
            Paths.Add(new GamePath());

        }


        public void Export(List<Color> palette)
        {

            // A non-empty OverridePalette replaces the palette passed in, for depth, palette
            // output and tile images.
            if (OverridePalette.Count > 0)
            {
                palette = OverridePalette;
            }
            Console.WriteLine("Exporting level " + NumericID);

            // Padded size, rounded up to even: Width 9 gives 11, then 12; Width 10 gives 12 and
            // stays.
            int w = Width + Padding * 2;
            int h = Height + Padding * 2;

            if ((w % 2) == 1)
                w++;

            if ((h % 2) == 1)
                h++;

            int numNPCs = 0;

            var bgTileIndexes = new Dictionary<int, int>();

            var fgTileIndexes = new Dictionary<int, int>();

            // Id 0 is pinned to index 0, so an empty foreground cell has index 0 and gets no
            // HasForeground flag.
            bgTileIndexes[0] = 0;
            fgTileIndexes[0] = 0;
            // Indexes are handed out in first-seen order; ids 7, 3, 7 give 7→1 and 3→2. Animation
            // frame ids also get background indexes so their images reach the .gfx file.
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    int bgid = BGTileMap[x, y];
                    TileData bgTileData = TileDataDict[bgid];

                    if (!bgTileIndexes.ContainsKey(bgid))
                        bgTileIndexes.Add(bgid, bgTileIndexes.Count);

                    foreach (int k in bgTileData.Animation.AnimFrames)
                    {
                        if (!bgTileIndexes.ContainsKey(k))
                            bgTileIndexes.Add(k, bgTileIndexes.Count);
                    }

                    int fgid = FGTileMap[x, y];
                    if (!fgTileIndexes.ContainsKey(fgid))
                        fgTileIndexes.Add(fgid, fgTileIndexes.Count);

                }
            }


            List<byte> output = new List<byte>();


            // Smallest bit count, at least 1, with 2^Depth at or above the palette size: 16
            // colours give 4, 17 give 5.
            Depth = 1;
            while (Math.Pow(2, Depth) < palette.Count)
            {
                Depth++;
            }

            // Header: padded tile size, depth, unpadded pixel size at 16 pixels per tile, the two
            // tile counts, then the palette.
            Function.AddWord(output, w);
            Function.AddWord(output, h);
            Function.AddWord(output, Depth);
            Function.AddWord(output, this.Width * 16);
            Function.AddWord(output, this.Height * 16);
            Function.AddWord(output, bgTileIndexes.Count);
            Function.AddWord(output, fgTileIndexes.Count);
            Function.AddPalette(output, palette);

            var animations = new List<TileData>();

            // Slot 0 is an empty placeholder, so an animation byte of 0 means the cell is not
            // animated.
            animations.Add(new TileData());

            // Copying at an offset of one leaves the border, and any extra even row or column, at
            // tile id 0.
            var paddedBGTileMap = new int[w, h];
            var paddedFGTileMap = new int[w, h];
            var paddedObjectTileMap = new int[w, h];

            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    paddedBGTileMap[x + 1, y + 1] = BGTileMap[x, y];
                    paddedFGTileMap[x + 1, y + 1] = FGTileMap[x, y];
                    paddedObjectTileMap[x + 1, y + 1] = ObjectTileMap[x, y];
                }
            }

            // Background section: one long per padded cell, rows in order, holding the tile index
            // plus flag bits.
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    var bgTile = TileDataDict[paddedBGTileMap[x, y]];

                    int tileValue = bgTileIndexes[paddedBGTileMap[x, y]];

                    var isSolid = bgTile.IsSolid || x == 0 || y == 0 || x == w - 1 || y == h - 1;

                    var objectTile = TileDataDict[paddedObjectTileMap[x, y]];

                    // A linked block replaces the tile and edge solidity with its own: solid or
                    // pushable.
                    if (objectTile.BlockLink != null)
                    {
                        if (!OutputProject.Instance.Blocks.ContainsKey(objectTile.BlockLink))
                        {
                            throw new Exception("Unknown block type: " + objectTile.BlockLink);
                        }

                        var block = OutputProject.Instance.Blocks[objectTile.BlockLink];

                        isSolid = block.IsSolid || block.IsPushable;
                    }



                    if (objectTile.ObjectType == TileData.ObjectType_Actor || objectTile.ObjectType == TileData.ObjectType_Block)
                    {
                        tileValue |= ((0x1) << TileFlag_HasObject);
                    }

                    if (isSolid)
                        tileValue |= ((0x1) << TileFlag_IsSolid);

                    if (bgTile.IsPressurePlate)
                        tileValue |= ((0x1) << TileFlag_IsPressurePlate);

                    // Any foreground id other than 0 maps to an index above 0.
                    if (fgTileIndexes[paddedFGTileMap[x, y]] > 0)
                        tileValue |= ((0x1) << TileFlag_HasForeground);

                    if (bgTile.Animation.TotalFrames > 0)
                    {
                        tileValue |= ((0x1) << TileFlag_HasAnimation);
                    }

                    Function.AddLong(output, tileValue);
                }
            }

            // Foreground section: one byte per cell holding its foreground index.
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Function.AddByte(output, fgTileIndexes[paddedFGTileMap[x, y]]);
                }
            }

            // Animation section: each animated cell gets a new slot, even when the same tile
            // repeats, so slots match cells in this scan order.
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    var bgTile = TileDataDict[paddedBGTileMap[x, y]];

                    if (bgTile.Animation.TotalFrames > 0)
                    {
                        Function.AddByte(output, animations.Count);
                        animations.Add(bgTile);
                    }
                    else
                    {
                        Function.AddByte(output, 0);
                    }
                }
            }

            // Object section: blocks as negated block ids, actors as actor ids, other cells as 0.
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    var objectTile = TileDataDict[paddedObjectTileMap[x, y]];


                    switch (objectTile.ObjectType)
                    {
                        case TileData.ObjectType_Block:
                            Function.AddByte(output, -OutputProject.Instance.Blocks[objectTile.BlockLink].NumericID);
                            break;
                        case TileData.ObjectType_Actor:
                            Function.AddByte(output, objectTile.ActorLink.GameActor.NumericID);
                            break;
                        default:
                            Function.AddByte(output, 0);
                            break;
                    }
                }
            }

            // The count includes placeholder slot 0.
            Function.AddWord(output, animations.Count);

            var outputAnims = new List<GameAnimation>();

            int slot = 0;

            foreach (var anim in animations)
            {
                // Only the placeholder slot may have no frames.
                if (anim.Animation.TotalFrames == 0 && slot > 0)
                {
                    throw new Exception("Map animation has 0 frames");
                }
                // Frames are rewritten in place from tile ids to background indexes, so each
                // animation is remapped once only; a second pass would look up indexes as if they
                // were ids.
                if (!outputAnims.Contains(anim.Animation))
                {
                    for (int frame = 0; frame < anim.Animation.TotalFrames; frame++)
                    {
                        anim.Animation.AnimFrames[frame] = bgTileIndexes[anim.Animation.AnimFrames[frame]];
                    }
                    outputAnims.Add(anim.Animation);
                }
                Function.AddAnimation(output, anim.Animation);
                slot++;
            }


            // Each event is type byte, push-out byte, knot offset as a long, its rectangle as four
            // words, then the enable and disable variable ids.
            Function.AddWord(output, Events.Count);

            foreach (var trigger in Events)
            {
                Function.AddByte(output, trigger.EventType);
                Function.AddByte(output, trigger.PushOut);
                // A knot lookup failure is rethrown with the missing knot name.
                try
                {
                    if (!String.IsNullOrEmpty(trigger.Divert))
                    {
                        Function.AddLong(output, OutputProject.Instance.VM_Knots[trigger.Divert].Offset);
                    }
                    else
                    {
                        Function.AddLong(output, 0);
                    }
                }
                catch (Exception)
                {
                    throw new Exception("Can't find dest knot " + trigger.Divert);
                }
                Function.AddWord(output, trigger.X);
                Function.AddWord(output, trigger.Y);
                Function.AddWord(output, trigger.Width);
                Function.AddWord(output, trigger.Height);
                if (!String.IsNullOrEmpty(trigger.EnableVariable))
                {
                    Function.AddWord(output, VM_Variable.TryGetNumericID(trigger.EnableVariable));
                }
                else
                {
                    Function.AddWord(output, 0);
                }
                if (!String.IsNullOrEmpty(trigger.DisableVariable))
                {
                    Function.AddWord(output, VM_Variable.TryGetNumericID(trigger.DisableVariable));
                }
                else
                {
                    Function.AddWord(output, 0);
                }
            }



            // Every path is its node count followed by exactly MaxPathNodes coordinate pairs,
            // zero-filled, so each path record has a fixed size.
            Function.AddWord(output, this.Paths.Count);

            foreach (var path in Paths)
            {
                Function.AddWord(output, path.Nodes.Count);
                for (int i = 0; i < GamePath.MaxPathNodes; i++)
                {
                    if (i < path.Nodes.Count)
                    {
                        Function.AddWord(output, path.Nodes[i].X);
                        Function.AddWord(output, path.Nodes[i].Y);
                    }
                    else
                    {
                        Function.AddWord(output, 0);
                        Function.AddWord(output, 0);
                    }
                }
            }

            var tilesOut = new List<byte>();


            // Background images in index order, so each image sits at its tile index; index 0
            // draws tile 0 of the first tileset, which must exist.
            foreach (var tile in bgTileIndexes.OrderBy(p => p.Value))
            {
                if (tile.Key == 0)
                {
                    Function.AddTileInterleave(tilesOut, 0, palette, Tilesets[0].bitmap);
                }
                else
                {
                    var tileData = TileDataDict[tile.Key];
                    Function.AddTileInterleave(tilesOut, tileData.RelativeID, palette, tileData.TileSet.bitmap);
                }
            }


            // Foreground images follow in the same way through the masked variant.
            foreach (var tile in fgTileIndexes.OrderBy(p => p.Value))
            {
                if (tile.Key == 0)
                {
                    Function.AddTileInterleavedMask(tilesOut, 0, palette, Tilesets[0].bitmap);
                }
                else
                {
                    var tileData = TileDataDict[tile.Key];
                    Function.AddTileInterleavedMask(tilesOut, tileData.RelativeID, palette, tileData.TileSet.bitmap);
                }
            }

            Console.WriteLine("Depth: " + Depth);
            Console.WriteLine("BG Tiles: " + bgTileIndexes.Count);
            Console.WriteLine("FG Tiles: " + fgTileIndexes.Count);
            Console.WriteLine("Animated tiles: " + (animations.Count - 1));
            Console.WriteLine("Events: " + (Events.Count - 1));
            Console.WriteLine("NPCs: " + numNPCs);
            Console.WriteLine("Paths: " + (Paths.Count - 1));



            File.WriteAllBytes(Program.OutputFolderData + NumericID + ".map", output.ToArray());

            File.WriteAllBytes(Program.OutputFolderData + NumericID + ".gfx", tilesOut.ToArray());

        }
    }
}
