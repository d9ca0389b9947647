/*
 * Turns named kernel events, signaled elsewhere in the system, into managed PDTEvent
 * notifications. StartEventMonitor creates the stop event and starts a background thread running
 * MonitorEvents. That thread opens the other named events and blocks on them; on each wake-up it
 * picks a PDTEventType and message, and raises the event only if PDTEventList allows that kind.
 * On/off pairs are tracked with boolean fields so the thread always waits for the transition
 * opposite to the current state. StopEventMonitor signals the stop event; the thread then leaves
 * its loop and closes every handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Honeywell.EventNotification
{
    /// <summary>
    /// Define PDT Event list
    /// </summary>
    public class PDTEventList
    {
        /// <summary>
        /// Each flag decides whether MonitorEvents raises PDTEvent for that kind. A cleared flag
        /// still lets the thread track the state change; it just raises nothing.
        /// </summary>
        public bool systemEventNUMLOCK;
        public bool systemEventACPOWER;
        public bool systemEventBACKLIGHT;
        public bool systemEventBATTERY;
        public bool systemEventCAPSLOCK;
        public bool systemEventPowerKey;
        public bool systemEventPowerBroadcast;

        /// <summary>
        /// Sets all seven flags to the same value. new PDTEventList(true) enables everything, and
        /// single fields can then be cleared.
        /// </summary>
        public PDTEventList(bool state)
        {
            systemEventNUMLOCK = state;
            systemEventACPOWER = state;
            systemEventBACKLIGHT = state;
            systemEventBATTERY = state;
            systemEventCAPSLOCK = state;
            systemEventPowerKey = state;
            systemEventPowerBroadcast = state;
        }
    }


    /// <summary>
    /// Struct PDTEventData PDT Event data
    /// </summary>
    public struct PDTEventData
    {

        public PDTEventType type;

        /// <summary>
        /// Text form of type without the EVENT_ prefix, e.g. ACPOWER_ON. MonitorEvents treats an
        /// empty message as nothing to raise.
        /// </summary>
        public string message;

        public PDTEventData(PDTEventType t, string msg)
        {
            type = t;
            message = msg;
        }
    }//end of PDTEventData class

    /// <summary>
    ///  PDTEvents PDTEventArgs
    /// </summary>
    public class PDTEventArgs : EventArgs
    {
        public PDTEventData PDTEventResults;

        public PDTEventArgs(PDTEventData args)
        {
            PDTEventResults = args;
        }
    }//end of PDTEventArgs class


    /// <summary>
    /// EventThread class
    /// </summary>
    public class EventThread
    {
        /// <summary>
        /// WaitForMultipleObjects returns this value plus the index of the signaled handle. Each
        /// case label in MonitorEvents is therefore tied to a position in the handles array.
        /// </summary>
        private const int WAIT_OBJECT_0 = 0; 

        //the thread object to use
        private System.Threading.Thread bkgThread;

        //list of events to monitor
        private PDTEventList list;
        //boolean to keep thread running or not;
        private bool bRunning;

        //these handles are the events
        private IntPtr hStopThreadNotifyEvent, hPowerKeyNotifyEvent;
        private IntPtr hAcLineStatusOnEvent, hAcLineStatusOffEvent;
        private IntPtr hBackLightOnNotifyEvent, hBackLightOffNotifyEvent;
        private IntPtr hBatteryDataNotifyEvent;
        private IntPtr hNumLockOnNotifyEvent, hNumLockOffNotifyEvent;
        /// <summary>
        /// Each on/off pair is two named events. Only one half of each pair is in the wait list at
        /// a time, chosen by the matching boolean below.
        /// </summary>
        private IntPtr hCapsLockOnNotifyEvent, hCapsLockOffNotifyEvent;

        //these booleans indicate the state of the state of the event
        private bool bAcLineStatus, bBackLightOn, bNumLockOn, bCapsLockOn;

        #region External Methods

        [DllImport("coredll", SetLastError = true)]
        public static extern bool EventModify(IntPtr hEvent, int state);

        [DllImport("coredll", SetLastError = true)]
        public static extern System.IntPtr CreateEventW(
            System.IntPtr lpEventAttributes,
            bool bManualReset,
            bool bInitialState,
            string lpName);

        /// <summary>
        /// With timeout 0 this call does not block, so it serves as a poll of whether an event is
        /// signaled right now.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int WaitForSingleObject(
            IntPtr handle, int timeout);

        /// <summary>
        /// With fWaitAll false and several handles signaled, the lowest index is reported. The stop
        /// event at index 0 therefore wins over all others.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int WaitForMultipleObjects(
            Int32 cObjects,
            IntPtr[] lphObjects,
            bool fWaitAll,
            UInt32 dwTimeout);


        [DllImport("coredll", SetLastError = true)]
        public static extern bool CloseHandle(
            IntPtr hObject);
        #endregion



        //Event handler for PDT events
        private PDTEventHandler pdtEventHandler;

        /// <summary>
        /// PDTEvent
        /// </summary>
        public event PDTEventHandler PDTEvent
        {
            // Synchronized locks on this instance, so subscribing and unsubscribing from different
            // threads cannot lose a delegate in the += or -= read-modify-write.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                pdtEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                pdtEventHandler -= value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eList">PDTEventList</param>
        public EventThread(PDTEventList eList)
        {
            list = eList;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~EventThread()
        {
            // Only drops the thread reference. The event handles are closed by MonitorEvents when
            // its loop ends, not here.
            bkgThread = null;
        }

        public static bool SetEvent(IntPtr hEvent)
        {
            return EventModify(hEvent, 3);
        }

        public static bool ResetEvent(IntPtr hEvent)
        {
            return EventModify(hEvent, 2);
        }

        public void StartEventMonitor()
        {
            // bRunning prevents a second monitor thread while one is active. The thread itself
            // clears it after the stop event fires, which is what allows a later restart.
            if (!bRunning)
            {
                bRunning = true;
                // the stop event exists before the thread starts, so a stop that comes first still reaches it
                hStopThreadNotifyEvent = CreateEventW(IntPtr.Zero, true, false, "StopThreadNotifyEvent");
                bkgThread = new System.Threading.Thread(new System.Threading.ThreadStart(MonitorEvents));
                bkgThread.Start();
            }
        }

        public void StopEventMonitor()
        {
            // Only signals the stop event and returns at once. The thread may still be finishing a
            // handler or closing handles after this returns.
            SetEvent(hStopThreadNotifyEvent);
        }


        /// <summary>
        /// Runs on the thread started by StartEventMonitor and expects hStopThreadNotifyEvent to
        /// exist already. Every other handle is created at the top of this method and closed at its
        /// end.
        /// </summary>
        public void MonitorEvents()
        {

            //create the other event handles we need (StartEventMonitor creates the stop event)
            hPowerKeyNotifyEvent = CreateEventW(IntPtr.Zero, true, false, "PowerKeyNotifyEvent");
            // The names are shared system-wide. If another component already created an event with
            // that name, CreateEventW returns that object and ignores the initial state, so both
            // sides see one event.
            hAcLineStatusOnEvent = CreateEventW(IntPtr.Zero, true, false, "BackLightAcLineStatusOnEvent");
            hAcLineStatusOffEvent = CreateEventW(IntPtr.Zero, true, false, "BackLightAcLineStatusOffEvent");
            hBatteryDataNotifyEvent = CreateEventW(IntPtr.Zero, true, false, "LANLETIXBattData");
            hBackLightOnNotifyEvent = CreateEventW(IntPtr.Zero, true, false, "BackLightOnNotifyEvent");
            // The backlight-off event is requested as initially signaled. This only takes effect
            // if no event with this name existed before.
            hBackLightOffNotifyEvent = CreateEventW(IntPtr.Zero, true, true, "BackLightOffNotifyEvent");
            hNumLockOnNotifyEvent = CreateEventW(IntPtr.Zero, true, false, "NumLockOnNotifyEvent");
            hNumLockOffNotifyEvent = CreateEventW(IntPtr.Zero, true, false, "NumLockOffNotifyEvent");
            hCapsLockOnNotifyEvent = CreateEventW(IntPtr.Zero, true, false, "CapsLockOnNotifyEvent");
            hCapsLockOffNotifyEvent = CreateEventW(IntPtr.Zero, true, false, "CapsLockOffNotifyEvent");

            //initialize the event states
            bAcLineStatus = (WaitForSingleObject(hAcLineStatusOnEvent, 0) == WAIT_OBJECT_0);
            // An on event that is signaled right now marks that feature as on. These values seed
            // the booleans that pick which half of each pair to wait on.
            bBackLightOn = (WaitForSingleObject(hBackLightOnNotifyEvent, 0) == WAIT_OBJECT_0);
            bNumLockOn = (WaitForSingleObject(hNumLockOnNotifyEvent, 0) == WAIT_OBJECT_0);
            bCapsLockOn = (WaitForSingleObject(hCapsLockOnNotifyEvent, 0) == WAIT_OBJECT_0);


            //temporary data hold variables used to create events and broadcast them
            string msg = "";
            // Placeholder only. A case sets type together with msg, and nothing is raised while
            // msg is empty, so this initial value is never raised on its own.
            PDTEventType type = PDTEventType.EVENT_BACKLIGHT_OFF;


            IntPtr[] handles;
            int retVal;
            while (bRunning)
            {
                // Cleared on each pass, so a wake-up whose kind is disabled, or a return value no
                // case matches, raises nothing.
                msg = "";

                //this list cant be constant because of the state of the datavalues, switching therefore needs to happen
                handles = new IntPtr[] {
                    hStopThreadNotifyEvent,
                    hPowerKeyNotifyEvent,
                    bAcLineStatus ? hAcLineStatusOffEvent : hAcLineStatusOnEvent,
                    hBatteryDataNotifyEvent,
                    bBackLightOn ? hBackLightOffNotifyEvent : hBackLightOnNotifyEvent,
                    bNumLockOn ? hNumLockOffNotifyEvent : hNumLockOnNotifyEvent,
                    bCapsLockOn ? hCapsLockOffNotifyEvent : hCapsLockOnNotifyEvent
                };

                // The handle list is rebuilt on every pass because the pairs flip. Example: with
                // bBackLightOn false, index 4 holds BackLightOnNotifyEvent; when it fires, retVal
                // is 4 and bBackLightOn becomes true, so the next pass waits on
                // BackLightOffNotifyEvent in the same slot. UInt32.MaxValue is the infinite
                // timeout, so the thread sleeps until some event fires.
                retVal = WaitForMultipleObjects(handles.Length, handles, false, UInt32.MaxValue);
                // Return values outside 0 to 6, such as a failed wait, match no case. msg stays
                // empty and the loop waits again.
                switch (retVal)
                {
                    // The stop event is the only way out of the loop, and leaving it leads to the
                    // handle cleanup below.
                    case WAIT_OBJECT_0:         // quitting the program
                        bRunning = false;
                        break;

                    case WAIT_OBJECT_0 + 1:     // powerkey event
                        if (this.list.systemEventPowerKey)
                        {
                            msg = "POWERKEY_PUSHED";
                            type = PDTEventType.EVENT_POWERKEY_PUSHED;
                        }
                        break;

                    case WAIT_OBJECT_0 + 2:     // ACpower event
                        // The flag flips before the filter check, so the tracked state stays
                        // correct even while AC power notifications are disabled.
                        bAcLineStatus = !(bAcLineStatus);
                        if (this.list.systemEventACPOWER)
                        {
                            if (bAcLineStatus)
                            {
                                msg = "ACPOWER_ON";
                                type = PDTEventType.EVENT_ACPOWER_ON;
                            }
                            else
                            {
                                msg = "ACPOWER_OFF";
                                type = PDTEventType.EVENT_ACPOWER_OFF;
                            }
                        }
                        break;

                    case WAIT_OBJECT_0 + 3:     // battery event
                        if (this.list.systemEventBATTERY)
                        {
                            msg = "BATTERY_CHANGED";
                            type = PDTEventType.EVENT_BATTERY_CHANGED;
                        }
                        break;

                    case WAIT_OBJECT_0 + 4:     // backlight event
                        bBackLightOn = !(bBackLightOn);
                        if (this.list.systemEventBACKLIGHT)
                        {
                            if (bBackLightOn)
                            {
                                msg = "BACKLIGHT_ON";
                                type = PDTEventType.EVENT_BACKLIGHT_ON;
                            }
                            else
                            {
                                msg = "BACKLIGHT_OFF";
                                type = PDTEventType.EVENT_BACKLIGHT_OFF;
                            }
                        }
                        break;

                    case WAIT_OBJECT_0 + 5:     // numlock event
                        // Same toggle-then-filter order as the AC and backlight cases, for the
                        // same reason.
                        bNumLockOn = !(bNumLockOn);
                        if (this.list.systemEventNUMLOCK)
                        {
                            if (bNumLockOn)
                            {
                                msg = "NUMLOCK_ON";
                                type = PDTEventType.EVENT_NUMLOCK_ON;
                            }
                            else
                            {
                                msg = "NUMLOCK_OFF";
                                type = PDTEventType.EVENT_NUMLOCK_OFF;
                            }
                        }
                        break;

                    case WAIT_OBJECT_0 + 6:     // capslock event
                        bCapsLockOn = !(bCapsLockOn);
                        if (this.list.systemEventCAPSLOCK)
                        {
                            if (bCapsLockOn)
                            {
                                msg = "CAPSLOCK_ON";
                                type = PDTEventType.EVENT_CAPSLOCK_ON;
                            }
                            else
                            {
                                msg = "CAPSLOCK_OFF";
                                type = PDTEventType.EVENT_CAPSLOCK_OFF;
                            }
                        }
                        break;
                }//end of switch

                // Raises only when a case filled msg; the stop wake-up never does.
                if (retVal != WAIT_OBJECT_0 && msg.Length > 0)
                {
                    if (pdtEventHandler != null)
                    {
                        // Handlers run synchronously on the monitor thread. A slow handler delays
                        // the next wait, and code that touches UI controls must marshal to the
                        // thread that owns them.
                        pdtEventHandler(this, new PDTEventArgs(new PDTEventData(type, msg)));
                    }
                }
            }//end of while loop

            //close all the handles created
            CloseHandle(hStopThreadNotifyEvent);
            // Together with the stop event closed just before, this releases all eleven handles
            // the class created.
            CloseHandle(hPowerKeyNotifyEvent);
            CloseHandle(hAcLineStatusOnEvent);
            CloseHandle(hAcLineStatusOffEvent);
            CloseHandle(hBatteryDataNotifyEvent);
            CloseHandle(hBackLightOnNotifyEvent);
            CloseHandle(hBackLightOffNotifyEvent);
            CloseHandle(hNumLockOnNotifyEvent);
            CloseHandle(hNumLockOffNotifyEvent);
            CloseHandle(hCapsLockOnNotifyEvent);
            CloseHandle(hCapsLockOffNotifyEvent);
        }

    }//end of EventThread
}
