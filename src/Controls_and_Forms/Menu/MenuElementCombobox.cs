/*
 * Builds a menu entry around a read-only ComboBox that is filled with the given texts and starts
 * at the given index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalbeRia.Controls_and_Forms.Menu
{
    class MenuElementCombobox : IMenuElement
    {
        /// <summary>
        /// The index is applied before the handler is attached, so the first selection raises no
        /// callback. An index outside -1 to texts.Length - 1 throws.
        /// </summary>
        public MenuElementCombobox(string name, Size size, Size decal, EventHandler onSelectedItemChanged, int selectedIndex, params string[] texts) :
            base(new ComboBox(), name, "", null, size, decal)
        {
            ((ComboBox)Control).AutoSize = false;
            ((ComboBox)Control).Items.AddRange(texts);
            ((ComboBox)Control).SelectedIndex = selectedIndex;
            ((ComboBox)Control).SelectedIndexChanged += onSelectedItemChanged;
            ((ComboBox)Control).DropDownStyle = ComboBoxStyle.DropDownList;
        }
    }
}
