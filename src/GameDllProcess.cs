/*
 * Calls the native GalveFen library through P/Invoke; each fct method forwards to one export,
 * casting engine keys to int on the way. GameForm calls them in order: init, load game, then one
 * run frame per timer tick, with width, height and pixels read for drawing and audio pulled by
 * Sound, and close when the form closes. FramesPerSecond and AudioFrequency together set the
 * timing: the timer interval is 1000 / 60 = 16 ms, and each frame asks for 44100 / 60 = 735 audio
 * samples.
 */
using System;
using System.Runtime.InteropServices;

namespace TalbeRia
{
    /// <summary>
    /// The GalveFen engine library's procedures.
    /// </summary>
    class GameDllProcess
    {
        /// <summary>
        /// DllImport resolves a name without an extension by the platform's rule; on Windows it
        /// loads GalveFen.dll.
        /// </summary>
        private const string Dll = "GalveFen";

        public const int FramesPerSecond = 60;
        public const int AudioFrequency = 44100;

        /// <summary>
        /// The bool results use default marshaling as a 4-byte Win32 BOOL, and the string path is
        /// passed as an ANSI string.
        /// </summary>
        [DllImport(Dll)] private static extern bool galvefen_init();
        [DllImport(Dll)] private static extern bool galvefen_load_game(string path);
        [DllImport(Dll)] private static extern void galvefen_key_down(int key);
        [DllImport(Dll)] private static extern void galvefen_key_up(int key);
        [DllImport(Dll)] private static extern bool galvefen_players_keys_are_separated();
        [DllImport(Dll)] private static extern void galvefen_run_frame();
        [DllImport(Dll)] private static extern int galvefen_frame_width();
        [DllImport(Dll)] private static extern int galvefen_frame_height();
        [DllImport(Dll)] private static extern IntPtr galvefen_frame_pixels();
        [DllImport(Dll)] private static extern int galvefen_pull_audio(byte[] soundBuffer, uint length);
        [DllImport(Dll)] private static extern void galvefen_close();

        public bool fctInit()
        {
            return galvefen_init();
        }

        public bool fctLoadGame(string path)
        {
            return galvefen_load_game(path);
        }

        public void fctKeyDown(GalveFenEngineKeys key)
        {
            galvefen_key_down((int)key);
        }

        public void fctKeyUp(GalveFenEngineKeys key)
        {
            galvefen_key_up((int)key);
        }

        public bool fctPlayersKeysAreSeparated()
        {
            return galvefen_players_keys_are_separated();
        }

        public void fctRunFrame()
        {
            galvefen_run_frame();
        }

        public int fctGetWidth()
        {
            return galvefen_frame_width();
        }

        public int fctGetHeight()
        {
            return galvefen_frame_height();
        }

        /// <summary>
        /// The current frame, one 0xAARRGGBB value per pixel, row by row.
        /// </summary>
        public int[] fctGetPixels()
        {
            // The size comes from the width and height at call time, for example 320 by 224 giving
            // 71,680 ints. The native pointer must hold at least that many 32-bit values for
            // Marshal.Copy to read.
            int[] pixels = new int[fctGetWidth() * fctGetHeight()];
            Marshal.Copy(galvefen_frame_pixels(), pixels, 0, pixels.Length);
            return pixels;
        }

        /// <summary>
        /// Shaped as Sound.PullAudio: fills soundBuffer with 16-bit stereo samples and returns
        /// the bytes written.
        /// </summary>
        public int fctPullAudio(byte[] soundBuffer, uint length)
        {
            return galvefen_pull_audio(soundBuffer, length);
        }

        public void fctClose()
        {
            galvefen_close();
        }
    }
}
