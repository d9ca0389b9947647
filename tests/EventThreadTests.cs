/*
 * These tests act as the drivers behind the named events that EventThread watches. Each raised
 * PDTEventData is queued for the test to read. Monitor subscribes a handler that records its own
 * thread, then Start pulses the power key until the first event is reported, so any later signal
 * reaches a monitor that is already running. Each test sets an event, reads the resulting kind
 * with Next, and ends with Stop, which stops the monitor and joins the recorded thread; Dispose
 * closes the four handles.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using Honeywell.EventNotification;
using Honeywell.PDTDevice;
using Xunit;

public class EventThreadTests : IDisposable
{
    // the tests play the drivers that signal the monitored named events
    readonly IntPtr powerKey = IOCTLDefs.CreateEventW(IntPtr.Zero, true, false, "PowerKeyNotifyEvent");
    /// <summary>
    /// Each handle is created manual-reset and unset, so a SetEvent stays signalled until
    /// ResetEvent is called.
    /// </summary>
    readonly IntPtr acOn = IOCTLDefs.CreateEventW(IntPtr.Zero, true, false, "BackLightAcLineStatusOnEvent");
    readonly IntPtr acOff = IOCTLDefs.CreateEventW(IntPtr.Zero, true, false, "BackLightAcLineStatusOffEvent");
    readonly IntPtr numLockOn = IOCTLDefs.CreateEventW(IntPtr.Zero, true, false, "NumLockOnNotifyEvent");
    /// <summary>
    /// The handler adds to this collection on the monitor thread, and the test thread takes from it
    /// with a timeout.
    /// </summary>
    readonly BlockingCollection<PDTEventData> raised = new BlockingCollection<PDTEventData>();
    /// <summary>
    /// This is assigned inside the handler, so it stays null until at least one event has been
    /// raised; Start's power-key check makes sure it is set before Stop joins it.
    /// </summary>
    Thread monitor;

    EventThread Monitor(PDTEventList list)
    {
        var events = new EventThread(list);
        events.PDTEvent += (sender, e) => { monitor = Thread.CurrentThread; raised.Add(e.PDTEventResults); };
        Start(events);
        return events;
    }

    // a pulse wakes only a waiting monitor: pulse the power key until it is reported
    void Start(EventThread events)
    {
        events.StartEventMonitor();
        // The loop makes at most 100 rounds of a pulse followed by up to 50 ms of spinning, about
        // five seconds in all, and ends as soon as the handler has queued something.
        for (int i = 0; i < 100 && raised.Count == 0; i++)
        {
            IOCTLDefs.EventModify(powerKey, 1);
            SpinWait.SpinUntil(() => raised.Count > 0, 50);
        }
        // Taking the power-key event here removes it, so Next sees only the events the test causes
        // afterwards.
        Assert.True(raised.TryTake(out PDTEventData first, 5000));
        Assert.Equal(PDTEventType.EVENT_POWERKEY_PUSHED, first.type);
        Assert.Equal("POWERKEY_PUSHED", first.message);
    }

    PDTEventType Next()
    {
        Assert.True(raised.TryTake(out PDTEventData e, 5000));
        return e.type;
    }

    void Stop(EventThread events)
    {
        events.StopEventMonitor();
        Assert.True(monitor.Join(5000));
    }

    public void Dispose()
    {
        foreach (var h in new[] { powerKey, acOn, acOff, numLockOn })
            IOCTLDefs.CloseHandle(h);
    }

    [Fact]
    public void RaisesPowerKeyAndAcPowerOnThenOff()
    {
        var events = Monitor(new PDTEventList(true));
        try
        {
            IOCTLDefs.SetEvent(acOn);
            Assert.Equal(PDTEventType.EVENT_ACPOWER_ON, Next());
            // acOn is manual-reset, so it would stay signalled without this reset and could be
            // reported again ahead of acOff.
            IOCTLDefs.ResetEvent(acOn);
            IOCTLDefs.SetEvent(acOff);
            Assert.Equal(PDTEventType.EVENT_ACPOWER_OFF, Next());
        }
        finally { Stop(events); }
    }

    [Fact]
    public void KindWhoseFlagIsFalseRaisesNothing()
    {
        // AC power is switched off for this list only; every other kind stays enabled through the
        // constructor argument.
        var events = Monitor(new PDTEventList(true) { systemEventACPOWER = false });
        try
        {
            // the monitor takes AC power (index 2) before num lock (index 5)
            IOCTLDefs.SetEvent(acOn);
            // If the disabled AC event were raised, it would come first, so getting NUMLOCK_ON
            // shows it was skipped.
            IOCTLDefs.SetEvent(numLockOn);
            Assert.Equal(PDTEventType.EVENT_NUMLOCK_ON, Next());
        }
        finally { Stop(events); }
    }

    [Fact]
    public void StopEndsTheThreadAndReleasesItsEvents()
    {
        var events = Monitor(new PDTEventList(true));
        Stop(events);
        // a stop event still held or still set would end the new monitor at once
        Start(events);
        Stop(events);
    }

    [Fact]
    public void StopRightAfterStartEndsTheThread()
    {
        // the new thread may not have begun: try it many times
        var events = new EventThread(new PDTEventList(true));
        // No handler is attached here, so the thread comes from the private field rather than from
        // the monitor field.
        FieldInfo bkgThread = typeof(EventThread).GetField("bkgThread", BindingFlags.NonPublic | BindingFlags.Instance);
        for (int i = 0; i < 100; i++)
        {
            events.StartEventMonitor();
            events.StopEventMonitor();
            Assert.True(((Thread)bkgThread.GetValue(events)).Join(5000));
        }
    }
}
