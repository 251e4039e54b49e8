/*
 * Runs the whole program and its game window on the sample game: Program's non-public Main is
 * started by reflection, the screen-saver and sticky-key settings are compared before and after,
 * the rendering step manager is stepped by hand, and a live GameForm is driven with synthetic key
 * messages. Whether input reached the engine is read from the marker pixels in the engine's frame
 * (Helpers.Marker). Most tests go through PlayGame, which opens the window on Program.gameToLaunch
 * and waits for the emulation step. The test that points gameToLaunch at a missing archive puts
 * back "arcade_gunforc2" in a finally block, so the others still open the sample.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TalbeRia.Controller;
using TalbeRia.Controls_and_Forms;
using TalbeRia.Controls_and_Forms.Menu;
using TalbeRia.Renderer;
using Xunit;
using static TalbeRia.Tests.Helpers;

namespace TalbeRia.Tests
{
    public class GameTests
    {
        /// <summary>
        /// Reads the system's screen-saver-active flag into active through SPI GETSCREENSAVEACTIVE;
        /// the tests compare it before and after the program runs, to check that the program sets
        /// it back.
        /// </summary>
        static uint ScreenSaver()
        {
            uint active = 0;
            Tools.WindowsImports.SystemParametersInfo(Tools.WindowsImports.SPI.GETSCREENSAVEACTIVE, 0, ref active, 0);
            return active;
        }

        static void Main()
        {
            // Program.Main is not public, so it is invoked by reflection with no arguments; Invoke
            // returns only when Main itself returns.
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void WithoutTheArchiveTheProgramEndsAndRunFails()
        {
            uint screenSaver = ScreenSaver();
            // A name with no archive behind it; the finally block restores the sample name, which
            // PlayGame and the other tests read.
            Program.gameToLaunch = "missing";
            try
            {
                Main();
                // Main runs on the test thread, so it must end by itself here; after that, a
                // window built on the same missing archive must refuse to run.
                Assert.False(new GameForm(new GameSettings("missing")).Run());
            }
            finally
            {
                Program.gameToLaunch = "arcade_gunforc2";
            }
            // The screen-saver flag must be unchanged even though no game ever started.
            Assert.Equal(screenSaver, ScreenSaver());
        }

        [Fact]
        public void TheProgramOpensTheGameAndTheMenusQuitRestoresTheSystemSettings()
        {
            uint screenSaver = ScreenSaver();
            Tools.WindowsImports.STICKYKEYS sticky = new Tools.WindowsImports.STICKYKEYS(0);
            // Saves the sticky-keys settings before the program starts; 8 is the size of the
            // STICKYKEYS structure, cbSize and dwFlags.
            Tools.WindowsImports.SystemParametersInfo(Tools.WindowsImports.SPI.GetStickyKeys, 8, ref sticky, 0);
            // Main runs its own message loop, so it gets a thread of its own and the test thread
            // stays free to poll Application.OpenForms.
            Thread program = new Thread(Main);
            program.Start();
            Pump(() => Application.OpenForms.OfType<GameForm>().Any(game => game.StepManager.RenderingStep == RenderingStepManager.RenderingSteps.Step_Emulation));
            GameForm running = Application.OpenForms.OfType<GameForm>().First();
            // While emulation runs, the screen saver must be switched off.
            Assert.Equal(0u, ScreenSaver());

            Key(Keys.Escape, true);
            Pump(() => running.Paused);
            Key(Keys.Escape, false);
            // The click has to run on the window's own thread, hence Invoke; Quit must then end
            // Main within 5 s.
            running.Invoke((Action)(() => Find<Button>(running.PauseMenu, "Quit").PerformClick()));
            Assert.True(program.Join(5000));
            Tools.WindowsImports.STICKYKEYS restored = new Tools.WindowsImports.STICKYKEYS(0);
            Tools.WindowsImports.SystemParametersInfo(Tools.WindowsImports.SPI.GetStickyKeys, 8, ref restored, 0);
            // Both the screen-saver flag and the sticky-key flags must be back to their values
            // from before the program ran.
            Assert.Equal((screenSaver, sticky.dwFlags), (ScreenSaver(), restored.dwFlags));
        }

        [Fact]
        public void TheStepsGoToTheWaitStepThenOnlyStartMovesOn()
        {
            RenderingStepManager steps = new RenderingStepManager();
            // A new manager reports one change: the first read of StepHasChanged gives true and
            // the second false, so reading the flag clears it.
            Assert.True(steps.StepHasChanged);
            Assert.False(steps.StepHasChanged);
            steps.Start();
            Assert.Equal(RenderingStepManager.RenderingSteps.Step_Logo1_BeginFadeIn, steps.RenderingStep);
            // A single Update(1) from the first logo fade-in takes the manager all the way to the
            // wait step, and it stops there.
            steps.Update(1);
            Assert.Equal(RenderingStepManager.RenderingSteps.Step_WaitToStartEmulation, steps.RenderingStep);
            Assert.True(steps.StepHasChanged);
            // Only this second Start leaves the wait step; one more Update reaches emulation,
            // where GetTimeBeforeNextStep gives 0.
            steps.Start();
            Assert.Equal(RenderingStepManager.RenderingSteps.Step_Emulation_BeginFadeIn, steps.RenderingStep);
            steps.Update(1);
            Assert.Equal((RenderingStepManager.RenderingSteps.Step_Emulation, 0), (steps.RenderingStep, steps.GetTimeBeforeNextStep()));
        }

        [Fact]
        public void TheOpeningSequenceEndsInEmulationDrawingTheEnginesFrame()
        {
            PlayGame(game =>
            {
                Pump(100);
                // Scans row 112 for the first column whose red is 0xE0, the red of player one's
                // marker colour, and expects it at the marker's column in the engine's own pixels,
                // so the renderer shows the engine's frame unshifted.
                Assert.Equal(Marker(game.Engine, 0).x, Enumerable.Range(0, game.Renderer.Frame.Width).First(x => game.Renderer.Frame.GetPixel(x, 112).R == 0xE0));
            });
        }

        [Fact]
        public void EscapePausesTheEngineAndTheSoundAndResumes()
        {
            PlayGame(game =>
            {
                Tap(Keys.Escape);
                // Pausing shows the pause menu and also stops the sound.
                Assert.True(game.Paused && game.PauseMenu.Visible && !game.Sound.Playing);
                int x = Marker(game.Engine, 0).x;
                // Right is held for 200 ms while paused, yet the marker must not move, because the
                // engine runs no frames while paused.
                Key(Keys.Right, true);
                Pump(200);
                Assert.Equal(x, Marker(game.Engine, 0).x);

                Tap(Keys.Escape);
                Assert.True(!game.Paused && !game.PauseMenu.Visible && game.Sound.Playing);
                // Once resumed, the Right key that is still held moves the marker.
                Assert.True(Marker(game.Engine, 0).x > x);
                Key(Keys.Right, false);
            });
        }

        [Fact]
        public void TheMenusResumeVolumeAspectRatioAndEffectDoWhatTheyName()
        {
            PlayGame(game =>
            {
                // A window much wider than the frame's ratio, so that keeping the aspect ratio
                // would leave black side bars (see ResizingKeepsTheFramesRatio).
                game.ClientSize = new Size(800, 300);
                Tap(Keys.Escape);
                // An empty prefix matches any text, so this is simply the first TrackBar in the
                // menu.
                TrackBar volume = Find<TrackBar>(game.PauseMenu, "");
                volume.Value = 50;
                // Setting Value raises ValueChanged but not Scroll, so the protected OnScroll is
                // invoked directly to run the menu's scroll handler, as a drag would.
                typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(volume, new object[] { EventArgs.Empty });
                Assert.Equal(50, game.Sound.Volume);
                Find<CheckBox>(game.PauseMenu, "Keep aspect ratio").Checked = false;
                // The first ComboBox in the menu; index 1 is expected to select the ScanlineTv
                // effect checked below.
                Find<ComboBox>(game.PauseMenu, "").SelectedIndex = 1;
                Find<Button>(game.PauseMenu, "Resume").PerformClick();
                Assert.False(game.Paused);

                Pump(100);
                Bitmap window = new Bitmap(game.Renderer.Width, game.Renderer.Height);
                game.Renderer.DrawToBitmap(window, new Rectangle(Point.Empty, window.Size));
                // With the aspect ratio off the frame fills the whole window, so (10, 150), inside
                // the former side bar, is no longer black.
                Assert.NotEqual(Color.Black.ToArgb(), window.GetPixel(10, 150).ToArgb());
                Assert.Equal(IRenderer.RenderingEffects.ScanlineTv, game.Renderer.GetEffect());
                // Row 0 keeps red 0x10 while row 1 drops to 0x08, half of it: the scanline effect
                // darkens alternate rows of the frame.
                Assert.Equal((0x10, 0x08), (game.Renderer.Frame.GetPixel(0, 0).R, game.Renderer.Frame.GetPixel(0, 1).R));
            });

            // A label repainted only on its right half still lays its text out from its left edge.
            Control label = new MenuElementLabel("label", "WWW", new Size(60, 20), Size.Empty, 9f, FontStyle.Regular).Control;
            Bitmap drawn = new Bitmap(60, 20);
            using (Graphics graphics = Graphics.FromImage(drawn))
                typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(label, new object[] { new PaintEventArgs(graphics, new Rectangle(30, 0, 30, 20)) });
            // Some pixel in the left 20 columns of the 60-pixel label must be drawn; text laid out
            // from the clip rectangle's left edge, x = 30, would leave them all empty.
            Assert.Contains(Enumerable.Range(0, 20 * 20), i => drawn.GetPixel(i % 20, i / 20).A != 0);
        }

        [Fact]
        public void ResizingKeepsTheFramesRatio()
        {
            PlayGame(game =>
            {
                game.ClientSize = new Size(800, 300);
                Pump(100);
                Bitmap window = new Bitmap(game.Renderer.Width, game.Renderer.Height);
                game.Renderer.DrawToBitmap(window, new Rectangle(Point.Empty, window.Size));
                // At 800x300 the frame keeps its ratio: (10, 150) falls in a black side bar, while
                // (400, 50), in the middle, shows the frame's colour.
                Assert.Equal((Color.Black.ToArgb(), Color.FromArgb(0x10, 0x10, 0x18).ToArgb()), (window.GetPixel(10, 150).ToArgb(), window.GetPixel(400, 50).ToArgb()));
            });
        }

        [Fact]
        public void TheScreenshotKeyWritesTheFrameToAPng()
        {
            PlayGame(game =>
            {
                // Files that already exist are noted first, so that the new screenshot is the one
                // file that appears after F12; Single fails if none or several appear.
                string[] before = Directory.GetFiles(".", "screenshot_*.png");
                Tap(Keys.F12);
                string shot = Directory.GetFiles(".", "screenshot_*.png").Except(before).Single();
                using (Bitmap png = new Bitmap(shot))
                {
                    // The PNG holds the engine's frame at its own size, not the window's.
                    Assert.Equal(game.Renderer.Frame.Size, png.Size);
                }
            });
        }

        [Fact]
        public void AKeyRemappedOnTheControlsPageDrivesTheEngineAndJoystickCanBeChosen()
        {
            PlayGame(game =>
            {
                Tap(Keys.Escape);
                ((TabControl)game.PauseMenu.Controls[0]).SelectedIndex = 2;
                // Clicking a binding's button starts remapping, and the next key pressed becomes
                // the binding.
                Find<Button>(game.PauseMenu, "P1_RIGHT").PerformClick();
                Assert.True(game.PauseMenu.IsRemapping);
                Tap(Keys.K);
                Assert.False(game.PauseMenu.IsRemapping);
                // The button's text now shows the new key after the action's name.
                Assert.NotNull(Find<Button>(game.PauseMenu, "P1_RIGHT: K"));
                Tap(Keys.Escape);

                int x = Marker(game.Engine, 0).x;
                Key(Keys.Right, true);
                Pump(200);
                Key(Keys.Right, false);
                // Right no longer moves player one, while K, mapped in its place, does.
                Assert.Equal(x, Marker(game.Engine, 0).x);
                Key(Keys.K, true);
                Pump(200);
                Key(Keys.K, false);
                Assert.True(Marker(game.Engine, 0).x > x);

                Find<RadioButton>(game.PauseMenu, "Joystick").Checked = true;
                // Choosing Joystick replaces player one's input object with a PlayerJoystick.
                Assert.IsType<PlayerJoystick>(game.Players[0]);
            });
        }
    }
}

