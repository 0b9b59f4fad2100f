/*
 * Parses a Tiled map into OutputProject.Instance and checks the tile layers, per-tile data, events
 * and paths it records under the given key. The test creates a fresh OutputProject and points
 * Program.ImportFolder at the run's folder before passing ParseMap a relative path. Both are
 * static and shared with other tests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Scorpion.Export;
using Xunit;

namespace Scorpion.Tests
{
    public class TiledMapTests
    {
        /// <summary>
        /// The map layer's name has spaces and a capital, and the second row holds a gid with
        /// Tiled's top flip bit set (2147483650 is 0x80000002). Block and divert names are mixed
        /// case. The asserts expect these to come out trimmed, masked and lowercased.
        /// </summary>
        const string Map = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<map width=""3"" height=""2"" tilewidth=""16"" tileheight=""16"">
 <tileset firstgid=""1"" name=""t"" tilewidth=""16"" tileheight=""16"" tilecount=""4"" columns=""4"">
  <image source=""tiles.png""/>
  <tile id=""1""><properties><property name=""solid"" value=""true""/></properties></tile>
  <tile id=""2"" type=""block""><properties><property name=""name"" value=""Crate""/></properties></tile>
 </tileset>
 <layer name="" Map "" width=""3"" height=""2""><data encoding=""csv"">
1,2,1,
2147483650,1,1
</data></layer>
 <layer name=""objects"" width=""3"" height=""2""><data encoding=""csv"">0,0,3,0,0,0</data></layer>
 <objectgroup name=""events"">
  <object id=""1"" type=""Dialogue"" x=""32"" y=""16"" width=""16"" height=""8"">
   <properties><property name=""divert"" value=""Talk""/><property name=""pushout"" value=""left""/></properties>
  </object>
  <object id=""2"" x=""8"" y=""8""><polyline points=""0,0 32,0 32,40""/></object>
 </objectgroup>
</map>";

        [Fact]
        public void ParseMapReadsLayersTilesetsEventsAndPaths()
        {
            using (var run = new CompilerRun())
            {
                run.Write("maps/level.tmx", Map);
                // A width of 64 pixels gives the tileset's four 16-pixel columns.
                run.Png("maps/tiles.png", 64, 16, new[] { Color.Black, Color.White }, (x, y) => 1);
                new OutputProject();
                Program.ImportFolder = run.Dir + "/";

                Tiled.ParseMap(OutputProject.Instance.ProjectPalette, "maps/level.tmx", "first");

                OutputMap map = OutputProject.Instance.Maps["first"];
                Assert.Equal("level", map.Name);
                // BGTileMap is indexed [x, y]: column 0 reads 1 over 2, where the 2 is the flipped
                // gid with its flag bit removed.
                Assert.Equal(new[,] { { 1, 2 }, { 2, 1 }, { 1, 1 } }, map.BGTileMap);
                Assert.Equal(3, map.ObjectTileMap[2, 0]);
                // Tileset ids are one below gids, so solid tile id 1 is entry 2 and block tile id
                // 2 is entry 3. Entries run from 0 to 4, with gid 0 included.
                Assert.True(map.TileDataDict[2].IsSolid);
                Assert.Equal(1, map.TileDataDict[3].ObjectType);
                Assert.Equal("crate", map.TileDataDict[3].BlockLink);
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, map.TileDataDict.Keys.OrderBy(k => k));
                GameEvent talk = map.Events[1];
                // The dialogue object at (32, 16), 16 by 8, is expected as type 2 at (48, 32),
                // with pushout left stored as 3.
                Assert.Equal(new[] { 2, 48, 32, 16, 8, 3 }, new[] { talk.EventType, talk.X, talk.Y, talk.Width, talk.Height, talk.PushOut });
                Assert.Equal("talk", talk.Divert);
                var nodes = map.Paths[1].Nodes;
                // Polyline points are offsets from (8, 8), so the path runs through (8, 8), (40,
                // 8) and (40, 48) in pixels and is expected as nodes (1, 1), (3, 1) and (3, 4).
                Assert.Equal(new[] { 1, 1, 3, 1, 3, 4 }, new[] { nodes[0].X, nodes[0].Y, nodes[1].X, nodes[1].Y, nodes[2].X, nodes[2].Y });
            }
        }
    }
}
