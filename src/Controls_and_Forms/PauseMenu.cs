/*
 * Builds the hidden 560 by 380 pause panel with three tab pages: the game page (pack shot, name,
 * resume and quit), the options page (volume, aspect ratio and effect) and the controls page (one
 * panel per player). Each option handler writes to game.Settings and applies the change to Sound
 * or Renderer at once. On the controls page, a key button stores the player and engine key in the
 * remap fields, which makes IsRemapping true. While it is true, GameForm calls UpdateRemapping
 * each frame instead of toggling pause on Escape, until a key is bound or Escape cancels. The
 * constructor reads game.Archive, Settings and Players, so it needs them set first, as
 * GameForm.Run does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SlimDX.DirectInput;
using TalbeRia.Controller;
using TalbeRia.Controls_and_Forms.Menu;
using TalbeRia.Renderer;

namespace TalbeRia.Controls_and_Forms
{
    /// <summary>
    /// The menu shown while the game is paused, with pages for the game, the options and the
    /// players' controls.
    /// </summary>
    class PauseMenu : Panel
    {
        private const string LabelBackground = "img/Label background.bmp";

        private GameForm game;

        private Panel[] playerPanels;

        /// <summary>
        /// The key button waiting for a new key or button, or null.
        /// </summary>
        private Control remapButton;
        private int remapPlayer;
        private GalveFenEngineKeys remapKey;

        public PauseMenu(GameForm game)
        {
            this.game = game;
            // Size is set before the tab control is made, because the tab control is given this
            // same Size to fill the whole panel from (0, 0).
            Size = new Size(560, 380);
            ForeColor = Color.White;
            Visible = false;

            MenuElementTabControl tabs = new MenuElementTabControl("tabs", "", Size, new Size(0, 0));
            Place(this, tabs);

            TabPage gamePage = tabs.AddElement("game", "Game");
            Place(gamePage, new MenuElementImage(game.Archive.GetPackShot(), "packShot", "", new Size(160, 120), new Size(10, 10)));
            Place(gamePage, new MenuElementLabel("gameName", game.Settings.GameName, new Size(330, 30), new Size(200, 10), 14f, FontStyle.Bold, LabelBackground));
            Place(gamePage, new MenuElementButton("resume", "Resume", (sender, e) => game.SetPaused(false), new Size(160, 40), new Size(200, 100)));
            Place(gamePage, new MenuElementButton("quit", "Quit", (sender, e) => game.Close(), new Size(160, 40), new Size(200, 160)));

            TabPage optionsPage = tabs.AddElement("options", "Options");
            Place(optionsPage, new MenuElementLabel("volumeLabel", "Volume", new Size(120, 30), new Size(20, 20), 10f, FontStyle.Regular, LabelBackground));
            Place(optionsPage, new MenuElementSlider("volume", game.Settings.Volume, OnVolumeScroll, new Size(300, 30), new Size(150, 20)));
            Place(optionsPage, new MenuElementCheckbox("aspectRatio", "Keep aspect ratio", new Size(300, 30), new Size(20, 70), game.Settings.KeepAspectRatio,
                ContentAlignment.MiddleLeft, ContentAlignment.MiddleLeft, OnAspectRatioChanged));
            Place(optionsPage, new MenuElementLabel("effectLabel", "Effect", new Size(120, 30), new Size(20, 120), 10f, FontStyle.Regular, LabelBackground));
            // The items are the enum's names, which Enum.GetNames orders by value, and the
            // selection is (int)Effect. Index i matches value i only while RenderingEffects runs
            // 0, 1, 2 and so on, and OnEffectChanged relies on the same mapping when it casts the
            // index back.
            Place(optionsPage, new MenuElementCombobox("effect", new Size(200, 30), new Size(150, 120), OnEffectChanged, (int)game.Settings.Effect,
                Enum.GetNames(typeof(IRenderer.RenderingEffects))));

            TabPage controlsPage = tabs.AddElement("controls", "Controls");
            playerPanels = new Panel[game.Players.Length];
            for (int i = 0; i < playerPanels.Length; i++)
            {
                playerPanels[i] = new Panel();
                // Panels are 275 pixels apart and 270 wide, so with two players the second spans x
                // 275 to 545, inside the 560-wide menu.
                playerPanels[i].Location = new Point(i * 275, 0);
                playerPanels[i].Size = new Size(270, 350);
                controlsPage.Controls.Add(playerPanels[i]);
                FillPlayerPanel(i);
            }
        }

        /// <summary>
        /// Puts the element's control on parent at its Decal with its Width and Height, and hooks
        /// its OnClick to the control's Click.
        /// </summary>
        public static void Place(Control parent, IMenuElement element)
        {
            // Decal becomes the control's top-left corner and Width and Height its size. Because
            // Click is hooked only here, an element that is never placed gets no click handler.
            element.Control.Location = new Point(element.Decal);
            element.Control.Size = new Size(element.Width, element.Height);
            if (element.OnClick != null)
            {
                element.Control.Click += element.OnClick;
            }
            parent.Controls.Add(element.Control);
        }

        private void OnVolumeScroll(object sender, EventArgs e)
        {
            // The chained assignment gives Settings.Volume the TrackBar value itself, the value of
            // the assignment expression, not a read-back of Sound.Volume.
            game.Settings.Volume = game.Sound.Volume = ((TrackBar)sender).Value;
        }

        private void OnAspectRatioChanged(object sender, EventArgs e)
        {
            game.Settings.KeepAspectRatio = ((CheckBox)sender).Checked;
            game.Renderer.SetAspectRatio(game.Settings.KeepAspectRatio);
            // Resize follows SetAspectRatio so the renderer fits the frame to the current client
            // size right away, not only on the next window resize.
            game.Renderer.Resize(game.Settings.KeepAspectRatio, game.ClientSize.Width, game.ClientSize.Height);
        }

        private void OnEffectChanged(object sender, EventArgs e)
        {
            game.Settings.Effect = (IRenderer.RenderingEffects)((ComboBox)sender).SelectedIndex;
            game.Renderer.SetEffect(game.Settings.Effect);
        }

        private GameSettings.ControlType ControlTypeOf(int playerIdx)
        {
            // Any controller type other than Joystick counts as Keyboard.
            return game.Settings.Players[playerIdx].type == PlayerInfos.PlayerControllerType.Joystick
                ? GameSettings.ControlType.Joystick : GameSettings.ControlType.Keyboard;
        }

        /// <summary>
        /// The player's control type, its device and a button per engine key bound for it.
        /// </summary>
        private void FillPlayerPanel(int playerIdx)
        {
            Panel panel = playerPanels[playerIdx];
            IPlayer player = game.Players[playerIdx];
            bool joystick = ControlTypeOf(playerIdx) == GameSettings.ControlType.Joystick;
            // The panel is rebuilt from scratch, so this is called again after a type change or a
            // remap to show the new device and key names.
            panel.Controls.Clear();
            Place(panel, new MenuElementLabel("player", "Player " + (playerIdx + 1), new Size(260, 22), new Size(5, 5), 11f, FontStyle.Bold, LabelBackground));
            Place(panel, new MenuElementRadioButton("keyboard", "Keyboard", new Size(120, 24), new Size(5, 30), !joystick, ContentAlignment.MiddleLeft, ContentAlignment.MiddleLeft,
                (sender, e) => SetControl(sender, playerIdx, PlayerInfos.PlayerControllerType.Keyboard)));
            Place(panel, new MenuElementRadioButton("joystick", "Joystick", new Size(120, 24), new Size(130, 30), joystick, ContentAlignment.MiddleLeft, ContentAlignment.MiddleLeft,
                (sender, e) => SetControl(sender, playerIdx, PlayerInfos.PlayerControllerType.Joystick)));
            Place(panel, new MenuElementLabel("device", player.IsValid ? player.GetDeviceName() : "No device", new Size(260, 20), new Size(5, 56), 9f, FontStyle.Regular, LabelBackground));

            // The settings table maps key or button number to engine key. Inverting it here lists
            // the buttons in engine-key order, since SortedList sorts by the enum value. If two
            // keys share one engine key, only the one enumerated last is shown.
            SortedList<GalveFenEngineKeys, int> bindings = new SortedList<GalveFenEngineKeys, int>();
            foreach (DictionaryEntry binding in game.Settings.GetKeysTableForControl(playerIdx, ControlTypeOf(playerIdx)))
            {
                bindings[(GalveFenEngineKeys)binding.Value] = (int)binding.Key;
            }
            int row = 0;
            foreach (KeyValuePair<GalveFenEngineKeys, int> binding in bindings)
            {
                // A local copy per iteration makes each button's lambda remap its own engine key.
                GalveFenEngineKeys engineKey = binding.Key;
                // For example, GALVEFEN_ENGINEKEY_P1_UP bound to a key shows "P1_UP: " followed by
                // the player's name for that key.
                string text = engineKey.ToString().Replace("GALVEFEN_ENGINEKEY_", "") + ": " + player.GetKeyName(binding.Value);
                Place(panel, new MenuElementButton("key" + engineKey, text, (sender, e) => BeginRemapping((Control)sender, playerIdx, engineKey),
                    new Size(260, 26), new Size(5, 82 + 28 * row++)));
            }
        }

        /// <summary>
        /// Makes the player again on the checked control type; a joystick starts from the previous
        /// player's device.
        /// </summary>
        private void SetControl(object radioButton, int playerIdx, PlayerInfos.PlayerControllerType type)
        {
            // The handler returns unless this radio button is now checked, so only the newly
            // chosen type rebuilds the player.
            if (!((RadioButton)radioButton).Checked)
            {
                return;
            }
            IPlayer previous = game.Players[playerIdx];
            // The settings entry must change before CreatePlayer, which reads the type and device
            // Guid from Settings.Players. The old player is disposed before the new one is
            // created.
            game.Settings.Players[playerIdx] = new PlayerInfos(type, previous.GetDeviceGuid());
            previous.Dispose();
            game.Players[playerIdx] = game.CreatePlayer(playerIdx);
            FillPlayerPanel(playerIdx);
        }

        public bool IsRemapping
        {
            get
            {
                return remapButton != null;
            }
        }

        private void BeginRemapping(Control button, int playerIdx, GalveFenEngineKeys engineKey)
        {
            // A player whose IsValid is false never enters remapping, so IsRemapping stays false
            // and Escape keeps toggling pause.
            if (game.Players[playerIdx].IsValid)
            {
                remapButton = button;
                remapPlayer = playerIdx;
                remapKey = engineKey;
                // This waiting text lasts until FillPlayerPanel rebuilds the panel when remapping
                // ends.
                button.Text = "Press a key or button...";
            }
        }

        /// <summary>
        /// Called every frame while a key button waits: the next key or button pressed is bound
        /// to its engine key; Escape cancels.
        /// </summary>
        public void UpdateRemapping(bool escapeWentDown)
        {
            IPlayer player = game.Players[remapPlayer];
            // When Escape went down this frame, key is -1 and no binding is made. Otherwise a
            // negative result from GetKey means nothing was pressed yet, and the method waits for
            // the next frame.
            int key = escapeWentDown ? -1 : player.GetKey((int)Key.Escape);
            if (escapeWentDown || key >= 0)
            {
                if (key >= 0)
                {
                    // Players hold a copy of their table (GetKeysTableForControl clones it), so
                    // the player must reload from the settings after SetKeyForControl to use the
                    // new key.
                    game.Settings.SetKeyForControl(remapPlayer, ControlTypeOf(remapPlayer), remapKey, key);
                    player.UpdateKeysFromSettings(game.Settings);
                }
                // Clearing remapButton ends IsRemapping, so on the next frame GameForm sends
                // Escape to the pause toggle again.
                remapButton = null;
                FillPlayerPanel(remapPlayer);
            }
        }
    }
}
