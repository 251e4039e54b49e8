/*
 * Builds a Verdana text label for a menu in one of two forms. Without a background image it uses
 * LabelCustomNoBackground with white text, so the parent shows through; with one it uses a
 * standard Label that stretches the image over its area and centres the text, white unless a
 * colour is passed.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

namespace TalbeRia.Controls_and_Forms.Menu
{
    [DebuggerDisplay("{this.Text}")]
    class MenuElementLabel : IMenuElement
    {
        public MenuElementLabel(string name, string text, Size size, Size decal, float fontSize, FontStyle fontStyle)
            : base(new LabelCustomNoBackground(), name, text, null, size, decal)
        {
            // LabelCustomNoBackground.OnPaint draws with exactly this Font and ForeColor.
            Control.Font = new Font("Verdana", fontSize , fontStyle, GraphicsUnit.Point, ((byte)(0)));
            Control.ForeColor = Color.White;
        }
        public MenuElementLabel(string name, string text, Size size, Size decal, float fontSize, FontStyle fontStyle, string backGroundImage)
            : this(name, text, size, decal, fontSize, fontStyle, Color.White, backGroundImage)
        { }

        /// <summary>
        /// AutoSize is turned off so the label keeps the size it was given instead of resizing to
        /// fit its text.
        /// </summary>
        public MenuElementLabel(string name, string text, Size size, Size decal, float fontSize, FontStyle fontStyle, Color textColor, string backGroundImage)
            : base(new System.Windows.Forms.Label(), name, text, null, size, decal)
        {
            ((Label)Control).AutoSize = false;
            //DESIGN: Text
            ((Label)Control).TextAlign = ContentAlignment.MiddleCenter;
            ((Label)Control).Font = new Font("Verdana", fontSize, fontStyle, GraphicsUnit.Point, ((byte)(0)));
            ((Label)Control).ForeColor = textColor;
            ((Label)Control).BackgroundImage = Image.FromFile(backGroundImage);
            ((Label)Control).BackgroundImageLayout = ImageLayout.Stretch;
        }
    }
}
