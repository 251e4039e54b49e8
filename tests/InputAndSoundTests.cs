/*
 * Tests the keyboard, joystick and sound classes against a fresh engine from Helpers.Engine
 * instead of the game window. Key messages pass through the WinForms message filter into the
 * SlimDX keyboard stub. Joystick events are written as 8-byte js records into a named pipe that
 * the joystick stub reads, and sound is captured through the file named by SLIMDX_SOUND_FILE. Each
 * input step calls the player's Update, then runs one engine frame and reads the marker. The
 * joystick and sound tests set the environment variables those stubs read and clear them again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SlimDX.DirectInput;
using TalbeRia.Controller;
using Xunit;
using static TalbeRia.Tests.Helpers;

namespace TalbeRia.Tests
{
    public class InputAndSoundTests
    {
        [Fact]
        public void KeyPressedInTheFormReachesTheEngineAsItsMappedKey()
        {
            GameDllProcess engine = Engine(true);
            PlayerKeyboard player = new PlayerKeyboard(new Form(), engine, new GameSettings("test"), 0);
            int x = Step(engine, 0).x;

            Key(Keys.Right, true);
            player.Update();
            // One frame with Right held is expected to leave the marker 2 columns further on.
            Assert.Equal(x + 2, Step(engine, 0).x);
            Key(Keys.Right, false);
            player.Update();
            // After release the next frame leaves the marker where it stopped, at x + 2.
            Assert.Equal(x + 2, Step(engine, 0).x);
            // Control acts as a button here, which the marker shows by switching to its held
            // colour.
            Key(Keys.ControlKey, true);
            player.Update();
            Assert.True(Step(engine, 0).held);
            Key(Keys.ControlKey, false);
            player.Update();
            Assert.False(Step(engine, 0).held);
        }

        [Fact]
        public void SharedKeysMovePlayerTwosKeysOntoPlayerOneButStartAndCoin()
        {
            GameDllProcess engine = Engine(false);
            PlayerKeyboard player2 = new PlayerKeyboard(new Form(), engine, new GameSettings("test"), 1);
            // Each Step runs its own frame, so each starting position is read after one frame of
            // no input.
            int x1 = Step(engine, 0).x, x2 = Step(engine, 1).x;

            Key(Keys.G, true);
            player2.Update();
            // With shared keys, G handled by player two's keyboard moves player one by 2; Marker,
            // not Step, reads player two from the frame that Step just ran, where it has not
            // moved.
            Assert.Equal((x1 + 2, x2), (Step(engine, 0).x, Marker(engine, 1).x));
            Key(Keys.G, false);
            Key(Keys.D2, true);
            player2.Update();
            // D2, unlike G, stays with player two: its marker shows held and player one's does
            // not.
            Assert.Equal((false, true), (Step(engine, 0).held, Marker(engine, 1).held));
            Key(Keys.D2, false);
            player2.Update();
        }

        [Fact]
        public void JoystickAxesAndButtonsReachTheEngineAndTheDeviceIsFoundAgain()
        {
            string folder = Path.Combine(Path.GetTempPath(), "talberia-js-" + Guid.NewGuid());
            // A new folder for each run, holding js0 made by mkfifo as a named pipe, so the
            // joystick stub lists it and reads whatever the test writes into it.
            Directory.CreateDirectory(folder);
            string device = Path.Combine(folder, "js0");
            System.Diagnostics.Process.Start("mkfifo", device).WaitForExit();
            Environment.SetEnvironmentVariable("SLIMDX_JOYSTICK_PATH", folder);
            GameDllProcess engine = Engine(true);
            PlayerJoystick player = new PlayerJoystick(new Form(), engine, new GameSettings("test"), 1, Guid.Empty);
            Assert.True(player.IsValid);
            // Opening the pipe for writing plugs the joystick in: the stub's reader cannot get
            // past opening the pipe until a writer appears.
            Func<FileStream> plugIn = () => new FileStream(device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            FileStream js = plugIn();
            Action<short, byte, byte> send = (value, type, number) =>
            {
                // Each record is 4 zero time bytes, the 16-bit value, then type and number; the
                // stub's reader treats type 2 as an axis and type 1 as a button, and the sleep
                // gives it time to take the event before Update.
                js.Write(new byte[4].Concat(BitConverter.GetBytes(value)).Concat(new[] { type, number }).ToArray(), 0, 8);
                js.Flush();
                Thread.Sleep(100);
                player.Update();
            };
            int x = Step(engine, 1).x;

            send(32767, 2, 0);
            // Axis 0 at its maximum, 32767, moves player two by 2 in one frame.
            Assert.Equal(x + 2, Step(engine, 1).x);
            send(3000, 2, 0);
            // A value of 3000 on the same axis must leave the marker where it was.
            Assert.Equal(x + 2, Step(engine, 1).x);
            send(1, 1, 0);
            Assert.True(Step(engine, 1).held);
            send(0, 1, 0);
            Assert.False(Step(engine, 1).held);

            // Closing the only writer gives the reader end of file, so the device is lost; the
            // next Update finds the player invalid, and the one after finds js0 in the folder
            // again.
            js.Dispose();
            Thread.Sleep(100);
            player.Update();
            Assert.False(player.IsValid);
            player.Update();
            Assert.True(player.IsValid);
            js = plugIn();
            send(1, 1, 0);
            Assert.True(Step(engine, 1).held);
            send(0, 1, 0);
            js.Dispose();
            // Cleared so that later tests list devices from the default folder again.
            Environment.SetEnvironmentVariable("SLIMDX_JOYSTICK_PATH", null);
        }

        [Fact]
        public void SoundPlaysTheEnginesAudioAndMapsTheVolume()
        {
            string played = Path.GetTempFileName();
            // The stub buffer reads SLIMDX_SOUND_FILE once, when it is constructed, so the
            // variable is set only around Sound's creation.
            Environment.SetEnvironmentVariable("SLIMDX_SOUND_FILE", played);
            GameDllProcess engine = Engine(true);
            Sound sound = new Sound(new Form(), engine.fctPullAudio, 44100, 2, 735, 2, 60);
            Environment.SetEnvironmentVariable("SLIMDX_SOUND_FILE", null);
            // Player one's button 1 is held through 20 rendered frames about 16 ms apart, so the
            // engine produces audio for the capture.
            engine.fctKeyDown(GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_BUTTON1);
            for (int frame = 0; frame < 20; frame++)
            {
                sound.render();
                Thread.Sleep(16);
            }
            engine.fctKeyUp(GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_BUTTON1);

            foreach (int volume in new[] { 0, 50, 100 })
            {
                sound.Volume = volume;
                Assert.Equal(volume, sound.Volume);
            }
            sound.Dispose();
            // At least one captured byte must be nonzero, so a capture of silence fails.
            Assert.Contains(File.ReadAllBytes(played), b => b != 0);
        }
    }
}
