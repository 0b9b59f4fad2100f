/*
 * Converts a TMX tile map into an export map. Tile ids from the "map", "foreground" and "objects"
 * layers go into three grids. Every tile of every tileset gets a TileData entry keyed by its
 * global id, and the object groups become paths or events. Layer and most property names are
 * matched after trimming and lowercasing. Only the "map" layer is required; the other two only log
 * a warning when missing. SplitIntList turns comma lists in tile properties into fixed-length
 * frame and delay arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using TiledSharp;

namespace Scorpion
{
    public static class Tiled
    {
        public static void ParseMap(List<Color> palette, string mapPath, string levelID)
        {
            var fileName = Path.GetFileNameWithoutExtension(mapPath);
            Console.WriteLine("Parsing " + mapPath);
            // The map path is joined to Program.ImportFolder by plain string concatenation, not
            // Path.Combine.
            var tmxMap = new TmxMap(Program.ImportFolder + mapPath);
            var outputMap = new Export.OutputMap(fileName, levelID, tmxMap.Width, tmxMap.Height);
            // FirstOrDefault takes the first matching layer, so any later layer whose trimmed,
            // lowercased name is the same is ignored.
            var mapLayer = tmxMap.TileLayers.FirstOrDefault(p => p.Name.Trim().ToLower() == "map");
            if (mapLayer == null) throw new Exception("Missing 'map' layer");
            foreach (var tile in mapLayer.Tiles)
            {
                // Gid is the global tile id; in TMX, 0 marks an empty cell.
                outputMap.BGTileMap[tile.X, tile.Y] = tile.Gid;
            }

            var fgLayer = tmxMap.TileLayers.FirstOrDefault(p => p.Name.Trim().ToLower() == "foreground");
            if (fgLayer == null) { Console.WriteLine("Warning: Missing 'foreground' layer"); }
            else
            {
                foreach (var tile in fgLayer.Tiles)
                {
                    outputMap.FGTileMap[tile.X, tile.Y] = tile.Gid;
                }
            }

            var objLayer = tmxMap.TileLayers.FirstOrDefault(p => p.Name.Trim().ToLower() == "objects");
            if (objLayer == null) { Console.WriteLine("Warning: Missing 'objects' layer"); }
            else
            {
                foreach (var tile in objLayer.Tiles)
                {
                    outputMap.ObjectTileMap[tile.X, tile.Y] = tile.Gid;
                }
            }

            // Entry 0 gives empty cells a default tile, so lookups of gid 0 succeed.
            outputMap.TileDataDict[0] = new Export.TileData();
            foreach (TmxTileset tileset in tmxMap.Tilesets)
            {
                // The tileset image is loaded from the source path that the tileset gives.
                var outputTileset = new Export.TileSet()
                {
                    bitmap = (Bitmap)Image.FromFile(tileset.Image.Source),
                    firstGid = tileset.FirstGid
                };
                // Only tiles that carry their own data appear in this loop; the loop below fills
                // in the rest of the tileset.
                foreach (var tilesetTile in tileset.Tiles.Values)
                {
                    var newTile = new Export.TileData() { TileSet = outputTileset, RelativeID = tilesetTile.Id };

                    string tilename = null;
                    
                    foreach(var prop in tilesetTile.Properties)
                    {
                        switch (prop.Key.Trim().ToLower())
                        {
                            case "solid":
                                // Any value other than "true", after trimming and lowercasing,
                                // leaves the flag false.
                                newTile.IsSolid = prop.Value.Trim().ToLower() == "true";
                                break;
                            case "pressureplate":
                                newTile.IsPressurePlate = prop.Value.Trim().ToLower() == "true";
                                break;
                            case "anim_delay":
                                // Delays are kept as given, while frame ids are shifted by
                                // FirstGid to global ids: with FirstGid 33, "0,1" becomes 33 and
                                // 34.
                                newTile.Animation.AnimDelays = SplitIntList(prop.Value);
                                break;
                            case "anim_frames":
                                newTile.Animation.AnimFrames = SplitIntList(prop.Value, tileset.FirstGid);
                                break;
                            case "anim_type":
                                newTile.Animation.AnimRandom = prop.Value.Trim().ToLower() == "random";
                                break;
                            case "anim_variable":
                                newTile.Animation.AnimVariable = prop.Value.Trim().ToLower();
                                break;
                            case "name":
                                tilename = prop.Value.Trim().ToLower();
                                break;
                            default:
                                break;
                        }
                    }

                    // The tile's type is used unless a property keyed exactly "Type" exists, which
                    // overrides it; a missing type becomes an empty string.
                    var objectTypeName = tilesetTile.Type ?? "";
                    if (tilesetTile.Properties.ContainsKey("Type"))
                    {
                        objectTypeName = tilesetTile.Properties["Type"];
                    }
                    objectTypeName = objectTypeName.Trim().ToLower();

                    // Any type but a block or an actor keeps the default and gets no link.
                    switch (objectTypeName) {
                        case "block":
                            newTile.ObjectType = Export.TileData.ObjectType_Block;
                            // The tile's "name" property is the link for both kinds; without one,
                            // the link is null.
                            newTile.BlockLink = tilename;
                            break;
                        case "actor":
                            newTile.ObjectType = Export.TileData.ObjectType_Actor;
                            newTile.ActorLink = new Export.GameActorLink(tilename);
                            break;
                    }

                    // Keys are global ids, and Dictionary.Add throws if two tilesets produce the
                    // same id.
                    outputMap.TileDataDict.Add(tilesetTile.Id + tileset.FirstGid, newTile);
                }
                // Fills every remaining id in this tileset's range with a plain entry, so with
                // FirstGid 1 and TileCount 64, all ids from 1 to 64 exist.
                for (int i = tileset.FirstGid; i < tileset.FirstGid + tileset.TileCount; i++)
                {
                    if (!outputMap.TileDataDict.ContainsKey(i))
                    {
                        outputMap.TileDataDict.Add(i, new Export.TileData() { TileSet = outputTileset, RelativeID = i - tileset.FirstGid });
                    }
                }

                outputMap.Tilesets.Add(outputTileset);
            }

            foreach (var objGroup in tmxMap.ObjectGroups)
            {
                foreach (var obj in objGroup.Objects)
                {
                    // Objects with points become paths, and all other objects become events.
                    if (obj.Points != null && obj.Points.Count > 0)
                    {
                        var newPathObj = new Export.GamePath();
                        double startX = obj.X, startY = obj.Y;
                        foreach (var node in obj.Points)
                        {
                            // Points are offsets from the object position, and the sum becomes a
                            // one-based cell of 16 pixels: X 32 plus 8 gives floor(40/16)+1 = 3.
                            int nodeX = (int)Math.Floor((startX + node.X) / 16d) + 1;
                            int nodeY = (int)Math.Floor((startY + node.Y) / 16d) + 1;
                            newPathObj.Nodes.Add(new Export.GamePath_Node() { X = nodeX, Y = nodeY });
                        }
                        outputMap.Paths.Add(newPathObj);
                    }
                    else
                    {


                        // Properties whose keys match after trimming and lowercasing overwrite one
                        // another, so the last one read wins.
                        string divert = null, enableVar = null, disableVar = null, teleportName = null;
                        int pushout = 0;
                        foreach (var objProperty in obj.Properties)
                        {
                            var val = objProperty.Value.Trim().ToLower();
                            switch (objProperty.Key.Trim().ToLower())
                            {
                                case "teleportname":
                                    teleportName = val;
                                    // Created at the object's centre in pixels, for example X 100
                                    // with width 32 gives 116; the returned object is not kept
                                    // here.
                                    new Export.GameTeleportSource(levelID, teleportName, (int)(obj.X + obj.Width / 2d), (int)(obj.Y + obj.Height / 2d));
                                    break;
                                case "divert":
                                    divert = val;
                                    break;
                                case "enablevariable":
                                    enableVar = val;
                                    break;
                                case "disablevariable":
                                    disableVar = val;
                                    break;
                                case "pushout":
                                    // An unknown pushout value keeps 0, no push.
                                    switch (val)
                                    {
                                        case "up":
                                            pushout = Export.GameEvent.PUSHOUT_UP;
                                            break;
                                        case "down":
                                            pushout = Export.GameEvent.PUSHOUT_DOWN;
                                            break;
                                        case "left":
                                            pushout = Export.GameEvent.PUSHOUT_LEFT;
                                            break;
                                        case "right":
                                            pushout = Export.GameEvent.PUSHOUT_RIGHT;
                                            break;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Unknown object types fall back to a trigger.
                        int eventType = Export.GameEvent.EVENTTYPE_TRIGGER;

                        // The object's type is trimmed and lowercased, and only these three names
                        // change the event type.
                        switch (obj.Type.Trim().ToLower())
                        {
                            case "trigger": eventType = Export.GameEvent.EVENTTYPE_TRIGGER; break;
                            case "dialogue": eventType = Export.GameEvent.EVENTTYPE_DIALOGUE; break;
                            case "interaction": eventType = Export.GameEvent.EVENTTYPE_INTERACTION; break;
                        }
                        // The position is shifted 16 pixels on each axis, one cell, matching the
                        // +1 cell used for path nodes; the size is truncated to whole pixels.
                        outputMap.Events.Add(new Export.GameEvent()
                        {
                            X = (int)(obj.X + 16), Y = (int)(obj.Y + 16), Width = (int)obj.Width, Height = (int)obj.Height, EventType = eventType, Divert = divert, EnableVariable = enableVar, DisableVariable = disableVar, PushOut = pushout
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Splits on commas and parses each part with int.Parse, which throws on blanks or
        /// non-numbers such as a trailing comma. It adds the offset, then pads with zeros up to
        /// GameAnimation.MaxAnimFrames, and longer lists are not cut. For example, "1,2" with
        /// offset 10 gives 11, 12, 0 and so on.
        /// </summary>
        private static int[] SplitIntList(string values, int offset = 0)
        {
            var list = new List<int>();
            foreach (var p in values.Split(new char[] { ',' }))
            {
                list.Add(int.Parse(p) + offset);
            }
            while (list.Count < Export.GameAnimation.MaxAnimFrames) list.Add(0);
            return list.ToArray();
        }
    }
}
