using System;
using System.Threading;
using Honeywell.DataCollection.WinCE.Common;
using Honeywell.EventNotification;
using Honeywell.PDTDevice;

namespace Example
{
    /// <summary>
    /// Reads the device's data, checks that it is a Honeywell device, and watches one device event
    /// </summary>
    class Program
    {
        static void Main()
        {
            char[] serial = new char[64];
            int n = 0, keyboard = 0;
            // The size is given in bytes, two per char, so 64 chars make 128; n comes back as a
            // byte count.
            IOCTLDefs.KernelIoControl(IOCTLDefs.HAL_GET_MFG_SERIAL_NUM, null, 0, serial, serial.Length * 2, ref n);
            // Halving n turns bytes into chars (22 bytes give 11 chars), and TrimEnd drops the
            // terminating NUL.
            Console.WriteLine("Serial number: " + new string(serial, 0, n / 2).TrimEnd('\0'));
            // keyboard is one int, so the output is 4 bytes.
            IOCTLDefs.KernelIoControl(IOCTLDefs.HAL_GET_KEYBOARD_TYPE, null, 0, ref keyboard, 4, ref n);
            Console.WriteLine("Keyboard type: " + keyboard);
            Console.WriteLine("Honeywell device: " + WinAPI.IsValidDevice());

            ManualResetEvent arrived = new ManualResetEvent(false);
            EventThread events = new EventThread(new PDTEventList(true));
            events.PDTEvent += delegate(object sender, PDTEventArgs e)
            {
                Console.WriteLine("Event: " + e.PDTEventResults.message + " (" + e.PDTEventResults.type + ")");
                arrived.Set();
            };
            events.StartEventMonitor();

            // press the power key as its driver does; a pulse wakes the monitor only once it is waiting
            IntPtr powerKey = IOCTLDefs.CreateEventW(IntPtr.Zero, true, false, "PowerKeyNotifyEvent");
            // This tries up to 50 pulses 100 ms apart, about 5 seconds, and stops once the handler
            // has set arrived.
            for (int i = 0; i < 50 && !arrived.WaitOne(0); i++)
            {
                IOCTLDefs.EventModify(powerKey, 1);
                arrived.WaitOne(100);
            }
            events.StopEventMonitor();
            IOCTLDefs.CloseHandle(powerKey);
        }
    }
}
