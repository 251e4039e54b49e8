/*
 * Wraps one Windows Forms control with the name, text, click handler, size and decal that a menu
 * uses to build and place it. Each subclass creates its concrete control and passes it to the
 * protected constructor, which sizes the control and pushes the text onto it. Text stays in step
 * with the control. Width, Height and Decal only change the stored values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalbeRia.Controls_and_Forms.Menu
{
    abstract class IMenuElement
    {
        protected Control control;

        protected string name;

        protected string text;

        protected EventHandler onClick;

        protected Size size;

        protected Size decal;

        /// <summary>
        /// White at alpha 100 out of 255, so it is roughly 39% opaque.
        /// </summary>
        public static readonly Color SemiTransparentColor = Color.FromArgb(100, Color.White);

        protected IMenuElement(Control control, string name, string text, EventHandler onClick, Size size, Size decal)
        {
            this.control = control;
            control.Size = size;
            this.name = name;
            // The text goes through the property rather than the field so that the control shows
            // it. This needs control to be assigned first, because the setter reads Control.
            Text = text;
            this.onClick = onClick;
            this.size = size;
            this.decal = decal;
        }

        public Control Control
        {
            get
            {
                return control;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                Control.Text = value;
            }
        }

        public EventHandler OnClick
        {
            get
            {
                return onClick;
            }
        }

        public int Width
        {
            get
            {
                return size.Width;
            }
            // Only the stored size changes here. The control's own Size is set once, in the
            // constructor, and this setter does not update it.
            set
            {
                size.Width = value;
            }
        }

        public int Height
        {
            get
            {
                return size.Height;
            }
            set
            {
                size.Height = value;
            }
        }

        public Size Decal
        {
            get
            {
                return decal;
            }
            set
            {
                decal = value;
            }
        }
    }
}
