/*
 * Holds one tile animation frame from its tileid and duration attributes; a missing attribute
 * makes the int cast throw.
 */
using System;
using System.Xml.Linq;

namespace TiledSharp
{
    public class TmxAnimationFrame
    {
        public int Id { get; private set; }
        public int Duration { get; private set; }

        public TmxAnimationFrame(XElement xFrame)
        {
            Id = (int)xFrame.Attribute("tileid");
            Duration = (int)xFrame.Attribute("duration");
        }
    }
}
