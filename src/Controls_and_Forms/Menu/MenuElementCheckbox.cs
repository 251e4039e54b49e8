/*
 * Builds a menu entry around a CheckBox that keeps a fixed size and uses the given alignments and
 * starting state. Toggles are reported through onCheckedChanged, and the base click handler is
 * left null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalbeRia.Controls_and_Forms.Menu
{
    class MenuElementCheckbox : IMenuElement
    {
        /// <summary>
        /// Checked is set before the handler is subscribed, so building the entry does not raise
        /// onCheckedChanged.
        /// </summary>
        public MenuElementCheckbox(string name, string text, Size size, Size decal, bool isChecked, ContentAlignment textAlign, ContentAlignment checkAlign, EventHandler onCheckedChanged) :
            base(new CheckBox(), name, text, null, size, decal)
        {
            ((CheckBox)Control).Checked = isChecked;
            ((CheckBox)Control).AutoSize = false;
            ((CheckBox)Control).TextAlign = textAlign;
            ((CheckBox)Control).CheckAlign = checkAlign;
            ((CheckBox)Control).CheckedChanged += onCheckedChanged;
            Control.BackColor = Color.Transparent;
        }
    }
}
