// Stand-in for SlimDX's DirectInput (DirectX is not on these machines), with only the members
// TalbeRia calls. The keyboard's state comes from the application's WinForms key messages; the
// joysticks are the Linux joystick devices /dev/input/js* (folder set by SLIMDX_JOYSTICK_PATH).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace SlimDX.DirectInput
{
    public enum DeviceClass { GameControl = 4 }

    [Flags]
    public enum DeviceEnumerationFlags { AttachedOnly = 1 }

    [Flags]
    public enum CooperativeLevel { Exclusive = 1, Nonexclusive = 2, Foreground = 4, Background = 8 }

    public enum DeviceAxisMode { Absolute, Relative }

    public enum Key
    {
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Escape, Space, Return, Tab, Backspace, UpArrow, DownArrow, LeftArrow, RightArrow,
        LeftControl, LeftShift, LeftAlt,
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
        public string InstanceName { get; internal set; }
        internal string Path;
    }

    public class DirectInput : IDisposable
    {
        /// <summary>
        /// The joysticks, each with a Guid made from its device path so it stays the same.
        /// </summary>
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            // The deviceClass and flags arguments are ignored: every js* file in the folder is
            // listed, with no check that a device is attached, whereas SlimDX enumerates only
            // devices of the given class.
            string folder = Environment.GetEnvironmentVariable("SLIMDX_JOYSTICK_PATH") ?? "/dev/input";
            if (!Directory.Exists(folder))
                return new List<DeviceInstance>();
            return Directory.GetFiles(folder, "js*").OrderBy(path => path).Select(path => new DeviceInstance
            {
                InstanceGuid = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(path))),
                InstanceName = "Joystick " + System.IO.Path.GetFileName(path),
                Path = path,
            }).ToList();
        }

        public void Dispose() { }
    }

    public abstract class Device : IDisposable
    {
        public DeviceInstance Information { get; protected set; }

        /// <summary>
        /// Empty here, so neither the window nor the flags have any effect, unlike SlimDX, which
        /// sets the device's cooperative level.
        /// </summary>
        public void SetCooperativeLevel(Control control, CooperativeLevel flags) { }

        /// <summary>
        /// Empty in the base class, so a Keyboard gathers key messages from its construction on
        /// without Acquire, whereas SlimDX returns no device state before Acquire.
        /// </summary>
        public virtual void Acquire() { }

        public virtual void Unacquire() { }

        public void Dispose()
        {
            Unacquire();
        }
    }

    public class KeyboardState
    {
        public IList<Key> PressedKeys { get; internal set; }
    }

    /// <summary>
    /// Reads the WM_KEYDOWN/WM_KEYUP (and SYS) messages the application dispatches.
    /// </summary>
    public class Keyboard : Device, IMessageFilter
    {
        private static readonly Dictionary<Keys, Key> keyOfWindowsKey = new Dictionary<Keys, Key>
        {
            { Keys.Back, Key.Backspace }, { Keys.Up, Key.UpArrow }, { Keys.Down, Key.DownArrow },
            { Keys.Left, Key.LeftArrow }, { Keys.Right, Key.RightArrow }, { Keys.ControlKey, Key.LeftControl },
            { Keys.ShiftKey, Key.LeftShift }, { Keys.Menu, Key.LeftAlt },
        };
        private static readonly HashSet<Key> pressed = new HashSet<Key>();
        private static Keyboard filter;

        static Keyboard()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                Keys windowsKey;
                if (Enum.TryParse(key.ToString(), out windowsKey))
                    keyOfWindowsKey[windowsKey] = key;
            }
        }

        public Keyboard(DirectInput directInput)
        {
            Information = new DeviceInstance { InstanceGuid = new Guid("6f1d2b61-d5a0-11cf-bfc7-444553540000"), InstanceName = "Keyboard" };
            if (filter == null)
            {
                filter = this;
                Application.AddMessageFilter(filter);
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            Key key;
            bool down = m.Msg == 0x100 || m.Msg == 0x104;
            if ((down || m.Msg == 0x101 || m.Msg == 0x105) && keyOfWindowsKey.TryGetValue((Keys)(int)m.WParam.ToInt64() & Keys.KeyCode, out key))
            {
                lock (pressed)
                {
                    if (down)
                        pressed.Add(key);
                    else
                        pressed.Remove(key);
                }
            }
            return false;
        }

        public KeyboardState GetCurrentState()
        {
            lock (pressed)
            {
                return new KeyboardState { PressedKeys = pressed.ToList() };
            }
        }
    }

    public class DeviceProperties
    {
        internal int Minimum = 0, Maximum = 65535;

        /// <summary>
        /// Stored but never read, so axes always report absolute positions, whereas in Relative
        /// mode SlimDX reports the movement since the last read.
        /// </summary>
        public DeviceAxisMode AxisMode { get; set; }

        public void SetRange(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    public class JoystickState
    {
        internal bool[] Buttons = new bool[128];

        public int X { get; internal set; }
        public int Y { get; internal set; }

        public bool[] GetButtons()
        {
            return (bool[])Buttons.Clone();
        }
    }

    /// <summary>
    /// Reads the device's 8-byte js events (time, value, type, number) in a background thread;
    /// at end of file or on a read error the device is lost and GetCurrentState throws.
    /// </summary>
    public class Joystick : Device
    {
        private readonly int[] axes = new int[2];
        private readonly bool[] buttons = new bool[128];
        private volatile bool lost;
        private Thread reader;

        public DeviceProperties Properties { get; private set; }

        public Joystick(DirectInput directInput, Guid deviceGuid)
        {
            Information = directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly).FirstOrDefault(device => device.InstanceGuid == deviceGuid);
            if (Information == null)
                throw new InvalidOperationException("No joystick " + deviceGuid);
            Properties = new DeviceProperties();
        }

        public override void Acquire()
        {
            reader = new Thread(Read) { IsBackground = true };
            reader.Start();
        }

        public override void Unacquire()
        {
            lost = true;
        }

        private void Read()
        {
            try
            {
                using (FileStream stream = new FileStream(Information.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] js = new byte[8];
                    while (!lost && stream.Read(js, 0, 8) == 8)
                    {
                        int type = js[6] & 0x7F, number = js[7];
                        lock (buttons)
                        {
                            if (type == 1 && number < buttons.Length)
                                buttons[number] = BitConverter.ToInt16(js, 4) != 0;
                            else if (type == 2 && number < axes.Length)
                                axes[number] = BitConverter.ToInt16(js, 4);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            lost = true;
        }

        private int Scale(int axis)
        {
            return Properties.Minimum + (int)((long)(axis + 32767) * (Properties.Maximum - Properties.Minimum) / 65534);
        }

        public JoystickState GetCurrentState()
        {
            if (lost)
                throw new IOException("Joystick lost: " + Information.InstanceName);
            JoystickState state = new JoystickState();
            lock (buttons)
            {
                state.X = Scale(axes[0]);
                state.Y = Scale(axes[1]);
                Array.Copy(buttons, state.Buttons, buttons.Length);
            }
            return state;
        }
    }
}
