using System;
using System.Collections;
using SlimDX.DirectInput;
using TalbeRia.Controller;
using TalbeRia.Renderer;

namespace TalbeRia
{
    /// <summary>
    /// One game's settings, in memory and from defaults: player 1 on the keyboard, player 2 on any
    /// joystick.
    /// </summary>
    class GameSettings
    {
        public enum ControlType
        {
            Keyboard,
            Joystick
        }

        /// <summary>
        /// Player 1's keys bound by default; a player's own keys are these + 16 * player index.
        /// </summary>
        private static readonly GalveFenEngineKeys[] defaultEngineKeys =
        {
            GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_UP, GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_DOWN, GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_LEFT,
            GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_RIGHT, GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_BUTTON1, GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_BUTTON2,
            GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_BUTTON3, GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_START, GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_COIN,
        };

        /// <summary>
        /// Per player, the keys bound to defaultEngineKeys in the same order.
        /// </summary>
        private static readonly Key[][] defaultKeyboardKeys =
        {
            new Key[] { Key.UpArrow, Key.DownArrow, Key.LeftArrow, Key.RightArrow, Key.LeftControl, Key.LeftAlt, Key.Space, Key.D1, Key.D5 },
            new Key[] { Key.R, Key.F, Key.D, Key.G, Key.A, Key.S, Key.Q, Key.D2, Key.D6 },
        };

        /// <summary>
        /// Joystick buttons 0 to 4 are bound to these keys (player 1's, + 16 * player index).
        /// </summary>
        private static readonly GalveFenEngineKeys[] defaultJoystickEngineKeys =
        {
            GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_BUTTON1, GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_BUTTON2, GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_BUTTON3,
            GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_START, GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_COIN,
        };

        private Hashtable[,] keysTables;

        public string GameName;

        public PlayerInfos[] Players =
        {
            new PlayerInfos(PlayerInfos.PlayerControllerType.Keyboard, null),
            new PlayerInfos(PlayerInfos.PlayerControllerType.Joystick, Guid.Empty),
        };

        public int Volume = 100;

        public bool KeepAspectRatio = true;

        public IRenderer.RenderingEffects Effect = IRenderer.RenderingEffects.None;

        public GameSettings(string gameName)
        {
            GameName = gameName;
            keysTables = new Hashtable[Players.Length, 2];
            for (int player = 0; player < Players.Length; player++)
            {
                keysTables[player, (int)ControlType.Keyboard] = new Hashtable();
                keysTables[player, (int)ControlType.Joystick] = new Hashtable();
                for (int i = 0; i < defaultEngineKeys.Length; i++)
                {
                    keysTables[player, (int)ControlType.Keyboard][(Int32)defaultKeyboardKeys[player][i]] = defaultEngineKeys[i] + player * 16;
                }
                for (int button = 0; button < defaultJoystickEngineKeys.Length; button++)
                {
                    keysTables[player, (int)ControlType.Joystick][button] = defaultJoystickEngineKeys[button] + player * 16;
                }
            }
        }

        /// <summary>
        /// A copy of the player's table from key or button number to engine key; players take the
        /// settings' changes when they call UpdateKeysFromSettings.
        /// </summary>
        public Hashtable GetKeysTableForControl(int playerIdx, ControlType controlType)
        {
            return (Hashtable)keysTables[playerIdx, (int)controlType].Clone();
        }

        /// <summary>
        /// Binds key (or button) to engineKey, in place of the key that was bound to it.
        /// </summary>
        public void SetKeyForControl(int playerIdx, ControlType controlType, GalveFenEngineKeys engineKey, int key)
        {
            Hashtable table = keysTables[playerIdx, (int)controlType];
            foreach (object oldKey in new ArrayList(table.Keys))
            {
                if ((GalveFenEngineKeys)table[oldKey] == engineKey)
                {
                    table.Remove(oldKey);
                }
            }
            table[key] = engineKey;
        }
    }
}
