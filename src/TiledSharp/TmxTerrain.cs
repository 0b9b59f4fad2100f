/*
 * Reads a terrain's name and tile number from its XML attributes and its Properties from the
 * properties child element; a missing tile attribute makes the int cast throw.
 */
using System;
using System.Xml.Linq;

namespace TiledSharp
{
    public class TmxTerrain : ITmxElement
    {
        public string Name { get; private set; }
        public int Tile { get; private set; }
        public PropertyDict Properties { get; private set; }

        public TmxTerrain(XElement xTerrain)
        {
            Name = (string)xTerrain.Attribute("name");
            Tile = (int)xTerrain.Attribute("tile");
            Properties = new PropertyDict(xTerrain.Element("properties"));
        }
    }
}
