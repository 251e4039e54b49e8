/*
 * Starts the game form for a fixed game identifier and, only when the form is valid and its Run
 * call returns true, changes two system-wide settings around the message loop. It turns the screen
 * saver off and clears the Sticky Keys hotkey flags, saving the previous values in static fields.
 * After Application.Run returns, it writes the saved values back in reverse order and restores a
 * launcher window found by its title.
 */
using System;
using System.Windows.Forms;
using TalbeRia.Controls_and_Forms;

namespace TalbeRia
{
    static class Program
    {
        public const UInt32 SKF_AUDIBLEFEEDBACK = 0x00000040;
        public const UInt32 SKF_AVAILABLE = 0x00000002;
        public const UInt32 SKF_CONFIRMHOTKEY = 0x00000008;
        public const UInt32 SKF_HOTKEYACTIVE = 0x00000004;
        public const UInt32 SKF_HOTKEYSOUND = 0x00000010;
        public const UInt32 SKF_INDICATOR = 0x00000020;
        public const UInt32 SKF_STICKYKEYSON = 0x00000001;
        public const UInt32 SKF_TRISTATE = 0x00000080;
        public const UInt32 SKF_TWOKEYSOFF = 0x00000100;
        public const int SPIF_SENDWININICHANGE = 0x02;

        public static String MyDocumentsRetroBoxPath = ".\\roms\\";
        public static String gameToLaunch = "arcade_gunforc2";

        /// <summary>
        /// Screen saver active flag read by PreventFromScreenSaver and written back unchanged by
        /// RestoreScreenSaverBehaviour.
        /// </summary>
        private static UInt32 oldScreenSaverState;
        private static Tools.WindowsImports.STICKYKEYS stickyStruct = new Tools.WindowsImports.STICKYKEYS(0);
        /// <summary>
        /// Built from the state read before the hotkey flags are cleared; RestoreStickyKeys writes
        /// it back, so DisableStickyKeysAndSave must run first.
        /// </summary>
        private static Tools.WindowsImports.STICKYKEYS stickyStructSave;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            GameForm game = new GameForm(new GameSettings(gameToLaunch));
            // Settings change only after the game has started, so a failed start leaves the system
            // untouched; the restores run once the form's message loop ends.
            if (game.IsValid && game.Run())
            {
                PreventFromScreenSaver();
                DisableStickyKeysAndSave();
                Application.Run(game);
                RestoreStickyKeys();
                RestoreScreenSaverBehaviour();
                RestoreFlashLauncher();
            }
        }

        private static void RestoreFlashLauncher()
        {
            // A zero handle means no window with that title was found, and nothing is shown.
            int hwnd = Tools.FindWindow("PRIVOVIO Arcade Hits");
            if (hwnd != 0)
            {
                Tools.WindowsImports.ShowWindow(hwnd, 9);
            }
        }

        private static void PreventFromScreenSaver()
        {
            Tools.WindowsImports.SystemParametersInfo(Tools.WindowsImports.SPI.GETSCREENSAVEACTIVE, 0, ref oldScreenSaverState, SPIF_SENDWININICHANGE);
            // Passing 0 turns the screen saver off; the call above saved the previous value.
            Tools.WindowsImports.SystemParametersInfo(Tools.WindowsImports.SPI.SETSCREENSAVEACTIVE, 0, null, SPIF_SENDWININICHANGE);
        }

        private static void RestoreScreenSaverBehaviour()
        {
            Tools.WindowsImports.SystemParametersInfo(Tools.WindowsImports.SPI.SETSCREENSAVEACTIVE, oldScreenSaverState, null, SPIF_SENDWININICHANGE);
        }

        private static void DisableStickyKeysAndSave()
        {
            // Retrieve Sticky Keys state
            Tools.WindowsImports.SystemParametersInfo(Tools.WindowsImports.SPI.GetStickyKeys, 8, ref stickyStruct, 0);
            stickyStructSave = new Tools.WindowsImports.STICKYKEYS(stickyStruct);

            // Disable activation keys: Shift five times, left alt+left shift+Num Lock
            stickyStruct.dwFlags &= ~SKF_HOTKEYACTIVE;
            // Disable the confirmation of the activation keys
            stickyStruct.dwFlags &= ~SKF_CONFIRMHOTKEY;

            // Set the new parameters
            Tools.WindowsImports.SystemParametersInfo(Tools.WindowsImports.SPI.SetStickyKeys, 8, ref stickyStruct, 0);
        }

        private static void RestoreStickyKeys()
        {
            // Restore the saved Sticky keys
            Tools.WindowsImports.SystemParametersInfo(Tools.WindowsImports.SPI.SetStickyKeys, 8, ref stickyStructSave, 0);
        }
    }
}
