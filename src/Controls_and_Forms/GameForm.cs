using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SlimDX.DirectInput;
using TalbeRia.Controller;
using TalbeRia.Renderer;

namespace TalbeRia.Controls_and_Forms
{
    /// <summary>
    /// The game window: joins the engine, the renderer, the players and the sound, and runs the
    /// frame loop through the opening sequence, the emulation and the pause menu.
    /// </summary>
    class GameForm : Form
    {
        /// <summary>
        /// How long the wait step shows the pack shot before the emulation starts.
        /// </summary>
        private const float PackShotDurationMs = 1500;
        private const string PauseBackgroundPicture = "img/Pause background.bmp";

        internal GameSettings Settings;
        internal GameDllProcess Engine;
        internal GdiRenderer Renderer;
        internal Sound Sound;
        internal RenderingStepManager StepManager = new RenderingStepManager();
        internal IPlayer[] Players;
        internal GameArchive Archive;
        internal PauseMenu PauseMenu;
        internal bool Paused;

        /// <summary>
        /// Reads Escape and the screenshot key; it is never updated, so it sends no key to the
        /// engine.
        /// </summary>
        private PlayerKeyboard keyboard;
        private Timer timer = new Timer();
        private Stopwatch clock = new Stopwatch();
        private bool isValid;
        private bool escapeWasPressed;
        private bool printScreenWasPressed;
        private float packShotMs;

        public GameForm(GameSettings gameSettings)
        {
            Settings = gameSettings;
            Text = gameSettings.GameName;
            try
            {
                Engine = new GameDllProcess();
                Renderer = new GdiRenderer(Engine);
                Renderer.Dock = DockStyle.Fill;
                Controls.Add(Renderer);
                Renderer.Initialize();
                Renderer.SetAspectRatio(Settings.KeepAspectRatio);
                Renderer.SetEffect(Settings.Effect);
                Sound = new Sound(this, Engine.fctPullAudio, GameDllProcess.AudioFrequency, 2, GameDllProcess.AudioFrequency / GameDllProcess.FramesPerSecond, 2, GameDllProcess.FramesPerSecond);
                isValid = Engine.fctInit() && Renderer.GetIsValid() && Sound.IsValid;
            }
            catch (Exception exn)
            {
                Console.WriteLine(exn.Message);
            }
            if (isValid)
            {
                Sound.Volume = Settings.Volume;
            }
            ClientSize = new Size(640, 448);
        }

        public bool IsValid
        {
            get
            {
                return isValid;
            }
        }

        /// <summary>
        /// Loads the game's archive into the engine, creates the players and starts the frame
        /// loop; false when the archive or the game can't be loaded.
        /// </summary>
        public bool Run()
        {
            try
            {
                Archive = new GameArchive(Program.MyDocumentsRetroBoxPath + Settings.GameName);
            }
            catch (Exception exn)
            {
                Console.WriteLine(exn.Message);
                return false;
            }
            if (!Engine.fctLoadGame(Archive.GamePath))
            {
                return false;
            }

            keyboard = new PlayerKeyboard(this, Engine, Settings, 0);
            Players = new IPlayer[Settings.Players.Length];
            for (int i = 0; i < Players.Length; i++)
            {
                Players[i] = CreatePlayer(i);
            }
            PauseMenu = new PauseMenu(this);
            Controls.Add(PauseMenu);
            PauseMenu.BringToFront();

            timer.Interval = 1000 / GameDllProcess.FramesPerSecond;
            timer.Tick += OnFrame;
            clock.Start();
            timer.Start();
            return true;
        }

        internal IPlayer CreatePlayer(int playerIdx)
        {
            PlayerInfos infos = Settings.Players[playerIdx];
            if (infos.type == PlayerInfos.PlayerControllerType.Joystick)
            {
                return new PlayerJoystick(this, Engine, Settings, playerIdx, (Guid)infos.data);
            }
            return new PlayerKeyboard(this, Engine, Settings, playerIdx);
        }

        /// <summary>
        /// True on the poll where the key goes down, not while it is held.
        /// </summary>
        private bool KeyWentDown(Key key, ref bool wasPressed)
        {
            bool pressed = keyboard.IsPressed(key);
            bool wentDown = pressed && !wasPressed;
            wasPressed = pressed;
            return wentDown;
        }

        private void OnFrame(object sender, EventArgs e)
        {
            float ms = (float)clock.Elapsed.TotalMilliseconds;
            clock.Restart();

            foreach (IPlayer player in Players)
            {
                player.Update();
            }
            bool escapeWentDown = KeyWentDown(Key.Escape, ref escapeWasPressed);
            if (PauseMenu.IsRemapping)
            {
                PauseMenu.UpdateRemapping(escapeWentDown);
            }
            else if (escapeWentDown)
            {
                SetPaused(!Paused);
            }
            if (KeyWentDown(Key.F12, ref printScreenWasPressed))
            {
                Renderer.PrintScreen();
            }

            // A step entered is set up before Update runs, since Update leaves the fade-in step on
            // the frame after Start().
            if (StepManager.StepHasChanged)
            {
                if (StepManager.RenderingStep == RenderingStepManager.RenderingSteps.Step_WaitToStartEmulation)
                {
                    Renderer.BeginPackShot(Archive, ClientSize.Width, ClientSize.Height);
                }
                else if (StepManager.RenderingStep == RenderingStepManager.RenderingSteps.Step_Emulation_BeginFadeIn)
                {
                    Renderer.EndPackShot();
                    Renderer.EmulationIsReady(Engine.fctGetWidth(), Engine.fctGetHeight());
                }
            }

            // The wait step ends with Start(), once the pack shot has been shown, not with time.
            if (StepManager.RenderingStep != RenderingStepManager.RenderingSteps.Step_WaitToStartEmulation)
            {
                StepManager.Update(ms);
            }

            if (StepManager.RenderingStep == RenderingStepManager.RenderingSteps.Step_WaitToStartEmulation)
            {
                packShotMs += ms;
                Renderer.RenderPackShot(ms, Math.Min(packShotMs / PackShotDurationMs, 1));
                if (packShotMs >= PackShotDurationMs)
                {
                    StepManager.Start();
                }
            }
            else if (Paused)
            {
                Renderer.RenderBackgroundPause(ms);
            }
            else
            {
                Engine.fctRunFrame();
                Renderer.Render(ms);
                Sound.render();
            }
        }

        /// <summary>
        /// Pausing stops the sound and the emulation and shows the menu over the pause background;
        /// resuming undoes it.
        /// </summary>
        internal void SetPaused(bool paused)
        {
            Paused = paused;
            if (paused)
            {
                Sound.Pause();
                Renderer.SetRenderingPaused(true);
                Renderer.CreateBackgroundPause(PauseBackgroundPicture);
                PauseMenu.Location = new Point((ClientSize.Width - PauseMenu.Width) / 2, (ClientSize.Height - PauseMenu.Height) / 2);
            }
            else
            {
                Renderer.EndBackgroundPause();
                Renderer.SetRenderingPaused(false);
                Sound.Reset();
                Sound.Resume();
            }
            PauseMenu.Visible = paused;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (Renderer != null)
            {
                Renderer.Resize(Settings.KeepAspectRatio, ClientSize.Width, ClientSize.Height);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            Engine.fctClose();
            foreach (IPlayer player in Players)
            {
                player.Dispose();
            }
            keyboard.Dispose();
            Sound.Dispose();
            Renderer.End();
            Archive.Dispose();
            base.OnFormClosed(e);
        }
    }
}
