/*
 * Wraps a TrackBar ranged 0 to 100 as a menu element, forwarding Scroll to the given handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalbeRia.Controls_and_Forms.Menu
{
    class MenuElementSlider : IMenuElement
    {
        public MenuElementSlider(string name, int value, EventHandler OnScroll,
            Size size, Size decal)
            : base(new TrackBar(), name, "", null, size, decal)
        {
            ((TrackBar)Control).Minimum = 0;
            ((TrackBar)Control).Maximum = 100;
            ((TrackBar)Control).Value = Math.Min(Math.Max(value, 0), 100);
            ((TrackBar)Control).BackColor = Color.Black;
            ((TrackBar)Control).Scroll += OnScroll;
            ((TrackBar)Control).TickStyle = TickStyle.None;
        }
    }
}
