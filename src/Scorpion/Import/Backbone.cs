using System;
using System.Drawing;
using System.IO;

namespace Scorpion.Import
{
    /// <summary>
    /// Starts a project from a bitplane sprite bank: its sprites and sprite file go into the new
    /// project, and its colours into the project palette.
    /// </summary>
    public class Backbone
    {
        public static void FromBackbone()
        {
            ImportBase.Setup();

            Console.WriteLine("Load sprite bank from which path?");
            string path = Console.ReadLine();
            AMSP bank = new AMSP(path);

            // The sprites land in a subfolder named after the bank file.
            bank.ExportTo(ImportBase.ProjectName, Path.GetFileNameWithoutExtension(path));

            foreach (Color c in bank.PaletteList)
            {
                ImportBase.PaletteSet.Add(c);
            }

            ImportBase.ExportBlockPalette(ImportBase.ProjectName);
        }
    }
}
