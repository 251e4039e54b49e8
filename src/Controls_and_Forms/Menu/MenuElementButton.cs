/*
 * Builds a menu button on a ButtonCustom skinned by four image paths, with bold Verdana text
 * centred on it. The short constructor supplies white 10-point text and the default images under
 * img/, reusing the hover image for the disabled state.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

namespace TalbeRia.Controls_and_Forms.Menu
{
    [DebuggerDisplay("{this.Text}")]
    class MenuElementButton : IMenuElement
    {
        public MenuElementButton(string name, string text, EventHandler onClick, Size size, Size decal)
            : this(name, text, onClick, size, decal,Color.White,10.0f, "img/Button normal.bmp", "img/Button clicked.bmp", "img/Button hover.bmp","img/Button hover.bmp")
        { }

        /// <summary>
        /// Control is the ButtonCustom handed to the base constructor, so the cast to Button below
        /// holds only while ButtonCustom is a Button.
        /// </summary>
        public MenuElementButton(string name, string text, EventHandler onClick, Size size, Size decal, Color textColor, float fontSize, 
                                 string imgPathNormal, string imgPathClicked, string imgPathHover, string imgPathDisabled)
            : base(new ButtonCustom(imgPathNormal, imgPathClicked,imgPathHover,imgPathDisabled), name, text, onClick, size, decal)
        {
            //DESIGN: Background
            Control.BackColor = Color.Blue;
            //DESIGN: Text
            Control.ForeColor = textColor;
            // The size is read as points, and the last argument sets the GDI character set to 0.
            Control.Font = new Font("Verdana", fontSize, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            ((Button)Control).TextAlign = ContentAlignment.MiddleCenter;
        }
    }
}
