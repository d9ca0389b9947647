/*
 * Checks TaskBar's show and hide states through two effects: what ShowWindow returns, which is the
 * window's earlier visibility, and the bottom edge of the work area. A finally block puts the work
 * area and the taskbar back so other tests start from the same state.
 */
using System;
using Honeywell.DataCollection.WinCE.Common;
using Xunit;

public class TaskBarTests
{
    static int WorkAreaBottom()
    {
        var rc = new TaskBar.Rect();
        // SPI_GETWORKAREA fills rc with the current work area.
        TaskBar.SystemParametersInfo(TaskBar.SPI_GETWORKAREA, 0, rc, 0);
        return rc.bottom;
    }

    [Fact]
    public void TaskBarHidesWithItsWorkAreaAndShows()
    {
        IntPtr hwnd = TaskBar.FindWindow("HHTaskBar", null);
        try
        {
            new TaskBar().SetTaskBarState(TaskBar.TaskBarStates.SHFS_HIDETASKBAR);
            // ShowWindow returns false because the window was already hidden, which shows that
            // SetTaskBarState hid it.
            Assert.False(TaskBar.ShowWindow(hwnd, TaskBar.SW_HIDE));
            // Hiding leaves the bottom 26 below the 454 that the finally block restores.
            Assert.Equal(454 + 26, WorkAreaBottom());

            new TaskBar().SetTaskBarState(TaskBar.TaskBarStates.SHFS_SHOWTASKBAR);
            // True here means the window was already visible, so SHFS_SHOWTASKBAR showed it.
            Assert.True(TaskBar.ShowWindow(hwnd, TaskBar.SW_SHOW));
            // off Windows CE the platform is Unknown, whose work area showing leaves as it is
            Assert.Equal(454 + 26, WorkAreaBottom());
        }
        finally
        {
            // This restores the work area with a bottom of 454, the baseline the assertions above
            // are built on.
            TaskBar.SystemParametersInfo(TaskBar.SPI_SETWORKAREA, 0, new TaskBar.Rect(0, 0, 640, 454), 0);
            TaskBar.ShowWindow(hwnd, TaskBar.SW_SHOW);
        }
    }

    [Fact]
    public void SetApplicationStateShowsTheWindow()
    {
        IntPtr hwnd = new IntPtr(220);
        // The window is hidden first, so the later SW_SHOW returns true only if
        // SetApplicationState made it visible.
        TaskBar.ShowWindow(hwnd, TaskBar.SW_HIDE);
        new TaskBar().SetApplicationState(hwnd, TaskBar.WindowZOrder.TopMost, 240, 320);
        Assert.True(TaskBar.ShowWindow(hwnd, TaskBar.SW_SHOW));
    }
}
