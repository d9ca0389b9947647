/*
 * Gathers coredll imports for windows, keys, hotkeys, memory and process creation, plus four
 * helpers built on them. GetWindowHandle finds a window by title, searching first the named
 * window's child tree and then the top-level windows. IsAlreadyRunning finds a window by class and
 * title and brings it to the front. IsValidDevice reads the OEM info string and accepts a fixed
 * set of maker names. CreateProcess starts an executable and reports only whether that succeeded.
 */
using System;
using System.Runtime.InteropServices;

namespace Honeywell.DataCollection.WinCE.Common
{
    public class WinAPI
    {
        #region Constants
        /// <summary>
        /// Class name that IsAlreadyRunning passes to FindWindow together with the window title.
        /// </summary>
        public const string NET_CLASSNAME = "#NETCF_AGL_BASE_";

        public const int WM_NOTIFY = 0x004E;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_CHAR = 0x0102;
        public const int WM_COMMAND = 0x0111;
        public const int WM_HOTKEY = 0x0312;

        /// <summary>
        /// Flag value for LocalAlloc requesting fixed, zero-initialized memory.
        /// </summary>
        public const int GPTR = 0x0040;

        /// <summary>
        /// System parameter that IsValidDevice reads to get the OEM info string.
        /// </summary>
        private const int SPI_GETOEMINFO = 0x0102;
       
        #endregion

        #region Enumerators

        /// <summary>
        /// Declared as a class so the marshaler passes it by reference and CreateProcess can fill
        /// in the handles and ids. The wrapper below does not read them afterwards.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class ProcessInfo
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;

            public ProcessInfo()
            {
                hProcess = System.IntPtr.Zero;
                hThread = System.IntPtr.Zero;
                dwProcessId = 0;
                dwThreadId = 0;
            }
        }

        /// <summary>
        /// Bit flags, combined with |, for RegisterHotKey's modifier argument.
        /// </summary>
        public enum HotkeyMod
        {
            MOD_NONE = 0x0000,  // (none)
            MOD_ALT = 0x0001,   // ALT
            MOD_CONTROL = 0x0002,   // CTRL
            MOD_SHIFT = 0x0004, // SHIFT
            MOD_WIN = 0x0008,   // not available on PocketPC
            MOD_KEYUP = 0x1000  // generate WM_KEYUP rather than WM_KEYDOWN
        }

        public enum HotkeyID
        {
            HK_SCAN = (0xC500),
            HK_IMAGE = (0xC501),
            HK_ARROWUP = (0xC510),
            HK_ARROWDOWN = (0xC511),
            HK_ARROWLEFT = (0xC512),
            HK_ARROWRIGHT = (0xC513),
            HK_PRIOR = (0xC520),
            HK_NEXT = (0xC521)
        }

        public enum MsgCmd : int
        {
            UPDATE_DISPLAY = 1
        }

        /// <summary>
        /// GetWindowHandle uses GW_CHILD to step down to a window's first child and GW_HWNDNEXT to
        /// step to its next sibling.
        /// </summary>
        public enum GetWindowEnum
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5
        }
        #endregion

        #region External Methods
        [DllImport("coredll")]
        public static extern IntPtr CreateRectRgn(
            int left,
            int top,
            int right,
            int bottom);

        [DllImport("coredll")]
        public static extern bool EnableWindow(
            IntPtr hwnd,
            bool bEnable);

        [DllImport("coredll")]
        public static extern IntPtr FindWindow(string lpClass, string lpWindow);

        [DllImport("coredll")]
        public static extern short GetAsyncKeyState(int vKey);

        [DllImport("coredll")]
        public static extern int GetClassName(IntPtr hWnd, char[] name, int length);

        [DllImport("coredll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("coredll")]
        public static extern short GetKeyState(int vKey);

        [DllImport("coredll")]
        public static extern int GetLastError();

        [DllImport("coredll")]
        public static extern IntPtr GetWindow(
            IntPtr hWnd,
            GetWindowEnum val);

        [DllImport("coredll")]
        public static extern int GetWindowText(IntPtr hWnd, char[] name, int length);

        [DllImport("coredll")]
        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, ref IntPtr fpCallBack);
           
        [DllImport("coredll")]
        public static extern bool RegisterHotKey(
                IntPtr hWnd,
                HotkeyID id,
                HotkeyMod fsModifiers,
                int vk);

        [DllImport("coredll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("coredll")]
        public static extern bool ShowWindow(IntPtr hWnd, int type);

        /// <summary>
        /// Private because IsValidDevice is its only caller. The char[] receives the result as a
        /// null-terminated string.
        /// </summary>
        [DllImport("coredll")]
        private static extern bool SystemParametersInfoW(int uiAction, int uiParam, char[] pvParam, int fWinIni);

        [DllImport("coredll")]
        public static extern bool UnregisterHotKey(
            IntPtr hWnd,
            HotkeyID id);

        [DllImport("coredll.dll")]
        public static extern IntPtr LocalAlloc(int flags, int cb);

        [DllImport("coredll.dll")]
        public static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("coredll", SetLastError = true)]
        static extern int CreateProcess(string imageName,string cmdLine,IntPtr lpProcessAttributes,IntPtr lpThreadAttributes,int boolInheritHandles, int dwCreationFlags,IntPtr lpEnvironment,IntPtr lpszCurrentDir,IntPtr si,ProcessInfo pi);
        #endregion

        #region Methods
        /// <summary>
        /// Passes no process or thread attributes, no creation flags, and no environment, directory
        /// or startup info. A nonzero native result means success and becomes true.
        /// </summary>
        public static bool CreateProcess(string exeName, string cmdLine)
        {
            bool bResult = false;
            ProcessInfo pi = new ProcessInfo();

            int result = CreateProcess(exeName, cmdLine, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero,
                IntPtr.Zero, IntPtr.Zero, pi);
            if (result != 0)
                bResult = true;

            return bResult;
        }

        /// <summary>
        /// Searches in three stages and returns IntPtr.Zero if none matches. First it checks the
        /// top-level window of class CLASSNAME itself, then that window's descendants, then
        /// top-level windows compared by both class and title.
        /// </summary>
        public static IntPtr GetWindowHandle(string CLASSNAME, string CONTROL_TITLE)
        {
            IntPtr hwndMain;
            IntPtr hwndChild;
            // One 128-char buffer is shared by all lookups. GetWindowText stops at 127 characters
            // plus the terminator, so a longer title is cut short and cannot equal CONTROL_TITLE.
            // Stale characters after a new terminator are dropped, because only text up to the
            // first '\0' is kept.
            char[] p = new char[128];
            int n = 0;
            // get DataCollection Application Window
            hwndMain = FindWindow(CLASSNAME, null);

            // first check the window title, Windows CE use Windows title as the control identifier 
            WinAPI.GetWindowText(hwndMain, p, p.Length);
            string windowText = new string(p);
            windowText = windowText.Substring(0, windowText.IndexOf('\0'));
            if (windowText == CONTROL_TITLE)
                return hwndMain;

            // try to find in depth - 5 then width - 100 levels
            hwndMain = WinAPI.GetWindow(hwndMain, WinAPI.GetWindowEnum.GW_CHILD);
            // Outer walk over the siblings of the main window's first child, at most about 101 of
            // them. For each sibling, the inner loop follows first children up to 5 levels down.
            n = 0;
            do
            {

                hwndChild = hwndMain;
                // Example: for sibling A with child B and grandchild C, this checks A, then B,
                // then C. It stops early when a window has no child.
                for (int i = 0; i < 5; i++)
                {
                    WinAPI.GetWindowText(hwndMain, p, p.Length);
                    windowText = new string(p);
                    windowText = windowText.Substring(0, windowText.IndexOf('\0'));
                    if (windowText == CONTROL_TITLE)
                        return hwndMain;
                    hwndMain = WinAPI.GetWindow(hwndMain, WinAPI.GetWindowEnum.GW_CHILD);
                    if (hwndMain == IntPtr.Zero)
                        break;
                }

                // Returns to the sibling saved before descending, so GW_HWNDNEXT moves along the
                // same level instead of from the deepest child reached.
                hwndMain = hwndChild;
                hwndMain = WinAPI.GetWindow(hwndMain, WinAPI.GetWindowEnum.GW_HWNDNEXT);
                if (hwndMain == IntPtr.Zero)
                    break;
                n++;
            }
            while (n <= 100);

            // if fail then try to find with class name
            hwndMain = WinAPI.GetWindow(IntPtr.Zero, WinAPI.GetWindowEnum.GW_CHILD);
            // n is not reset after the sibling walk, so this scan gets only what remains of 100.
            // If the walk stopped with n at 40, at most 60 windows are checked here; if it ran to
            // 101, none are.
            while (n++ < 100)
            {

                // A title counts only when the class name also equals CLASSNAME.
                WinAPI.GetClassName(hwndMain, p, p.Length);
                string className = new string(p);
                className = className.Substring(0, className.IndexOf('\0'));

                if (className == CLASSNAME)
                {
                    WinAPI.GetWindowText(hwndMain, p, p.Length);
                    windowText = new string(p);
                    windowText = windowText.Substring(0, windowText.IndexOf('\0'));
                    if (windowText == CONTROL_TITLE)
                        return hwndMain;
                }
                hwndMain = WinAPI.GetWindow(hwndMain, WinAPI.GetWindowEnum.GW_HWNDNEXT);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Requires both NET_CLASSNAME and the exact title to match. A found window is brought to
        /// the foreground before true is returned.
        /// </summary>
        public static bool IsAlreadyRunning(string windowName)
        {
            IntPtr prevHandle = WinAPI.FindWindow(WinAPI.NET_CLASSNAME, windowName);
            if (!prevHandle.Equals(IntPtr.Zero))
            {
                WinAPI.SetForegroundWindow(prevHandle);
                return true;
            }

            return false;
        }

        public static bool IsValidDevice()
        {
            // The OEM string is cut at its first '\0'. The device passes if the string starts with
            // either of two prefixes or equals either of two exact names, all compared
            // case-sensitively.
            char[] p = new char[1024];
            SystemParametersInfoW(SPI_GETOEMINFO, p.Length, p, 0);
            string oemInfo = new string(p);
            oemInfo = oemInfo.Substring(0, oemInfo.IndexOf('\0'));

            if (oemInfo.StartsWith("LANLETIX") || oemInfo.StartsWith("Hand Held Products"))
                return true;

            if (oemInfo == "HANDHELD PRODUCTS")
                return true;

            if (oemInfo == "Honeywell")
                return true;

            return false;
        }
        #endregion

    }
}
