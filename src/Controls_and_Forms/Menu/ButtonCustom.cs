/*
 * Swaps the background picture of a flat, borderless, stretched button as the pointer enters,
 * presses, releases and leaves it, and as Enabled changes. The four pictures are read from files
 * once, in the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalbeRia.Controls_and_Forms.Menu
{
    /// <summary>
    /// A flat button drawing its normal, clicked, hover and disabled pictures as the mouse and
    /// Enabled change.
    /// </summary>
    class ButtonCustom : Button
    {
        private Image imgNormal;
        private Image imgClicked;
        private Image imgHover;
        private Image imgDisabled;

        public ButtonCustom(string imgPathNormal, string imgPathClicked, string imgPathHover, string imgPathDisabled)
        {
            // Image.FromFile throws when a path can't be read, so one bad path fails the whole
            // button.
            imgNormal = Image.FromFile(imgPathNormal);
            imgClicked = Image.FromFile(imgPathClicked);
            imgHover = Image.FromFile(imgPathHover);
            imgDisabled = Image.FromFile(imgPathDisabled);
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            BackgroundImageLayout = ImageLayout.Stretch;
            BackgroundImage = imgNormal;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            BackgroundImage = imgHover;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Which picture shows after the pointer leaves depends on Enabled, so a disabled
            // button goes back to its disabled look rather than to normal.
            BackgroundImage = Enabled ? imgNormal : imgDisabled;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            BackgroundImage = imgClicked;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Release goes back to hover, not normal, since the pointer is taken to be still over
            // the button; OnMouseLeave then sets the resting picture.
            BackgroundImage = imgHover;
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // Turning Enabled back on shows the normal picture even when the pointer is over the
            // button.
            BackgroundImage = Enabled ? imgNormal : imgDisabled;
        }
    }
}
