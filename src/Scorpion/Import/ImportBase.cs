/*
 * Creates a new project folder from a map bitmap. It asks on the console for a project name and a
 * bitmap path, cuts the bitmap into 16x16 tiles and deduplicates them into the static Tiles list.
 * It then fills a map template with tile indices, writes a tile sheet, the project files and a
 * palette image. Tiles and PaletteSet are static and not cleared here, so a second run in the same
 * process keeps the tiles and colours of the first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Scorpion.Import
{
    public class ImportBase
    {
        public static string ProjectName;
                        
        public static List<Color[,]> Tiles = new List<Color[,]>();
        public static HashSet<Color> PaletteSet = new HashSet<Color>();
                
        public static void FromBitmap()
        {
            Setup();

            Console.WriteLine("Load bitmap from which path?");
            string path = Console.ReadLine();
            Bitmap bm = (Bitmap)Image.FromFile(path);

            // Integer division drops partial tiles at the right and bottom edges. For example, a
            // 100x50 bitmap gives 6x3 tiles.
            int mapWidth = bm.Width / 16;
            int mapHeight = bm.Height / 16;

            int[,] layer = new int[mapWidth, mapHeight];

            for (int y = 0; y < mapHeight; y++)
            {
                for (int x = 0; x < mapWidth; x++)
                {
                    // One is added so map indices start at 1, leaving 0 for the empty secondary
                    // layer.
                    layer[x, y] = GetTile(bm, x, y) + 1;
                }
            }
            bm.Dispose();

            string primaryLayer = "";
            for (int y = 0; y < mapHeight; y++)
            {
                for (int x = 0; x < mapWidth; x++)
                {
                    primaryLayer += layer[x, y].ToString() + ",";
                }
                primaryLayer += Environment.NewLine;
            }
            // Trim removes the final newline and Substring removes the trailing comma. A bitmap
            // smaller than one tile leaves an empty string, and Substring then throws.
            primaryLayer = primaryLayer.Trim();
            primaryLayer = primaryLayer.Substring(0, primaryLayer.Length - 1);

            string secondaryLayer = "";
            //write an empty layer
            for (int y = 0; y < mapHeight; y++)
            {
                for (int x = 0; x < mapWidth; x++)
                {
                    secondaryLayer += "0,";
                }
                secondaryLayer += Environment.NewLine;
            }
            secondaryLayer = secondaryLayer.Trim();
            secondaryLayer = secondaryLayer.Substring(0, secondaryLayer.Length - 1);


            string map = File.ReadAllText("template/map_frombitmap.tmx");

            map = map.Replace("{mapwidth}", mapWidth.ToString());
            map = map.Replace("{mapheight}", mapHeight.ToString());
            map = map.Replace("{primarylayer}", primaryLayer);
            map = map.Replace("{secondarylayer}", secondaryLayer);
            map = map.Replace("{tilecount}", Tiles.Count.ToString());

            string project = File.ReadAllText("template/project.txt");
            // The template goes through string.Format, so its literal braces must be doubled and
            // only {0} receives the project name.
            project = string.Format(project, ProjectName);
            File.WriteAllText(ProjectName + "/project.txt", project);

            File.Copy("template/project.ink", ProjectName + "/project.ink", true);
            File.Copy("template/objects.png", ProjectName + "/maps/objects.png", true);

            //Create tiles.png 16x16 tiles
            Bitmap tilesBM = new Bitmap(256, Tiles.Count / 16 * 16 + 16);
            int tileY = 0;
            int tileX = 0;
            foreach (Color[,] t in Tiles)
            {
                for (int ty = 0; ty < 16; ty++)
                {
                    for (int tx = 0; tx < 16; tx++)
                    {
                        tilesBM.SetPixel(tx + tileX * 16, ty + tileY * 16, t[tx, ty]);
                    }
                }
                tileX++;
                if (tileX == 16)
                {
                    tileX = 0;
                    tileY++;
                }
            }

            tilesBM.Save(ProjectName + "/maps/tiles.png", ImageFormat.Png);
            tilesBM.Dispose();
            File.WriteAllText(ProjectName + "/maps/map.tmx", map);

            ExportBlockPalette(ProjectName);
        }

        internal static void Setup()
        {
            Console.WriteLine("Give this project a name:");
            ProjectName = Console.ReadLine();

            SetupFolders();
        }

        public static void SetupFolders()
        {
            Directory.CreateDirectory(ProjectName);
            Directory.CreateDirectory(ProjectName + "/maps");
            Directory.CreateDirectory(ProjectName + "/panels");
            Directory.CreateDirectory(ProjectName + "/music");
            Directory.CreateDirectory(ProjectName + "/anim5");
            Directory.CreateDirectory(ProjectName + "/icons");
        }

        /// <summary>
        /// Searches Tiles linearly, comparing all 256 pixels, and returns the index of the first
        /// identical tile. Otherwise the tile is copied in and its colours are added to PaletteSet.
        /// Only new tiles add colours, since an identical tile has the same ones.
        /// </summary>
        static int GetTile(Bitmap bm, int x, int y)
        {
            foreach (Color[,] tile in Tiles)
            {
                bool differs = false;
                for (int ty = 0; ty < 16; ty++)
                {
                    for (int tx = 0; tx < 16; tx++)
                    {
                        Color c = bm.GetPixel(x * 16 + tx, y * 16 + ty);
                        if (c != tile[tx, ty])
                        {
                            differs = true;
                            break;
                        }
                    }
                    if (differs)
                    {
                        break;
                    }
                }

                if (!differs)
                {
                    return Tiles.IndexOf(tile);
                }
            }

            Color[,] newTile = new Color[16, 16];
            for (int ty = 0; ty < 16; ty++)
            {
                for (int tx = 0; tx < 16; tx++)
                {
                    Color c = bm.GetPixel(x * 16 + tx, y * 16 + ty);
                    newTile[tx, ty] = c;
                    PaletteSet.Add(c);
                }
            }
            Tiles.Add(newTile);
            return Tiles.Count - 1;
        }

        /// <summary>
        /// Writes a 16x16 8-bit indexed image in which pixel i uses palette entry i. With a 16-byte
        /// row, the 256 bytes fill the image row by row, showing every colour once in order. Unused
        /// entries are black, alpha is forced to 255, and more than 256 colours would overrun the
        /// entry array and throw.
        /// </summary>
        internal static void ExportBlockPalette(string projectPath)
        {
            Bitmap tempImage = new Bitmap(16, 16, PixelFormat.Format8bppIndexed);

            List<Color> palette = new List<Color>(PaletteSet);
            Function.OrderPalette(palette);

            ColorPalette palettenew = tempImage.Palette;
            byte[] columnPixels = new byte[256];

            for (int colNum = 0; colNum < palette.Count; colNum++)
            {
                palettenew.Entries[colNum] = Color.FromArgb(255, palette[colNum]);
                columnPixels[colNum] = (byte)colNum;
            }

            for (int blankColNums = palette.Count; blankColNums < 256; blankColNums++)
            {
                palettenew.Entries[blankColNums] = Color.Black;
            }

            // The Palette getter returns a copy, so the edited palette only takes effect once it
            // is assigned back.
            tempImage.Palette = palettenew;

            BitmapData bitmapData = tempImage.LockBits(new Rectangle(0, 0, tempImage.Width, tempImage.Height), ImageLockMode.ReadWrite, tempImage.PixelFormat);
            System.Runtime.InteropServices.Marshal.Copy(columnPixels, 0, bitmapData.Scan0, columnPixels.Length);
            tempImage.UnlockBits(bitmapData);
            tempImage.Save(projectPath + "/project_palette.png");
            tempImage.Dispose();
        }
    }
}
