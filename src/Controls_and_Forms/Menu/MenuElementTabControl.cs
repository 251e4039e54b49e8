/*
 * Wraps a TabControl as a menu element and adds pages on request, keeping them in a list whose
 * count gives each new page its TabIndex. A DrawItem handler centres each tab title in its tab
 * rectangle, drawing the selected tab as red text over a gray fill.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace TalbeRia.Controls_and_Forms.Menu
{
    class MenuElementTabControl : IMenuElement
    {
        List<TabPage> tabsList;

        public MenuElementTabControl(string name, string text, Size size, Size decal)
            : base(new System.Windows.Forms.TabControl(), name, text, null, size, decal)
        {
            tabsList = new List<TabPage>();
            ((TabControl)Control).Font = new Font("Verdana", 10.0f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
          
        }

        /// <summary>
        /// Brushes made here for the text are created on each draw and not disposed.
        /// </summary>
        private void MenuElementTabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            Graphics g = e.Graphics;
            Brush currentBrush;
            TabPage Tab = ((TabControl)Control).TabPages[e.Index];

            Rectangle Bounds = ((TabControl)Control).GetTabRect(e.Index);

            // This is an equality test, so only a state of exactly Selected is highlighted;
            // combined flags such as Selected with Focus take the else branch.
            if (e.State == DrawItemState.Selected)
            {
                currentBrush = new SolidBrush(Color.Red);
                g.FillRectangle(Brushes.Gray, e.Bounds);
            }
            else
            {
                currentBrush = new SolidBrush(e.ForeColor);
            }

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            g.DrawString(Tab.Text, Control.Font, currentBrush, Bounds, sf);

        }

        public TabPage AddElement(string name, string text)
        {
            TabPage tab = new TabPage();
            tab.Location = new System.Drawing.Point(4, 22);
            tab.Name = name;
            tab.Padding = new System.Windows.Forms.Padding(3);
            tab.Size = new System.Drawing.Size(192, 74);
            // Pages are numbered in the order they are added: the first gets 0, the second 1.
            tab.TabIndex = tabsList.Count;
            tab.Text = text;

            tab.UseVisualStyleBackColor = true;
            tab.BackColor = Color.FromArgb(255, 0, 0, 30);

            // Adding the page to Control.Controls is what shows it as a tab; the list only mirrors
            // that order.
            tabsList.Add(tab);
            Control.Controls.Add(tab);
            return tab;
        }

    }
}
