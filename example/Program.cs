/*
 * Shows a typical session with the application object: connect, subscribe to received frames, send
 * two frames, print the frame counts for channel 1, then disconnect. Received frames arrive
 * through the event provider returned by ComEvents.Bind, and that provider is disposed last.
 */
using System;
using CAN_MonitorApp;

internal static class Program
{
    private static void Main()
    {
        Application app = new Application();
        app.Connect(1);
        _IAppEvents_Event events = ComEvents.Bind(app);
        // Prints only the first m_ucDataLen bytes of the eight-byte data buffer.
        events.OnMessageReceived += msg => Console.WriteLine(
            "received: channel {0} ID 0x{1:X3} data {2}", msg.m_ucChannel, msg.m_unMsgID,
            BitConverter.ToString(msg.m_ucData, 0, msg.m_ucDataLen));

        byte[][] payloads = { new byte[] { 0x12, 0x34 }, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 } };
        for (int i = 0; i < payloads.Length; i++)
        {
            // IDs come out as 0x100 and 0x101. The buffer is always eight bytes, so the two-byte
            // payload leaves bytes 2 to 7 at zero.
            CAN_MSGS msg = new CAN_MSGS { m_unMsgID = 0x100u + (uint)i, m_ucChannel = 1,
                m_ucDataLen = (byte)payloads[i].Length, m_ucData = new byte[8] };
            payloads[i].CopyTo(msg.m_ucData, 0);
            Console.WriteLine("sent:     channel 1 ID 0x{0:X3} data {1}", msg.m_unMsgID,
                BitConverter.ToString(payloads[i]));
            app.SendCANMSg(ref msg);
        }

        sBUSSTATISTICS_USR stat = new sBUSSTATISTICS_USR();
        app.GetNetworkStatistics(1, ref stat);
        Console.WriteLine("channel 1: {0} frames, {1} standard, {2} extended",
            stat.m_unTotalMsgCount, stat.m_unStdMsgCount, stat.m_unExtdMsgCount);
        app.Connect(0);
        ((IDisposable)events).Dispose();
    }
}
