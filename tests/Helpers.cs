using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TalbeRia.Controls_and_Forms;
using Xunit;

namespace TalbeRia.Tests
{
    static class Helpers
    {
        /// <summary>
        /// The engine stand-in's marker colours per player: normal, then with a button held.
        /// </summary>
        static readonly int[][] colours =
        {
            new[] { unchecked((int)0xFFE03030), unchecked((int)0xFFFFE040) },
            new[] { unchecked((int)0xFF3060E0), unchecked((int)0xFF40E0FF) },
        };

        /// <summary>
        /// The left column of the player's marker in the engine's current frame, and whether it
        /// shows a held button.
        /// </summary>
        public static (int x, bool held) Marker(GameDllProcess engine, int player)
        {
            int[] pixels = engine.fctGetPixels();
            for (int i = 0; i < pixels.Length; i++)
                for (int held = 0; held < 2; held++)
                    if (pixels[i] == colours[player][held])
                        return (i % engine.fctGetWidth(), held == 1);
            throw new Exception("No marker for player " + player);
        }

        /// <summary>
        /// Runs a frame, then reads the marker.
        /// </summary>
        public static (int x, bool held) Step(GameDllProcess engine, int player)
        {
            engine.fctRunFrame();
            return Marker(engine, player);
        }

        /// <summary>
        /// A fresh engine with a game whose players' keys are separated or shared.
        /// </summary>
        public static GameDllProcess Engine(bool separated)
        {
            string game = Path.Combine(Path.GetTempPath(), "talberia-test-game.dat");
            File.WriteAllText(game, "players-keys-separated=" + (separated ? 1 : 0));
            GameDllProcess engine = new GameDllProcess();
            Assert.True(engine.fctInit() && engine.fctLoadGame(game));
            return engine;
        }

        /// <summary>
        /// Sends a key message through the application's message filters, as the message loop does.
        /// </summary>
        public static void Key(Keys key, bool down)
        {
            Message message = Message.Create(IntPtr.Zero, down ? 0x100 : 0x101, (IntPtr)(int)key, IntPtr.Zero);
            Application.FilterMessage(ref message);
        }

        /// <summary>
        /// Runs the message loop until the condition holds (or 5 s pass).
        /// </summary>
        public static void Pump(Func<bool> until)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!until() && clock.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.True(until());
        }

        public static void Pump(int ms)
        {
            Stopwatch clock = Stopwatch.StartNew();
            Pump(() => clock.ElapsedMilliseconds >= ms);
        }

        /// <summary>
        /// Presses and releases the key, letting the game's frame loop see both.
        /// </summary>
        public static void Tap(Keys key)
        {
            Key(key, true);
            Pump(100);
            Key(key, false);
            Pump(100);
        }

        /// <summary>
        /// Runs the test on the game window opened on the sample archive as Program opens it, once
        /// emulation runs, and closes the window.
        /// </summary>
        public static void PlayGame(Action<GameForm> test)
        {
            GameForm game = new GameForm(new GameSettings(Program.gameToLaunch));
            Assert.True(game.IsValid && game.Run());
            game.Show();
            try
            {
                Pump(() => game.StepManager.RenderingStep == RenderingStepManager.RenderingSteps.Step_Emulation);
                test(game);
            }
            finally
            {
                game.Close();
            }
        }

        public static T Find<T>(Control parent, string text) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T && child.Text.StartsWith(text))
                    return (T)child;
                T found = Find<T>(child, text);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
