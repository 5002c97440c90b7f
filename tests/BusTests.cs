/*
 * xUnit facts for the bus side of the application: creating the object, sending frames and
 * receiving them through the event provider, adding and removing handlers, error counters, resets
 * and window display. Frame and Statistics are helpers that ConfigTests and TxTests also use.
 * Every test creates its own Application.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CAN_MonitorApp;
using Xunit;

public class BusTests
{
    /// <summary>
    /// Builds a frame with an eight-byte data buffer and a length equal to data.Length. More than
    /// eight data bytes make CopyTo throw ArgumentException, and no data gives length 0 with an
    /// all-zero buffer.
    /// </summary>
    internal static CAN_MSGS Frame(uint id, byte channel, params byte[] data)
    {
        var msg = new CAN_MSGS { m_unMsgID = id, m_ucChannel = channel,
            m_ucDataLen = (byte)data.Length, m_ucData = new byte[8] };
        data.CopyTo(msg.m_ucData, 0);
        return msg;
    }

    /// <summary>
    /// Returns the counts in the order total, standard, extended.
    /// </summary>
    internal static (uint, uint, uint) Statistics(Application app, int channel)
    {
        var stat = new sBUSSTATISTICS_USR();
        app.GetNetworkStatistics(channel, ref stat);
        return (stat.m_unTotalMsgCount, stat.m_unStdMsgCount, stat.m_unExtdMsgCount);
    }

    [Fact]
    public void CreatesTheApplicationObject()
    {
        byte tx = 1, rx = 1;
        // Both counters start at 1 and the ref arguments are swapped for the second object, so the
        // zero sum is reached only when both writes leave zeros.
        new Application().GetErrorCounter(ref tx, ref rx, 1);
        new ApplicationClass().GetErrorCounter(ref rx, ref tx, 2);
        Assert.Equal(0, tx + rx);
    }

    [Fact]
    public void SentFrameReachesTheHandlerIntactAndIsCounted()
    {
        var app = new Application();
        app.Connect(1);
        var received = new List<CAN_MSGS>();
        var events = ComEvents.Bind(app);
        // The assertions below expect the frame to have reached this handler by the time
        // SendCANMSg returns.
        events.OnMessageReceived += received.Add;
        // The ID 0x1ABCDEF does not fit in 11 bits, so the frame is flagged as extended.
        var sent = Frame(0x1ABCDEF, 2, 1, 2, 3, 4, 5, 6, 7, 8);
        sent.m_bEXTENDED = 1;
        sent.m_bRTR = 1;
        app.SendCANMSg(ref sent);
        ((IDisposable)events).Dispose();

        var got = Assert.Single(received);
        Assert.Equal((0x1ABCDEFu, 1, 1, 8, 2),
            (got.m_unMsgID, got.m_bEXTENDED, got.m_bRTR, got.m_ucDataLen, got.m_ucChannel));
        Assert.Equal(sent.m_ucData, got.m_ucData);
        // Counts are read for channel 2, the frame's channel. (1, 0, 1) means one frame in total,
        // none standard and one extended.
        Assert.Equal((1u, 0u, 1u), Statistics(app, 2));
    }

    [Fact]
    public void RemovingHandlersFollowsTheProvidersRules()
    {
        var app = new Application();
        app.Connect(1);
        var events = ComEvents.Bind(app);
        int a = 0, b = 0;
        _IAppEvents_OnMessageReceivedEventHandler ha = m => a++, hb = m => b++;
        Func<(int, int)> send = () => { var f = Frame(1, 1); app.SendCANMSg(ref f); return (a, b); };

        // Removing a handler that was never added is expected to do nothing.
        events.OnMessageReceived -= ha;
        events.OnMessageReceived += ha;
        // ha is added twice, so it runs twice for each frame. That gives (2, 1) on the first send.
        events.OnMessageReceived += ha;
        events.OnMessageReceived += hb;
        // A new lambda is a different delegate, so this removal matches no handler.
        events.OnMessageReceived -= m => { };
        Assert.Equal((2, 1), send());
        // Only one copy of ha is removed. Each handler then runs once: (3, 2).
        events.OnMessageReceived -= ha;
        Assert.Equal((3, 2), send());
        events.OnMessageReceived -= ha;
        events.OnMessageReceived -= hb;
        Assert.Equal((3, 2), send());
        events.OnMessageReceived += hb;
        Assert.Equal((3, 3), send());
        events.OnMessageReceived += ha;
        ((IDisposable)events).Dispose();
        // After Dispose no handler runs, not even ha, which was added just before.
        Assert.Equal((3, 3), send());
    }

    [Fact]
    public void SendingWhileDisconnectedCountsATxErrorAndResetsClearCounters()
    {
        var app = new Application();
        var frame = Frame(0x10, 1, 9);
        var e = Assert.Throws<COMException>(() => app.SendCANMSg(ref frame));
        // 0x80004005 is the standard E_FAIL HRESULT.
        Assert.Equal(unchecked((int)0x80004005), e.ErrorCode);
        byte tx = 0, rx = 0;
        app.GetErrorCounter(ref tx, ref rx, 1);
        Assert.Equal(1, tx);
        app.ResetHW();
        app.GetErrorCounter(ref tx, ref rx, 1);
        // ResetHW is expected to clear the transmit error counter from 1 to 0.
        Assert.Equal(0, tx);

        app.Connect(1);
        app.SendCANMSg(ref frame);
        // ID 0x10 is a standard frame, giving (1, 1, 0). ResetSW is expected to zero all three
        // counts.
        Assert.Equal((1u, 1u, 0u), Statistics(app, 1));
        app.ResetSW();
        Assert.Equal((0u, 0u, 0u), Statistics(app, 1));
    }

    [Fact]
    public void DisplayWindowShowsOnlyTheWindowsOfEWindow()
    {
        var app = new Application();
        app.DisplayWindow(eWindow.TraceWindow);
        // The value 4 cast to eWindow is expected to fall outside the values DisplayWindow
        // accepts.
        Assert.Throws<ArgumentException>(() => app.DisplayWindow((eWindow)4));
    }
}
