// Stand-in for the TiledSharp library (not served here): written from its callers in this project.
using System.Collections.Generic;
using System.Xml.Linq;

namespace TiledSharp
{
    /// <summary>
    /// The name/value pairs of a properties element; a missing element gives an empty dictionary.
    /// </summary>
    public class PropertyDict : Dictionary<string, string>
    {
        public PropertyDict(XElement xmlProp)
        {
            if (xmlProp == null)
            {
                return;
            }

            foreach (var p in xmlProp.Elements("property"))
            {
                // A multi-line value is written as the element's text instead of a value attribute.
                this[(string)p.Attribute("name")] = (string)p.Attribute("value") ?? p.Value;
            }
        }
    }
}
