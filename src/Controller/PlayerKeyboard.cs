/*
 * Turns the system keyboard, read through DirectInput, into engine key presses and releases for
 * one player. Each Update call takes a snapshot of pressed keys and compares it with the previous
 * one. Keys that changed are mapped through a per-player settings table and forwarded through the
 * base class. Other methods read the device state directly for key naming and key capture.
 */
namespace TalbeRia.Controller
{
    using SlimDX.DirectInput;
    using System;
    using System.Collections;
    using System.Windows.Forms;
    
    
    internal class PlayerKeyboard : IPlayer
    {
        
        private Keyboard device;
        
        private Hashtable keysTable;

        private int playerIdx;
        /// <summary>
        /// Current and previous snapshots, indexed by the integer value of each pressed Key.
        /// </summary>
        private bool[] pressedKeys = new bool[144];
        private bool[] newPressedKeys = new bool[144];
        
        /// <summary>
        /// A failed cooperative-level setup or acquire is only written to the console; the player
        /// is still marked valid, and a later failing Update clears that.
        /// </summary>
        public PlayerKeyboard(
            Form form, 
            GameDllProcess dllProcesses, 
            GameSettings gameSettings, 
            int playerIdx) : 
                base(dllProcesses)
        {
            this.device = new Keyboard(DirectInputHandler);
            if (this.device == null)
            {
                throw new Exception("No keyboard found.");
            }
            
            this.playerIdx = playerIdx;

            try
            {
                this.device.SetCooperativeLevel(form, (CooperativeLevel.Nonexclusive | CooperativeLevel.Background));
                this.device.Acquire();
            }
            catch (Exception exn)
            {
                Console.WriteLine(exn.Message);
            }

            this.UpdateKeysFromSettings(gameSettings);
            this.bIsValid = true;
        }
        
        public override Guid GetDeviceGuid()
        {
            if (this.device != null)
            {
                return this.device.Information.InstanceGuid;
            }
            else
            {
                return Guid.Empty;
            }
        }
        
        /// <summary>
        /// Reloads the key-to-engine-key table for this player, so changed bindings apply from the
        /// next Update.
        /// </summary>
        public override void UpdateKeysFromSettings(GameSettings gameSettings)
        {
            this.keysTable = gameSettings.GetKeysTableForControl(this.playerIdx, GameSettings.ControlType.Keyboard);
        }
        
        /// <summary>
        /// Any exception while polling marks the player invalid; nothing in this class sets it
        /// valid again.
        /// </summary>
        public override void Update()
        {
            try {
                // Cleared each poll so that keys no longer reported read as released.
                Array.Clear(this.newPressedKeys, 0, this.newPressedKeys.Length);

                foreach (Key k in this.device.GetCurrentState().PressedKeys) {
                    this.newPressedKeys[(int)k] = true;
                }

                for (int i = 0; i < this.pressedKeys.Length; i++) {
                    // Indices are walked in ascending order; in each, a release is sent for a key
                    // that went up and a press for one that went down.
                    if (this.pressedKeys[i] && !this.newPressedKeys[i]) {
                        this.OnKeyboardUp ((Key) i);
                    } else if (this.newPressedKeys[i] && !this.pressedKeys[i])
                        this.OnKeyboardDown ((Key) i);
                }
                // The new snapshot becomes the baseline only after all events are sent.
                Array.Copy (this.newPressedKeys, this.pressedKeys, this.pressedKeys.Length);

            } catch (Exception e) {
                Console.WriteLine (e.Message);
                this.bIsValid = false;
            }
        }
        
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
        /// Queries the device directly, so the answer can differ from the snapshot Update last
        /// processed.
        /// </summary>
        public bool IsPressed(Key k)
        {
            return device.GetCurrentState().PressedKeys.Contains(k);
        }

        /// <summary>
        /// Keys are looked up by their integer value; keys with no binding are ignored.
        /// </summary>
        private void OnKeyboardDown (Key key)
        {
            if (this.keysTable.ContainsKey ((Int32) key))
            {
                this.addKeyDependingOnNetwork (((GalveFenEngineKeys)this.keysTable [(Int32) key]), true);
            }
        }
        
        private void OnKeyboardUp (Key key) 
        {
            if (this.keysTable.ContainsKey ((Int32) key))
            {
                this.addKeyDependingOnNetwork (((GalveFenEngineKeys)this.keysTable [(Int32) key]), false);
            }
        }
        
        public override string GetDeviceName()
        {
            return device.Information.InstanceName;
        }
        
        /// <summary>
        /// Returns the Key enum name for a defined value and "&lt;unknown&gt;" otherwise, including
        /// GetKey's -1.
        /// </summary>
        public override string GetKeyName(int key)
        {
            if (Enum.IsDefined(typeof(Key), key))
            {
                return ((Key)key).ToString();
            }
            else
            {
                return "<unknown>";
            }
        }

        /// <summary>
        /// Returns the first pressed key whose integer value is not in the filter, or -1; with no
        /// filter values, any pressed key qualifies.
        /// </summary>
        public override int GetKey(params int[] filter)
        {
            foreach (Key key in this.device.GetCurrentState().PressedKeys) {
                bool discard = false;
                foreach (int filteredKey in filter) {
                    if ((int) key == filteredKey) {
                        discard = true;
                        break;
                    }
                }
                if (!discard)
                    return (int) key;
            }
                    
            return -1;
        }
    }
}
