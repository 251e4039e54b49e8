/*
 * Wraps a PictureBox as a menu element that shows an image and is sent behind its sibling
 * controls. The file constructor stretches the image to the element size and turns black pixels
 * transparent; the stream constructor sizes the box to fit the image instead.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace TalbeRia.Controls_and_Forms.Menu
{
    [DebuggerDisplay("{this.fileName}")]
    class MenuElementImage : IMenuElement
    {
        /// <summary>
        /// Read by the debugger display; holds the path, or a fixed marker when the image came from
        /// a stream.
        /// </summary>
        string fileName = string.Empty;

        public MenuElementImage(string fileName, string name, string text, Size size, Size decal)
            : base(new PictureBox(), name, text, null, size, decal)
        {
            this.fileName = fileName;

            ((PictureBox)Control).SizeMode = PictureBoxSizeMode.StretchImage;
            ((PictureBox)Control).Image = Image.FromFile(fileName);
            ((Bitmap)((PictureBox)Control).Image).MakeTransparent(Color.Black);
            ((PictureBox)Control).BackColor = Color.Transparent;

            Control.SendToBack();
        }

        public MenuElementImage(System.IO.Stream fileStream, string name, string text, Size size, Size decal)
            : base(new PictureBox(), name, text, null, size, decal)
        {
            fileName = "[From stream]";
            ((PictureBox)Control).Image = Image.FromStream(fileStream);
            ((PictureBox)Control).SizeMode = PictureBoxSizeMode.AutoSize; 

            Control.SendToBack();
        }
    }
}
