/*
 * Reads device data through KernelIoControl and switches the serial port's external 5V through
 * DeviceIoControl, checking the values the device returns for codes and ports it has and for ones
 * it lacks.
 */
using System;
using Honeywell.PDTDevice;
using Xunit;

public class IOCTLDefsTests
{
    [Fact]
    public void KernelIoControlReadsDeviceData()
    {
        char[] buf = new char[64];
        int n = 0;
        // The output size is given in bytes, 64 chars × 2 = 128, and n receives the number of
        // bytes written.
        IOCTLDefs.KernelIoControl(IOCTLDefs.HAL_GET_MFG_SERIAL_NUM, null, 0, buf, buf.Length * 2, ref n);
        // n / 2 converts bytes to chars, and the minus one drops the terminating null char.
        Assert.Equal("17123B0042", new string(buf, 0, n / 2 - 1));

        int keyboard = 0;
        // The 4 is the byte size of the int output.
        IOCTLDefs.KernelIoControl(IOCTLDefs.HAL_GET_KEYBOARD_TYPE, null, 0, ref keyboard, 4, ref n);
        Assert.Equal(3, keyboard);

        // a code the device lacks
        IOCTLDefs.KernelIoControl(IOCTLDefs.HAL_GET_BATTERY_SERIAL_NUM, null, 0, buf, buf.Length * 2, ref n);
        // n is overwritten with 0, reporting that no bytes were returned.
        Assert.Equal(0, n);
    }

    [Fact]
    public void SerialPortSwitchesExternal5V()
    {
        // new IntPtr(-1) is the Win32 invalid handle value that CreateFileW returns on failure.
        IntPtr port = IOCTLDefs.CreateFileW("COM1:", 0, 0, IntPtr.Zero, IOCTLDefs.OPEN_EXISTING, 0, IntPtr.Zero);
        Assert.NotEqual(new IntPtr(-1), port);
        uint n = 0;
        // The IOCTL is sent with no input or output buffer, both null with length 0.
        Assert.True(IOCTLDefs.DeviceIoControl(port, IOCTLDefs.SERIAL_IOCTL_EXT_5V_ENABLE, null, 0, null, 0, ref n, IntPtr.Zero));
        Assert.True(IOCTLDefs.DeviceIoControl(port, IOCTLDefs.SERIAL_IOCTL_EXT_5V_DISABLE, null, 0, null, 0, ref n, IntPtr.Zero));
        Assert.True(IOCTLDefs.CloseHandle(port));

        // a port the device lacks
        Assert.Equal(new IntPtr(-1), IOCTLDefs.CreateFileW("COM9:", 0, 0, IntPtr.Zero, IOCTLDefs.OPEN_EXISTING, 0, IntPtr.Zero));
    }
}
