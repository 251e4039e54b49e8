/*
 * Builds a menu entry around a fixed-size RadioButton. It has white text over a transparent
 * background and reports changes through onCheckedChanged; the base click handler stays null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalbeRia.Controls_and_Forms.Menu
{
    class MenuElementRadioButton : IMenuElement
    {
        /// <summary>
        /// Checked is set before the handler is subscribed, so the starting state raises no
        /// callback. Grouping with other radio buttons follows whichever parent the control is
        /// later added to.
        /// </summary>
        public MenuElementRadioButton(string name, string text, Size size, Size decal, bool isChecked, ContentAlignment textAlign, ContentAlignment checkAlign, EventHandler onCheckedChanged) :
            base(new RadioButton(), name, text, null, size, decal)
        { 
            ((RadioButton)Control).Checked = isChecked;
            ((RadioButton)Control).AutoSize = false;
            ((RadioButton)Control).TextAlign = textAlign;
            ((RadioButton)Control).CheckAlign = checkAlign;
            ((RadioButton)Control).CheckedChanged += onCheckedChanged;
            ((RadioButton)Control).ForeColor = Color.White;
            ((RadioButton)Control).BackColor = Color.Transparent;
        }
    }
}
