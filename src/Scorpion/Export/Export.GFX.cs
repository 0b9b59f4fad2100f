/*
 * Converts a bitmap from the import folder into a binary graphics file in the data output folder
 * and returns the palette read from that bitmap. The palette is read before the skip check, so
 * callers get it even when an up-to-date output already exists. The written file is a header of
 * width, height and depth words, then the palette, then the interleaved image data, each built by
 * a Function helper. Any failure is rethrown as one message naming the input file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Scorpion.Export
{
    public class OutputGFX
    {
        internal static List<Color> Export(string inputFile, string outputFile, string extension = "gfx")
        {
            try
            {
                //Import gfx
                string import = Program.ImportFolder + inputFile;
                string output = Program.OutputFolderData + outputFile + "." + extension;

                using (var importBM = (Bitmap)Bitmap.FromFile(import))
                {
                    List<Color> importPalette = new List<Color>();
                    // The palette is filled from the bitmap here, before the skip check, because
                    // both return paths hand it back.
                    Function.SetPalette(importPalette, importBM);

                    //check if it has been parsed before
                    FileInfo fi = new FileInfo(import);
                    FileInfo fo = new FileInfo(output);
                    // Conversion is skipped only when the output exists and its write time and
                    // byte length both equal those of the input file.
                    if (fo.Exists && fo.LastWriteTime == fi.LastWriteTime && fo.Length == fi.Length)
                    {
                        Console.WriteLine("Skipping conversion of " + inputFile);
                        return importPalette;
                    }

                    Console.WriteLine("Parsing bitmap " + inputFile);

                    List<byte> graphics = new List<byte>();
                    Function.AddWord(graphics, importBM.Width);
                    Function.AddWord(graphics, importBM.Height);
                    // The depth word is derived from the palette by Function.GetDepth.
                    Function.AddWord(graphics, Function.GetDepth(importPalette));
                    Function.AddPalette(graphics, importPalette);
                    Function.AddImageInterleaved(graphics, importPalette, importBM);

                    File.WriteAllBytes(output, graphics.ToArray());

                    return importPalette;
                }
            }
            catch (Exception ex)
            {
                // Every failure, from a missing file to a bad palette, surfaces as this message,
                // and the caught exception is not attached to it.
                throw new Exception("Cannot parse image " + inputFile);
            }
        }
    }

}
