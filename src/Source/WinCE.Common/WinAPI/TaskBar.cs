using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Honeywell.DataCollection.WinCE.Common
{
    /// <summary>
    /// Dispose only suppresses finalization; the class holds no handles of its own.
    /// </summary>
    public class TaskBar : IDisposable
    {

        #region Constants

        internal static uint SWP_NOMOVE = 0x0002;	//  Retains the current position (ignores X and Y parameters).
        internal static uint SWP_NOZORDER = 0x0004;	//  Retains the current Z order (ignores the hWndInsertAfter parameter).
        internal static uint SWP_SHOWWINDOW = 0x0040;	//  Displays the window.

        internal static int SW_HIDE = 0;
        internal static int SW_SHOW = 5;

        internal static int SPI_SETWORKAREA = 47; //  UINT  /  RECT  / fWinIni
        internal static int SPI_GETWORKAREA = 48; //  UINT  /  RECT  / 0
        internal static int SPI_GETPLATFORMTYPE = 257; //  UINT  /  TCHAR * /   0 

        internal static int SM_CXSCREEN = 0;
        internal static int SM_CYSCREEN = 1;

        internal static int SPIF_SENDCHANGE = 2;

        #endregion

        #region Enumerators

        //enumerator for WindowZOrder
        public enum WindowZOrder
        {
            /// <summary>
            /// These values are passed as hWndInsertAfter through an int cast, so they must remain
            /// the special -1 and -2 handles.
            /// </summary>
            NotTopMost = -2,
            TopMost = -1
        }

        public enum TaskBarStates
        {
            SHFS_SHOWTASKBAR = 0x0001,
            SHFS_HIDETASKBAR = 0x0002
        }

        internal enum Platform
        {
            /// <summary>
            /// These values come from CheckWinCEPlatform; Unknown is returned only when the OS is
            /// not WinCE.
            /// </summary>
            IK8560 = 0,
            PocketPC = 1,
            WindowsCE = 2,
            Smartphone = 3,
            Unknown = 4
        }
        #endregion

        #region Structures

        /// <summary>
        /// Field order must match the native RECT (left, top, right, bottom). As a sequential
        /// class, it is passed by reference, so SPI_GETWORKAREA fills these fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class Rect : IDisposable
        {
            //public properties
            public int left;
            public int top;
            public int right;
            public int bottom;

            /// <summary>
            /// Default Constructor
            /// </summary>
            public Rect()
            {
                try
                {
                    left = 0;
                    top = 0;
                    // These values remain whenever the GET call fails, because its result is not
                    // checked.
                    right = 639;
                    bottom = 479;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Non Default Constructor
            /// </summary>
            /// <param name="left"></param>
            /// <param name="top"></param>
            /// <param name="right"></param>
            /// <param name="bottom"></param>
            public Rect(int left, int top, int right, int bottom)
            {
                try
                {
                    this.left = left;
                    this.top = top;
                    this.right = right;
                    this.bottom = bottom;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            #region Public Methods

            /// <summary>
            /// Clears memory
            /// </summary>
            public void Dispose()
            {
                try
                {
                    GC.SuppressFinalize(this);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Sets the boundaries in the rect
            /// </summary>
            /// <param name="left"></param>
            /// <param name="top"></param>
            /// <param name="right"></param>
            /// <param name="bottom"></param>
            public void SetRect(int left, int top, int right, int bottom)
            {
                try
                {
                    this.left = left;
                    this.top = top;
                    this.right = right;
                    this.bottom = bottom;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Returns the Height
            /// </summary>
            public int GetHeight()
            {
                try
                {
                    // This returns bottom, which equals the height only when top is 0. With top 26
                    // and bottom 320 it returns 320, not 294.
                    return bottom;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Returns the Width
            /// </summary>
            public int GetWidth()
            {

                try
                {
                    // Likewise this returns right, which is the width only when left is 0.
                    return right;

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Returns the left position
            /// </summary>
            /// <returns></returns>
            public int GetLeft()
            {
                try
                {
                    return left;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Returns the Top position
            /// </summary>
            /// <returns></returns>
            public int GetTop()
            {
                try
                {
                    return top;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            #endregion

        }
        #endregion

        #region External Methods

        [DllImport("coredll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int type);

        [DllImport("coredll")]
        internal static extern IntPtr FindWindow(string lpClass, string lpWindow);

        /// <summary>
        /// hWndInsertAfter is declared as int so WindowZOrder values can be passed after a cast.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern int SetWindowPos(
            IntPtr hWnd,       // handle to window
            int hWndInsertAfter,  // placement-order handle
            int X,  // horizontal position
            int Y,  // vertical position
            int cx, // width
            int cy, // height
            uint uFlags // window-positioning options
        );

        [DllImport("coredll.dll", SetLastError = false)]
        internal static extern bool SystemParametersInfo(int iAction, int iParam, Rect rcParam, int fWinIni);

        [DllImport("coredll.dll", SetLastError = false)]
        internal static extern bool SystemParametersInfo(int iAction, int iParam, System.Text.StringBuilder sParam, int fWinIni);

        #endregion

        #region Public Methods
        /// <summary>
        /// Clears memory
        /// </summary>
        public void Dispose()
        {
            try
            {
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the state of Windows application
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="ZOrder"></param>
        /// <param name="WindowWidth"></param>
        /// <param name="WindowHeight"></param>
        public void SetApplicationState(IntPtr hwnd, WindowZOrder ZOrder, int WindowWidth, int WindowHeight)
        {
            try
            {
                // set window positions - no move / yes show window
                SetWindowPos(hwnd, (int)ZOrder, 0, 0, WindowWidth, WindowHeight, SWP_NOMOVE | SWP_SHOWWINDOW);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the state of the windows TaskBar
        /// </summary>
        /// <param name="state"></param>
        public void SetTaskBarState(TaskBarStates state)
        {
            bool result = false;

            //define hWnd
            IntPtr hwndTaskBarWindow = FindWindow("HHTaskBar", null);

            //action based on state			
            switch (state)
            {
                case TaskBarStates.SHFS_HIDETASKBAR:

                    // ShowWindow returns the previous visibility. The area grows only if the bar
                    // was visible, so repeated hide calls do not grow it twice.
                    result = ShowWindow(hwndTaskBarWindow, SW_HIDE);
                    if (result)
                    {
                        // we are in this method so it must be a windows application 
                        UpdateWorkArea(false);
                    }
                    break;

                case TaskBarStates.SHFS_SHOWTASKBAR:

                    result = ShowWindow(hwndTaskBarWindow, SW_SHOW);
                    // The area shrinks only if the bar was hidden before, which mirrors the hide
                    // case.
                    if (!result)
                    {
                        // we are in this method so it must be a windows application 
                        UpdateWorkArea(true);
                    }
                    break;
            }
        }
        #endregion

        #region Internal Methods

        internal void UpdateWorkArea(bool bShowTaskbar)
        {
            try
            {
                Platform platform = GetPlatform();

                // are we showing the task bar
                if (bShowTaskbar)
                {
                    // get the current work area as defined by the system
                    Rect rc = new Rect();
                    SystemParametersInfo(SPI_GETWORKAREA, 0, rc, 0);

                    // PocketPC has a toolbar at 26 else dont reset you are already in
                    if (platform == Platform.PocketPC)
                    {
                        // update the rect to reflect the toolbar
                        Rect newrc = new Rect(0, 26, rc.GetWidth(), rc.GetHeight() - 26);
                        SystemParametersInfo(SPI_SETWORKAREA, 0, newrc, SPIF_SENDCHANGE);

                        newrc.Dispose();
                    }
                    // Smartphone and Unknown fall through both branches, so showing leaves their
                    // area unchanged even though hiding still grew it.
                    if (platform == Platform.IK8560 || platform == Platform.WindowsCE)
                    {
                        // Here the top stays 0 and only the bottom loses 26, for example 320
                        // becomes 294.
                        Rect newrc = new Rect(0, 0, rc.GetWidth(), rc.GetHeight() - 26);
                        SystemParametersInfo(SPI_SETWORKAREA, 0, newrc, SPIF_SENDCHANGE);

                        newrc.Dispose();
                    }
                    rc.Dispose();
                }
                else
                {
                    // get the current work area as defined by the system
                    Rect rc = new Rect();
                    SystemParametersInfo(SPI_GETWORKAREA, 0, rc, 0);

                    // adjust the work area to take up the title bar space
                    Rect newrc = new Rect(0, 0, rc.GetWidth(), rc.GetHeight() + 26);
                    SystemParametersInfo(SPI_SETWORKAREA, 0, newrc, SPIF_SENDCHANGE);

                    rc.Dispose();
                    newrc.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the platform that the scanner is currently using
        /// </summary>
        /// <returns>Platform</returns>
        internal static Platform GetPlatform()
        {
            Platform platform = Platform.Unknown;

            PlatformID platformID = System.Environment.OSVersion.Platform;

            // Other operating systems return Unknown without querying the platform string.
            if (platformID == PlatformID.WinCE)
            {
                // it has to be using WinCE check using SP
                platform = CheckWinCEPlatform();
            }
            return platform;
        }

        /// <summary>
        /// Gets the WinCE platform type
        /// </summary>
        /// <returns>Platform</returns>
        internal static Platform CheckWinCEPlatform()
        {
            Platform platform = Platform.WindowsCE;

            //define a returnValue
            System.Text.StringBuilder lptOEM = new System.Text.StringBuilder(200);

            // The result is ignored. On failure the builder stays empty, nothing matches, and
            // WindowsCE is returned.
            SystemParametersInfo(SPI_GETPLATFORMTYPE, 200, lptOEM, 0);

            String platOEM = lptOEM.ToString();

            //check for OEM type
            switch (platOEM)
            {
                case "PocketPC"://PocketPC
                    platform = Platform.PocketPC;
                    break;

                case "SmartPhone":
                    platform = Platform.Smartphone;
                    break;

                case "IK8560":
                    platform = Platform.IK8560;
                    break;

                case "WindowsCE":
                    platform = Platform.WindowsCE;
                    break;
            }
            return platform;
        }

        #endregion
    }
}
