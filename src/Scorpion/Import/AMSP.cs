/*
 * Loads a sprite file into a palette and a list of sprites. When readTiles is set, it draws all
 * sprites onto one sheet with 16 columns instead. The constructor reads the 32-colour palette from
 * the file's last 64 bytes first, because every pixel is looked up in it. It then walks the sprite
 * headers and bit planes from byte 6 onward. RequestAnimation collects named frame ranges, and
 * ExportTo writes them after the PNG frames, so requests have to come before export.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Scorpion.Export;

namespace Scorpion.Import
{
    /// <summary>
    /// A named run of sprite frames; FirstFrame is one-based, because ExportTo subtracts one to
    /// reach the zero-based frame names.
    /// </summary>
    public class AMSP_Anim
    {
        public int FirstFrame;
        public int TotalFrames;
        public string Name;

        public AMSP_Anim() { }
    }
    public class AMSP
    {
        /// <summary>
        /// Holds 32 colours, or 64 when the header format is 6; pixel values index into it, and
        /// entry 0 is made fully transparent.
        /// </summary>
        public List<Color> PaletteList = new List<Color>();
        public List<AMSP_Sprite> SpriteList = new List<AMSP_Sprite>();
        public List<AMSP_Anim> AnimationRequests = new List<AMSP_Anim>();
        public Bitmap TileMap;
        public int NumOfTiles;
        internal string Tag;

        public AMSP(string path, bool readTiles = false)
        {
            byte[] b = File.ReadAllBytes(path);
            BitArray bits = new BitArray(b);

            // Each header value is built from two consecutive bytes; width is stored in units of
            // 16 pixels, so a stored 2 means 32 pixels.
            NumOfTiles = Function.BytesToWord(b[4], b[5]);
            int width = Function.BytesToWord(b[6], b[7]) * 16;
            int height = Function.BytesToWord(b[8], b[9]);
            int format = Function.BytesToWord(b[10], b[11]);
            int pos = b.Length - 64;

            // Read Palette
            for (int i = 0; i < 32; i++)
            {
                // Each 4-bit channel is widened to 8 bits by repeating the nibble: a red byte of
                // 0x0A gives 0xAA, and a second byte of 0x5C gives green 0x55 and blue 0xCC.
                int red = b[pos];
                red = (red << 4) | red;
                int green = b[pos + 1] >> 4;
                green = (green << 4) | green;
                int blue = (b[pos + 1] & 0x0F);
                blue = (blue << 4) | blue;
                PaletteList.Add(Color.FromArgb(255, red, green, blue));
                pos += 2;
            }
            if (format == 6)
                for (int i = 0; i < 32; i++)
                {
                    // Format 6 adds a second bank, so indices 32 to 63 are half-brightness copies
                    // of 0 to 31; for example, red 0xAA becomes 0x55.
                    PaletteList.Add(Color.FromArgb(255, PaletteList[i].R / 2, PaletteList[i].G / 2, PaletteList[i].B / 2));
                }
            // Only alpha changes and the RGB is kept, so pixels with index 0 draw as transparent.
            PaletteList[0] = Color.FromArgb(0, PaletteList[0]);




            if (readTiles)
            {
                // The sheet reserves one slot more than the sprite count for the black corner
                // drawn at the end, and rows round up: 40 sprites need 41 slots, which is 3 rows
                // of 16.
                int t = NumOfTiles + 1;
                int h = t / 16;
                if (t % 16 > 0) h++;
                TileMap = new Bitmap(16 * width, h * height);
            }

            // Sprite headers start at byte 6, so the first sprite's header is the same bytes that
            // the file-wide width, height and format were read from.
            pos = 6;
            // Read Sprites
            for (int n = 0; n < NumOfTiles; n++)
            {
                width = Function.BytesToWord(b[pos], b[pos + 1]) * 16;
                height = Function.BytesToWord(b[pos + 2], b[pos + 3]);
                format = Function.BytesToWord(b[pos + 4], b[pos + 5]);
                int hotspotX = Function.BytesToWord(b[pos + 6], b[pos + 7]);
                int hotspotY = Function.BytesToWord(b[pos + 8], b[pos + 9]);
                pos += 10;
                AMSP_Sprite spr = new AMSP_Sprite(width, height, hotspotX, hotspotY);
                SpriteList.Add(spr);
                int xOff = (n % 16) * width;
                int yOff = (n / 16) * height;
                // Pixels are stored as format bit planes, each holding width*height bits in row
                // order, and plane k supplies bit k of the palette index; with 4 planes, a pixel
                // set in planes 0 and 2 gets index 5.
                for (int i = 0; i < width; i++)
                    for (int j = 0; j < height; j++)
                    {
                        int c = 0;
                        int m = i + j * width;
                        for (int k = 0; k < format; k++)
                        {
                            var bitIndex = pos * 8 + m + k * width * height;
                            // BitArray numbers bits from the least significant bit of each byte,
                            // so the position is mirrored inside its byte to read the most
                            // significant bit first; bit index 10 maps to 13, which is bit 5 of
                            // byte 1, the third from its top.
                            var bitPosition = (bitIndex / 8) * 8 + (7 - bitIndex % 8);
                            if (bits[bitPosition])
                            {
                                c += (1 << k);
                            }
                        }
                        // In sheet mode only TileMap is drawn, so each sprite's Image stays blank
                        // and its PixelData stays zero, and those blank Images are what ExportTo
                        // saves.
                        if (readTiles) TileMap.SetPixel(i + xOff, j + yOff, PaletteList[c]);
                        else
                        {
                            spr.Image.SetPixel(i, j, PaletteList[c]);
                            spr.PixelData[i, j] = c;
                        }
                    }
                // Width is a multiple of 16, so every plane ends on a byte boundary and this step
                // lands on the next sprite's header.
                pos += width * height * format / 8;
            }
            if (readTiles)
            {
                // Uses the last sprite's width and height, so the sheet layout assumes all sprites
                // are the same size. The 16x16 corner is cut to the slot's height, so sprites
                // under 16 pixels tall keep it inside the sheet.
                var cornerX = (NumOfTiles % 16) * width;
                var cornerY = (NumOfTiles / 16) * height;
                for (int i = 0; i < 16; i++)
                    for (int j = 0; j < Math.Min(16, height); j++)
                    {
                        TileMap.SetPixel(i + cornerX, j + cornerY, Color.Black);
                    }
            }
        }

        /// <summary>
        /// Creates the folder path/name/ and saves each sprite as a three-digit PNG (000.png,
        /// 001.png) with a matching frame entry; the entry's x and y are the negated hotspot, which
        /// places the hotspot at the frame origin.
        /// </summary>
        internal void ExportTo(string path, string name)
        {
            path = path + "/" + name + "/";

            Directory.CreateDirectory(path);
            using (var sw = new StreamWriter(path + name + ".sprtr"))
            {
                sw.WriteLine("[Spriter Data]");
                sw.WriteLine("Version Number=8");
                sw.WriteLine("[char first character/variables]");
                sw.WriteLine("variable a=0");

                for (int i = 0; i < SpriteList.Count; i++)
                {
                    var spr = SpriteList[i];
                    string filename = i.ToString("D3") + ".png";
                    spr.Image.Save(path + filename);
                    sw.WriteLine("[frame F{0}]", i.ToString("D3"));
                    sw.WriteLine("sprite 0 angle=0");
                    sw.WriteLine("sprite 0 color=0");
                    sw.WriteLine("sprite 0 height={0}", spr.Image.Height);
                    sw.WriteLine("sprite 0 image=\\{0}", filename);
                    sw.WriteLine("sprite 0 ink=normal");
                    sw.WriteLine("sprite 0 opacity=100");
                    sw.WriteLine("sprite 0 width={0}", spr.Image.Width);
                    sw.WriteLine("sprite 0 x={0}", -spr.HotspotX);
                    sw.WriteLine("sprite 0 x flip=0");
                    sw.WriteLine("sprite 0 y={0}", -spr.HotspotY);
                    sw.WriteLine("sprite 0 y flip=0");
                }
                foreach(var anim in AnimationRequests)
                {
                    sw.WriteLine("[char first character/anim " + anim.Name + "]");
                    for (int i = 0; i < anim.TotalFrames; i++)
                    {
                        sw.WriteLine("=");
                        // For example, FirstFrame 5 with 3 frames lists F004, F005 and F006.
                        sw.WriteLine("frame {0}=F{1}", i, (i + anim.FirstFrame - 1).ToString("D3"));
                        sw.WriteLine("frame {0} duration=10", i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the name to use: an identical frame range reuses the earlier name even if the
        /// requested name differs, while a known name with different frames throws.
        /// </summary>
        internal string RequestAnimation(AMSP_Anim animRequest)
        {
            // If it already exists
            var existingAnim = AnimationRequests.FirstOrDefault(p => p.FirstFrame == animRequest.FirstFrame && p.TotalFrames == animRequest.TotalFrames);
            if (existingAnim != null)
            {
                return existingAnim.Name;
            }

            // If another animation has the same name but not the same frames
            existingAnim = AnimationRequests.FirstOrDefault(p => p.Name == animRequest.Name);
            if (existingAnim != null)
            {
                throw new Exception("Animation request error for " + animRequest.Name);
            }

            AnimationRequests.Add(animRequest);
            return animRequest.Name;
        }
    }

    public class AMSP_Sprite
    {
        public AMSP_Sprite(int width, int height, int hotspotX, int hotspotY)
        {
            PixelData = new int[width, height];
            Image = new Bitmap(width, height);
            HotspotX = hotspotX;
            HotspotY = hotspotY;
        }

        /// <summary>
        /// Palette index of each pixel, indexed [x, y].
        /// </summary>
        public int[,] PixelData;
        public int HotspotX;
        public int HotspotY;
        public Bitmap Image;
        public int foreground;
        public int var2;
        public int var3;
        public int collision;
        public int var5;
        public int var6;
    }
}
