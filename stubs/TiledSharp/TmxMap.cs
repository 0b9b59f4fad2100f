// Stand-in for the TiledSharp library (not served here): a small reader of Tiled .tmx maps with
// only the members that Tiled.ParseMap uses. Layer data: CSV or one tile element per cell;
// tilesets embedded in the map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TiledSharp
{
    /// <summary>
    /// Unlike TiledSharp, this stub reads only CSV or one-element-per-tile layer data and only
    /// tilesets embedded in the map. Other layer encodings and external tilesets throw
    /// NotSupportedException rather than being read.
    /// </summary>
    public class TmxMap
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public List<TmxLayer> TileLayers { get; private set; }
        public List<TmxTileset> Tilesets { get; private set; }
        public List<TmxObjectGroup> ObjectGroups { get; private set; }

        public TmxMap(string filename)
        {
            XElement xMap = XDocument.Load(filename).Element("map");
            string folder = Path.GetDirectoryName(Path.GetFullPath(filename));

            Width = (int)xMap.Attribute("width");
            Height = (int)xMap.Attribute("height");
            TileLayers = xMap.Elements("layer").Select(e => new TmxLayer(e, Width)).ToList();
            Tilesets = xMap.Elements("tileset").Select(e => new TmxTileset(e, folder)).ToList();
            ObjectGroups = xMap.Elements("objectgroup").Select(e => new TmxObjectGroup(e)).ToList();
        }
    }

    public class TmxLayer : ITmxLayer
    {
        // The top three bits of a gid are the flip flags.
        const uint FlipFlags = 0xE0000000;

        public string Name { get; private set; }
        public double Opacity { get; private set; }
        public double? OffsetX { get; private set; }
        public double? OffsetY { get; private set; }
        public PropertyDict Properties { get; private set; }
        public bool Visible { get; private set; }
        public List<TmxLayerTile> Tiles { get; private set; }

        public TmxLayer(XElement xLayer, int width)
        {
            Name = (string)xLayer.Attribute("name") ?? "";
            Opacity = (double?)xLayer.Attribute("opacity") ?? 1.0;
            OffsetX = (double?)xLayer.Attribute("offsetx");
            OffsetY = (double?)xLayer.Attribute("offsety");
            Visible = (int?)xLayer.Attribute("visible") != 0;
            Properties = new PropertyDict(xLayer.Element("properties"));

            XElement xData = xLayer.Element("data");
            string encoding = (string)xData.Attribute("encoding");
            IEnumerable<uint> gids;
            if (encoding == "csv")
            {
                gids = xData.Value.Split(new[] { ',', '\r', '\n', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse);
            }
            else if (encoding == null)
            {
                gids = xData.Elements("tile").Select(t => (uint?)t.Attribute("gid") ?? 0);
            }
            else
            {
                // TiledSharp decodes base64 layer data, plain or compressed with zlib or gzip,
                // which this stub rejects here; maps for this stub must be saved with CSV layer
                // data.
                throw new NotSupportedException("Layer data encoding " + encoding + " is not read; save the map with CSV layer data");
            }

            // The three flip bits are masked off and discarded, so a flipped tile reads as its
            // plain gid. TiledSharp instead keeps them as flip flags on each TmxLayerTile.
            Tiles = gids.Select((gid, i) => new TmxLayerTile((int)(gid & ~FlipFlags), i % width, i / width)).ToList();
        }
    }

    public class TmxLayerTile
    {
        public int Gid { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }

        public TmxLayerTile(int gid, int x, int y)
        {
            Gid = gid;
            X = x;
            Y = y;
        }
    }

    public class TmxTileset : ITmxElement
    {
        public string Name { get; private set; }
        public int FirstGid { get; private set; }
        public int TileCount { get; private set; }
        public TmxImage Image { get; private set; }
        public Dictionary<int, TmxTilesetTile> Tiles { get; private set; }

        public TmxTileset(XElement xTileset, string folder)
        {
            if (xTileset.Attribute("source") != null)
            {
                // TiledSharp loads the referenced .tsx file for a tileset with a source attribute;
                // this stub throws instead, so every tileset must be embedded in the map.
                throw new NotSupportedException("External tileset " + (string)xTileset.Attribute("source") + " is not read; embed it in the map");
            }

            Name = (string)xTileset.Attribute("name");
            FirstGid = (int)xTileset.Attribute("firstgid");
            TileCount = (int?)xTileset.Attribute("tilecount") ?? 0;
            Image = new TmxImage(xTileset.Element("image"), folder);
            Tiles = xTileset.Elements("tile").Select(e => new TmxTilesetTile(e)).ToDictionary(t => t.Id);
        }
    }

    public class TmxImage
    {
        /// <summary>
        /// The image path, resolved against the folder of the map.
        /// </summary>
        public string Source { get; private set; }

        public TmxImage(XElement xImage, string folder)
        {
            Source = Path.Combine(folder, (string)xImage.Attribute("source"));
        }
    }

    public class TmxTilesetTile
    {
        public int Id { get; private set; }
        public string Type { get; private set; }
        public PropertyDict Properties { get; private set; }

        public TmxTilesetTile(XElement xTile)
        {
            Id = (int)xTile.Attribute("id");
            // Newer Tiled versions write the type as "class".
            Type = (string)xTile.Attribute("type") ?? (string)xTile.Attribute("class");
            Properties = new PropertyDict(xTile.Element("properties"));
        }
    }

    public class TmxObjectGroup : ITmxElement
    {
        public string Name { get; private set; }
        public List<TmxObject> Objects { get; private set; }

        public TmxObjectGroup(XElement xObjectGroup)
        {
            Name = (string)xObjectGroup.Attribute("name");
            Objects = xObjectGroup.Elements("object").Select(e => new TmxObject(e)).ToList();
        }
    }

    public class TmxObject
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public string Type { get; private set; }
        public PropertyDict Properties { get; private set; }
        /// <summary>
        /// The points of a polygon or polyline, relative to X and Y; null for other objects.
        /// </summary>
        public List<TmxObjectPoint> Points { get; private set; }

        public TmxObject(XElement xObject)
        {
            X = (double?)xObject.Attribute("x") ?? 0;
            Y = (double?)xObject.Attribute("y") ?? 0;
            Width = (double?)xObject.Attribute("width") ?? 0;
            Height = (double?)xObject.Attribute("height") ?? 0;
            Type = (string)xObject.Attribute("type") ?? (string)xObject.Attribute("class") ?? "";
            Properties = new PropertyDict(xObject.Element("properties"));

            XElement xPoints = xObject.Element("polygon") ?? xObject.Element("polyline");
            if (xPoints != null)
            {
                Points = ((string)xPoints.Attribute("points")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => new TmxObjectPoint(p)).ToList();
            }
        }
    }

    public class TmxObjectPoint
    {
        public double X { get; private set; }
        public double Y { get; private set; }

        public TmxObjectPoint(string xy)
        {
            string[] parts = xy.Split(',');
            X = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
            Y = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
