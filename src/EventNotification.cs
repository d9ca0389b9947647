/*
 * Declares the shared types for power and device event notification: bit-flag enums for power
 * broadcast types and power states, a sequential enum of device event kinds, and the delegate
 * signature that handlers taking PDTEventArgs must match.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Honeywell.EventNotification
{
    /// <summary>
    /// Power Broadcast Types
    /// </summary>
    [Flags]
    public enum PowerBroadcastTypes 
    {
        /// <summary>
        /// Each value is a distinct single bit, so [Flags] lets several types be combined with
        /// bitwise OR and tested with AND.
        /// </summary>
        PBT_TRANSITION			= 0x0001, 
        PBT_RESUME				= 0x0002,
        PBT_POWERSTATUSCHANGE	= 0x0004,
        PBT_POWERINFOCHANGE		= 0x0008
    }

    /// <summary>
    /// Power Broadcast Flags
    /// </summary>
    [Flags]
    public enum PowerBroadcastFlags : int
    {
        /// <summary>
        /// The power state flags occupy bits 16 and up, so they never overlap the low-order
        /// broadcast type bits; 0x00400000 is not assigned.
        /// </summary>
        POWER_STATE_ON					= 0x00010000,
        POWER_STATE_OFF					= 0x00020000,
        POWER_STATE_CRITICAL			= 0x00040000,
        POWER_STATE_BOOT				= 0x00080000, 
        POWER_STATE_IDLE				= 0x00100000, 
        POWER_STATE_SUSPEND				= 0x00200000, 
        POWER_STATE_RESET				= 0x00800000 
    }

    /// <summary>
    /// PDT event types
    /// </summary>
    public enum PDTEventType
    {
        /// <summary>
        /// Values count up from zero in declaration order, so EVENT_QUIT equals 14, and reordering
        /// members changes every later integer value.
        /// </summary>
        EVENT_NUMLOCK_OFF = 0,
        EVENT_NUMLOCK_ON,
        EVENT_ACPOWER_OFF,
        EVENT_ACPOWER_ON,
        EVENT_BACKLIGHT_OFF,
        EVENT_BACKLIGHT_ON,
        EVENT_BATTERY_CHANGED,
        EVENT_CAPSLOCK_OFF,
        EVENT_CAPSLOCK_ON,
        EVENT_POWERKEY_PUSHED,
        /// <summary>
        /// These four mirror the PowerBroadcastTypes names but hold sequential values 10 to 13, not
        /// the bit values 1, 2, 4 and 8, so casting between the two enums does not map them.
        /// </summary>
        EVENT_PBT_TRANSITION,
        EVENT_PBT_RESUME,
        EVENT_PBT_POWERSTATUSCHANGE,
        EVENT_PBT_POWERINFOCHANGE,
        EVENT_QUIT
    }

    /// <summary>
    /// Delegate for PDT event
    /// </summary>
    /// <param name="sender">Delegate Sender Object</param>
    /// <param name="e">PDTEventArgs object</param>
    public delegate void PDTEventHandler(object sender, PDTEventArgs e);
}
