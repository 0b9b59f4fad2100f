/*
 * Registers a named portrait whose NumericID is the current image count, taken just before a
 * GameImage is built from the bitmap in the talkpad palette.
 */
using System.Drawing;

namespace Scorpion.Export
{
    public class VM_Portrait
    {
        public string ID;

        public int NumericID;

        public VM_Portrait() { }

        public VM_Portrait(string name, Bitmap image)
        {
            ID = name;
            NumericID = OutputProject.Instance.Images.Count;
            new GameImage(image, false, OutputProject.Instance.TalkpadPalette, 0, 0);
            OutputProject.Instance.VM_Portrait.Add(ID, this);

        }
    }
}
