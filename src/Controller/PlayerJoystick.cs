/*
 * Turns a DirectInput game controller into engine key presses and releases for one player. The
 * constructor opens the requested controller or, failing that, the first attached one that opens,
 * binds the stick to that player's movement keys and loads the button table from settings. Each
 * Update call polls the device, trying to reopen it by its stored GUID when the player is invalid.
 * It maps stick position to a direction through a dead zone and sends events only when a direction
 * or button changes. All events go through the base class's locked forwarding to the game DLL.
 */
namespace TalbeRia.Controller
{
    using SlimDX.DirectInput;
    using System;
    using System.Collections;
    using System.Windows.Forms;
    
    
    internal class PlayerJoystick : IPlayer
    {
        /// <summary>
        /// Stick values are normalised to -1..1 before this test, so the stick must move more than
        /// a tenth of its half-travel from centre to count as a direction.
        /// </summary>
        private const float deadZone = 0.1f; // 10% deadzone
        
        /// <summary>
        /// Horizontal position in -1..1 from the last poll; the X property turns it into a
        /// Direction.
        /// </summary>
        private float x;
        
        private float y;
        
        private Joystick device;

        private Guid devGuid;
        
        /// <summary>
        /// Button states from the previous poll, compared with the new ones so that each press and
        /// release is sent once.
        /// </summary>
        private Boolean[] prevButtons;
        
        /// <summary>
        /// Maps joystick button index to a GalveFenEngineKeys value; buttons missing from it are
        /// ignored.
        /// </summary>
        private Hashtable keysTable;
        
        /// <summary>
        /// Direction sent on the previous poll; a new event is sent only when X differs from it.
        /// </summary>
        private Direction lastX;
        
        private Direction lastY;
        
        private GalveFenEngineKeys keyLeft;

        private GalveFenEngineKeys keyRight;

        private GalveFenEngineKeys keyUp;

        private GalveFenEngineKeys keyDown;

        private int playerNumber;

        /// <summary>
        /// Lets GetDevice call itself again on the form's thread through Control.Invoke.
        /// </summary>
        private delegate bool DelegateGetDevice (Guid deviceGuid);

        private Form hWndForm;

        private JoystickState state;

        public enum Direction
        {
            None = 0,
            Right = 1,
            Up = 2,
            Left = 3,
            Down = 4
        }
        
        /// <summary>
        /// If no controller opens, bIsValid stays false and the key fields and prevButtons are left
        /// unset.
        /// </summary>
        public PlayerJoystick(Form form, GameDllProcess dllProcesses, GameSettings gameSettings, int playerIdx, Guid joyGuid) : 
            base(dllProcesses)
        {
            hWndForm = form;

            // to define device name and state
            playerNumber = playerIdx;

            // try first specific guid
            if ((joyGuid == Guid.Empty) || (!GetDevice(joyGuid))) {
                this.device = null;

                // if this fails try any available device/joystick
                foreach (DeviceInstance device in DirectInputHandler.GetDevices (DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
                {
                    // Stops at the first controller that opens; GetDevice has already released the
                    // failed device, so this.device is null for the next try.
                    if (GetDevice(device.InstanceGuid) == true) {
                        break;
                    } else {
                        this.device = null;
                    }
                }

            }

            if (this.device != null)
            {
                // Sized for 128 buttons, the size of the array Update copies into.
                this.prevButtons = new bool[128];
                // Each player's keys sit 16 values apart in GalveFenEngineKeys; player index 1
                // gives P1_LEFT + 16.
                this.keyLeft = GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_LEFT + playerIdx * 16;
                this.keyRight = GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_RIGHT + playerIdx * 16;
                this.keyUp = GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_UP + playerIdx * 16;
                this.keyDown = GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_DOWN + playerIdx * 16;
                this.UpdateKeysFromSettings(gameSettings);
                this.bIsValid = true;
            }
        }

        public override Guid GetDeviceGuid() {
            return devGuid;
        }

        public override void UpdateKeysFromSettings(GameSettings gameSettings)
        {
            this.keysTable = gameSettings.GetKeysTableForControl(playerNumber, GameSettings.ControlType.Joystick);
        }

        /// <summary>
        /// Returns true only when the device is created, configured and acquired, and records its
        /// GUID for later reopening; any exception disposes the partial device and returns false.
        /// </summary>
        private bool GetDevice(Guid deviceGuid)
        {
            // When called from another thread, the whole open runs on the thread that owns the
            // form and its boolean result is passed back.
            if (hWndForm.InvokeRequired)
                return (bool)hWndForm.Invoke (new DelegateGetDevice (GetDevice), new object [] { deviceGuid });

            try
            {
                // The device of an earlier attempt, or the lost one, is released before a new one.
                if (device != null)
                    device.Dispose();
                device = null;
                device = new Joystick(DirectInputHandler,deviceGuid);
                // With the range 0..100 the centre is 50, which Update's (v - 50) / 50 turns into
                // 0.
                device.Properties.SetRange(0, 100);
                device.Properties.AxisMode = DeviceAxisMode.Absolute;
                // Nonexclusive and background access keep input readable while other programs use
                // the device or the form lacks focus.
                device.SetCooperativeLevel(hWndForm, CooperativeLevel.Nonexclusive | CooperativeLevel.Background);
                device.Acquire();                
                this.devGuid = deviceGuid;
            }
            catch
            {
                if (device != null)
                    device.Dispose();
                device = null;
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// A failed reopen or poll sets bIsValid to false, and the rest of the method is skipped
        /// until a later call reopens the device.
        /// </summary>
        public override void Update()
        {
            try
            {
                if(!IsValid) {
                    bIsValid = GetDevice(this.devGuid);
                }

                if (IsValid)
                {
                    this.state = this.device.GetCurrentState();
                }
            }
            catch
            {
                this.bIsValid = false;
            }
            
            if (this.IsValid)
            {
                // Example: X = 40 gives (40 - 50) / 50 = -0.2, below -0.1, so X reads Left; X = 55
                // gives 0.1, not above the dead zone, so it reads None.
                this.x = ((float)this.state.X - 50) / 50;
                this.y = ((float)this.state.Y - 50) / 50;
                // On a change, the opposite key is released before the new one is pressed, so
                // moving from Left straight to Right never leaves both keys held.
                if (this.X != this.lastX)
                {
                    if (this.X == Direction.Left)
                    {
                        this.addKeyDependingOnNetwork(this.keyRight, false);
                        this.addKeyDependingOnNetwork(this.keyLeft, true);
                    }
                    else
                    {
                        if (this.X == Direction.Right)
                        {
                            this.addKeyDependingOnNetwork(this.keyLeft, false);
                            this.addKeyDependingOnNetwork(this.keyRight, true);
                        }
                        else if (this.X == Direction.None)
                        {
                            this.addKeyDependingOnNetwork(this.keyLeft, false);
                            this.addKeyDependingOnNetwork(this.keyRight, false);
                        }
                    }
                }
                
                // Vertical axis follows the same order; negative values mean Up and positive
                // values mean Down.
                if (this.Y != this.lastY)
                {
                    if (this.Y == Direction.Up)
                    {
                        this.addKeyDependingOnNetwork(this.keyDown, false);
                        this.addKeyDependingOnNetwork(this.keyUp, true);
                    }
                    else if (this.Y == Direction.Down)
                    {
                        this.addKeyDependingOnNetwork(this.keyUp, false);
                        this.addKeyDependingOnNetwork(this.keyDown, true);

                    }
                    else if (this.Y == Direction.None)
                    {
                        this.addKeyDependingOnNetwork(this.keyUp, false);
                        this.addKeyDependingOnNetwork(this.keyDown, false);
                    }
                }
                
                // Edge detection: a button held since the last poll sends nothing; only the
                // transitions do.
                Boolean[] buts = this.state.GetButtons();
                for (int i = 0; i < buts.Length; i++)
                {
                    if (buts[i] && !this.prevButtons[i])
                    {
                        this.OnJoystickButtonDown(i);
                    }

                    if (this.prevButtons[i] && !buts[i])
                    {
                        this.OnJoystickButtonUp(i);
                    }
                }
                
                // Saved only after both axes and all buttons are handled, so the next poll
                // compares against this state.
                Array.Copy(buts, this.prevButtons, this.prevButtons.Length);
                this.lastX = this.X;
                this.lastY = this.Y;
            }
        }
        
        /// <summary>
        /// Unacquires only while valid, then disposes whatever device object is left.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsValid)
            {
                this.bIsValid = false;
                this.device.Unacquire();
            }
            if (this.device != null)
            {
                this.device.Dispose();
                this.device = null;
            }
        }
        
        /// <summary>
        /// Left below -0.1, Right above 0.1, None in between, both bounds included in None.
        /// </summary>
        public Direction X
        {
            get
            {
                if (this.x < -deadZone)
                {
                    return Direction.Left;
                }
                else if (this.x > deadZone)
                {
                    return Direction.Right;
                }
                else
                {
                    return Direction.None;
                }
            }
        }
        
        public Direction Y
        {
            get
            {
                if (this.y < -deadZone)
                {
                    return Direction.Up;
                }
                else if (this.y > deadZone)
                {
                    return Direction.Down;
                }
                else
                {
                    return Direction.None;
                }
            }
        }
        
        /// <summary>
        /// Looks up the button in the settings table and sends the mapped engine key as pressed.
        /// </summary>
        private void OnJoystickButtonDown(int button)
        {
            if (this.keysTable.ContainsKey(button))
            {
                this.addKeyDependingOnNetwork(((GalveFenEngineKeys)this.keysTable[button]), true);
            }            
        }
        
        private void OnJoystickButtonUp(int button)
        {
            if (this.keysTable.ContainsKey(button))
            {
                this.addKeyDependingOnNetwork(((GalveFenEngineKeys)this.keysTable[button]), false);
            }
        }
        
        public override string GetDeviceName()
        {
            return device.Information.InstanceName;
        }
        
        /// <summary>
        /// Negative values, such as GetKey's -1 for no button, give "&lt;unknown&gt;"; 3 gives
        /// "Button 3".
        /// </summary>
        public override string GetKeyName(int key)
        {
            if (key < 0)
            {
                return "<unknown>";
            }
            else
            {
                return "Button " + key;
            }
        }
        
        /// <summary>
        /// Reads the device state at once, outside the Update cycle, and returns the lowest pressed
        /// button index or -1 when none is pressed.
        /// </summary>
        public override int GetKey(params int[] filter)
        {
            Boolean[] buts = this.device.GetCurrentState().GetButtons();
            for (int i = 0; i < buts.Length; i++)
            {
                if (buts[i])
                {
                    return i;
                }
            }

            Array.Copy(buts, this.prevButtons, this.prevButtons.Length);            
            return -1;
        }
    }
}
