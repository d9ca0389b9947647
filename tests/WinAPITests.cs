/*
 * Tests WinAPI's process, window and device helpers. Most calls run in the test process, but cases
 * that need a different device go through RunOn. RunOn writes the device description to a temp
 * file, points COREDLL_DEVICE at it, runs this assembly under mono, and compares the child's
 * printed answer as text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Honeywell.DataCollection.WinCE.Common;
using Xunit;

public class WinAPITests
{
    // the device is read once a process: run alone, this assembly answers IsValidDevice(), or GetWindowHandle(CLASS, TITLE), on the device COREDLL_DEVICE names
    static void Main(string[] args) => Console.Write(args.Length == 0 ? (object)WinAPI.IsValidDevice() : WinAPI.GetWindowHandle(args[0], args[1]));

    static string RunOn(string[] device, string args)
    {
        string file = Path.GetTempFileName();
        File.WriteAllLines(file, device);
        // The quotes around the assembly path keep a path with spaces as a single argument.
        var start = new ProcessStartInfo("mono", "\"" + typeof(WinAPITests).Assembly.Location + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
        start.EnvironmentVariables["COREDLL_DEVICE"] = file;
        using (var child = Process.Start(start))
        {
            // The output is read to the end before the file is deleted, so the child has finished
            // using it.
            string answer = child.StandardOutput.ReadToEnd();
            File.Delete(file);
            return answer;
        }
    }

    [Fact]
    public void CreateProcessStartsProgramWithItsArguments()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // The file appearing proves that the argument string reached the started program.
        Assert.True(WinAPI.CreateProcess("touch", file));
        Assert.True(SpinWait.SpinUntil(() => File.Exists(file), 5000));
        File.Delete(file);

        // CreateProcess returns false when the program cannot be started.
        Assert.False(WinAPI.CreateProcess("no-such-program", ""));
    }

    [Fact]
    public void GetWindowHandleFindsWindowOrControlByTitle()
    {
        Assert.Equal(new IntPtr(200), WinAPI.GetWindowHandle(WinAPI.NET_CLASSNAME, "Data Collection"));
        Assert.Equal(new IntPtr(211), WinAPI.GetWindowHandle(WinAPI.NET_CLASSNAME, "Barcode"));
        Assert.Equal(new IntPtr(220), WinAPI.GetWindowHandle(WinAPI.NET_CLASSNAME, "Scan"));
        // another top-level window of the class
        Assert.Equal(new IntPtr(300), WinAPI.GetWindowHandle(WinAPI.NET_CLASSNAME, "Settings"));
        // Zero is returned when no window of the class has the title.
        Assert.Equal(IntPtr.Zero, WinAPI.GetWindowHandle(WinAPI.NET_CLASSNAME, "Printer"));
    }

    [Fact]
    public void IsAlreadyRunningBringsItsWindowToTheForeground()
    {
        // A true result comes with the matching window, handle 200, being made the foreground
        // window.
        Assert.True(WinAPI.IsAlreadyRunning("Data Collection"));
        Assert.Equal(new IntPtr(200), WinAPI.GetForegroundWindow());

        Assert.False(WinAPI.IsAlreadyRunning("Printer"));
    }

    [Fact]
    public void IsValidDeviceOnHoneywell()
    {
        Assert.True(WinAPI.IsValidDevice());
    }

    [Theory]
    [InlineData("LANLETIX PDT", true)]
    [InlineData("HANDHELD PRODUCTS", true)]
    [InlineData("Honeywell Dolphin", false)]
    [InlineData("Symbol Technologies", false)]
    public void IsValidDeviceForMaker(string oemInfo, bool valid)
    {
        // valid.ToString() gives "True" or "False", the same text Main writes for a bool.
        Assert.Equal(valid.ToString(), RunOn(new[] { "oeminfo " + oemInfo }, ""));
    }

    [Fact]
    public void GetWindowHandleFindsNothingAmongManyWindows()
    {
        // more windows than the search visits: none of the class
        string[] device = Enumerable.Range(1, 60).Select(i => "window " + i + " 0 Form Window " + i).ToArray();
        // "0" is how Main prints IntPtr.Zero. The class and the title go in as args[0] and
        // args[1], split at the space, so this depends on NET_CLASSNAME having no space.
        Assert.Equal("0", RunOn(device, WinAPI.NET_CLASSNAME + " Printer"));
    }
}
