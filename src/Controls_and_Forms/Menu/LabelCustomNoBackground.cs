/*
 * Draws its Text onto a panel without painting any background, so whatever lies behind it shows
 * through around the letters.
 */
using System.Windows.Forms;
using System.Drawing;

namespace TalbeRia.Controls_and_Forms.Menu
{
    public class LabelCustomNoBackground : Panel
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20;
                return cp;
            }
        }

        public LabelCustomNoBackground()
        {
        }

        /// <summary>
        /// Left empty so the base background fill never runs, keeping the area behind the text
        /// unpainted.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {}

        protected override void OnPaint(PaintEventArgs e)
        {
            // The text wraps inside ClientRectangle, and the brush is disposed after each paint.
            using (SolidBrush brush = new SolidBrush(ForeColor))
                e.Graphics.DrawString(Text, Font, brush, ClientRectangle);
        }
    }
}
