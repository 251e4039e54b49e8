/*
 * Declares user32 imports. FindWindow looks up a top-level window by title only, and
 * WindowsImports exposes SystemParametersInfo overloads for the sticky-keys and screen-saver
 * settings, plus ShowWindow.
 */
using System;
using System.Runtime.InteropServices;

namespace TalbeRia
{
    static class Tools
    {
        /// <summary>
        /// EntryPoint binds this managed name to user32's FindWindow, with the window handle
        /// returned as an int.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern int FindWindowByTitle(string className, string windowName);

        /// <summary>
        /// Handle of the top-level window with that title, or 0 when there is none.
        /// </summary>
        public static int FindWindow(string title)
        {
            // A null class name lets a window of any class match the title.
            return FindWindowByTitle(null, title);
        }

        public static class WindowsImports
        {
            [StructLayout(LayoutKind.Sequential)]
            public struct STICKYKEYS
            {
                public UInt32 cbSize;
                public UInt32 dwFlags;

                public STICKYKEYS(UInt32 dwFlags)
                {
                    // Win32 requires cbSize to hold the structure's size, here 8 bytes for two
                    // UInt32 fields, before the get or set call.
                    cbSize = (UInt32)Marshal.SizeOf(typeof(STICKYKEYS));
                    this.dwFlags = dwFlags;
                }

                public STICKYKEYS(STICKYKEYS other)
                {
                    cbSize = other.cbSize;
                    dwFlags = other.dwFlags;
                }
            }

            /// <summary>
            /// These are the Win32 SPI_ action codes for the screen-saver flag and the sticky-keys
            /// structure.
            /// </summary>
            public enum SPI : uint
            {
                GETSCREENSAVEACTIVE = 0x0010,
                SETSCREENSAVEACTIVE = 0x0011,
                GetStickyKeys = 0x003A,
                SetStickyKeys = 0x003B,
            }

            /// <summary>
            /// Overloads pick the pvParam form: a UInt32 for the screen-saver flag, STICKYKEYS for
            /// sticky keys, or any object via AsAny.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern bool SystemParametersInfo(SPI uiAction, UInt32 uiParam, ref UInt32 pvParam, int fWinIni);

            [DllImport("user32.dll")]
            public static extern bool SystemParametersInfo(SPI uiAction, UInt32 uiParam, ref STICKYKEYS pvParam, int fWinIni);

            [DllImport("user32.dll")]
            public static extern bool SystemParametersInfo(SPI uiAction, UInt32 uiParam, [MarshalAs(UnmanagedType.AsAny)] object pvParam, int fWinIni);

            /// <summary>
            /// nCmdShow takes a Win32 SW_ show command.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern bool ShowWindow(int hWnd, int nCmdShow);
        }
    }
}
