/*
 * Collects the control codes and coredll imports used to query the HAL, keyboard and battery
 * drivers, send control calls to a serial port, and set or reset kernel events. Each query code is
 * built the same way: a device type shifted into the upper 16 bits, OR-ed with a transfer method
 * and a function number shifted left by two. The codes are passed to KernelIoControl or
 * DeviceIoControl. The two event helpers wrap EventModify with a fixed state code.
 */
using System;
using System.Runtime.InteropServices;

namespace Honeywell.PDTDevice
{
    /// <summary>
    /// Implements the IOCTL Library Defines
    /// </summary>
    public class IOCTLDefs
    {

        /// <summary>
        /// Device type numbers. Each becomes the top 16 bits of the codes below, so one function
        /// number under two device types gives two distinct codes.
        /// </summary>
        public const uint FILE_DEVICE_HAL = 0x101;
        public const uint FILE_DEVICE_KEYBOARD = 11;
        public const uint FILE_DEVICE_BATTERY = (41);

        /// <summary>
        /// Both are zero, so OR-ing METHOD_BUFFERED changes nothing. Leaving FILE_ANY_ACCESS out of
        /// the expressions also leaves every result unchanged.
        /// </summary>
        public const uint METHOD_BUFFERED = 0;
        public const uint FILE_ANY_ACCESS = 0;

        /// <summary>
        /// Pre-shifted device prefixes: 0x101 &lt;&lt; 16 = 0x01010000 for the HAL, 11 &lt;&lt; 16
        /// = 0x000B0000 for the keyboard.
        /// </summary>
        public const uint IOCTL_HAL = ((FILE_DEVICE_HAL) << 16);
        public const uint IOCTL_KB = ((FILE_DEVICE_KEYBOARD) << 16);
        public const uint IOCTL_BAT = ((FILE_DEVICE_BATTERY) << 16);


        /// <summary>
        /// Worked example: 0x01010000 | 0 | (0xF &lt;&lt; 2 = 0x3C) gives 0x0101003C. Every code
        /// below follows the same recipe with its own function number.
        /// </summary>
        public const uint HAL_REBOOT = (IOCTL_HAL | METHOD_BUFFERED | (0xF << 2));       //0x0101003c

        public const uint HAL_GET_HARDWARE_REV = (IOCTL_HAL | METHOD_BUFFERED | (0x835 << 2));       //0x010120d4
        public const uint HAL_GET_SCANNER_TYPE = (IOCTL_HAL | METHOD_BUFFERED | (0x836 << 2));//0x010120d8

        public const uint HAL_GET_MFG_DATE = (IOCTL_HAL | METHOD_BUFFERED | (0x8FC << 2));       //0x010123f0
        public const uint HAL_GET_MFG_SERIAL_NUM = (IOCTL_HAL | METHOD_BUFFERED | (0x8FD << 2));       //0x010123f4	
        public const uint HAL_GET_MFG_SERIAL_NUM_EX = (IOCTL_HAL | METHOD_BUFFERED | (0x906 << 2));       //0x01012418
        public const uint HAL_GET_MFG_PART_NUM = (IOCTL_HAL | METHOD_BUFFERED | (0x8FE << 2));       //0x010123f8
        public const uint HAL_GET_MFG_PART_NUM_EX = (IOCTL_HAL | METHOD_BUFFERED | (0x907 << 2));       //0x0101241c

        public const uint HAL_GET_TOUCHPANEL_TYPE = (IOCTL_HAL | METHOD_BUFFERED | (0x8FF << 2));       //0x010123fc
        public const uint HAL_GET_SPEC_PARTNO = (IOCTL_HAL | METHOD_BUFFERED | (0x900 << 2));       //0x01012400
        public const uint HAL_GET_MFG_MODEL_NUM = (IOCTL_HAL | METHOD_BUFFERED | (0x901 << 2));       //0x01012404
        public const uint HAL_GET_MFG_CPLD_VER = (IOCTL_HAL | METHOD_BUFFERED | (0x902 << 2));       //0x01012408

        public const uint HAL_GET_BOOTLOADER_VER_MAJOR = (IOCTL_HAL | METHOD_BUFFERED | (0x898 << 2));       //0x01012260
        public const uint HAL_GET_BOOTLOADER_VER_MINOR = (IOCTL_HAL | METHOD_BUFFERED | (0x899 << 2));       //0x01012264
        public const uint HAL_GET_BOOTLOADER_VER_SUFFIX = (IOCTL_HAL | METHOD_BUFFERED | (0x89A << 2));       //0x01012268
        public const uint HAL_GET_BOOTLOADER_VER_DATE = (IOCTL_HAL | METHOD_BUFFERED | (0x89B << 2));       //0x0101226c
        public const uint HAL_GET_BOOTLOADER_VER_TIME = (IOCTL_HAL | METHOD_BUFFERED | (0x89C << 2));       //0x01012270

        public const uint HAL_GET_KERNEL_VER_MAJOR = (IOCTL_HAL | METHOD_BUFFERED | (0x960 << 2));       //0x01012580
        public const uint HAL_GET_KERNEL_VER_MINOR = (IOCTL_HAL | METHOD_BUFFERED | (0x961 << 2));       //0x01012584
        public const uint HAL_GET_KERNEL_VER_SUFFIX = (IOCTL_HAL | METHOD_BUFFERED | (0x962 << 2));       //0x01012588
        public const uint HAL_GET_KERNEL_VER_DATE = (IOCTL_HAL | METHOD_BUFFERED | (0x963 << 2));       //0x0101258c
        public const uint HAL_GET_KERNEL_VER_TIME = (IOCTL_HAL | METHOD_BUFFERED | (0x964 << 2));       //0x01012590

        /// <summary>
        /// Keyboard codes reuse function numbers 0x835 and 0x836, which the HAL codes above use for
        /// hardware revision and scanner type. Only the 0x000B prefix keeps them apart, e.g.
        /// 0x000B0000 | (0x835 &lt;&lt; 2 = 0x20D4) = 0x000B20D4.
        /// </summary>
        public const uint HAL_GET_KEYBOARD_TYPE = (IOCTL_KB | METHOD_BUFFERED | (0x834 << 2));       //0x000b20d0
        public const uint HAL_GET_KEYBOARD_VER_MAJOR = (IOCTL_KB | METHOD_BUFFERED | (0x835 << 2));       //0x000b20d4
        public const uint HAL_GET_KEYBOARD_VER_MINOR = (IOCTL_KB | METHOD_BUFFERED | (0x836 << 2));       //0x000b20d8
        public const uint HAL_GET_KEYBOARD_VER_SUFFIX = (IOCTL_KB | METHOD_BUFFERED | (0x837 << 2));       //0x000b20dc

        /// <summary>
        /// Battery prefix is 41 = 0x29, so 0x00290000 | (0x834 &lt;&lt; 2 = 0x20D0) = 0x002920D0.
        /// </summary>
        public const uint HAL_GET_BATTERY_SERIAL_NUM = (IOCTL_BAT | METHOD_BUFFERED | (0x834 << 2));       //0x002920d0


        public const int SERIAL_IOCTL_EXT_5V_ENABLE = 17;
        public const int SERIAL_IOCTL_EXT_5V_DISABLE = 18;

        /// <summary>
        /// Standard CreateFile creation disposition that opens only an object that already exists.
        /// It is meant for CreateFileW's dwCreationDisposition.
        /// </summary>
        public const int OPEN_EXISTING = 3;

        //win32 api calls

        [DllImport("coredll", SetLastError = true)]
        public static extern void KernelIoControl(uint dwIoControlCode, string lpInBuf, int nInBufSize,
           char[] lpOutBuf, int nOutBufSize, ref int bytesReturned);

        /// <summary>
        /// The two overloads differ only in the output buffer: the char[] form receives a character
        /// buffer, the ref int form a single 32-bit value. Neither returns a status, so a caller
        /// sees the outcome only through the output and bytesReturned.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern void KernelIoControl(uint dwIoControlCode, string lpInBuf, int nInBufSize,
           ref int lpOutBuf, int nOutBufSize, ref int bytesReturned);


        //  definitions for the following two functions are combined from the SDK,
        //  and specifically for the serial port.
        [DllImport("coredll", SetLastError = true)]
        public static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            char[] lpInBuf,
            uint nInBufSize,
            char[] lpOutBuf,
            uint nOutBufSize,
            ref uint lpBytesReturned,
            IntPtr lpOverlapped
            );

        /// <summary>
        /// Opens the device whose handle DeviceIoControl then takes as hDevice.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern IntPtr CreateFileW(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile
            );

        //wrapper function to enable/disable events
        [DllImport("coredll", SetLastError = true)]
        public static extern bool EventModify(IntPtr hEvent,int state);

        /// <summary>
        /// With bManualReset true an event stays signaled until reset. If an event with lpName
        /// already exists, the call returns that same object, so code in different places that uses
        /// one name shares one event.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern System.IntPtr CreateEventW(
            System.IntPtr lpEventAttributes,
            bool bManualReset,
            bool bInitialState,
            string lpName);

        [DllImport("coredll", SetLastError = true)]
        public static extern bool CloseHandle(
            IntPtr hObject);

        /// <summary>
        /// Passes state code 3 to EventModify and returns its success flag. ResetEvent below
        /// differs only in passing 2.
        /// </summary>
        public static bool SetEvent(IntPtr hEvent)
        {
            return EventModify(hEvent, 3);
        }

        public static bool ResetEvent(IntPtr hEvent)
        {
            return EventModify(hEvent, 2);
        }

    }
}
