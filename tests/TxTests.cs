/*
 * xUnit facts for transmit blocks and simulated systems: keeping blocks and their frames, sending
 * timed blocks on start and key-triggered blocks on a key press, and keeping the list of simulated
 * systems. AddBlock appends a block and fills it with frames on channel 1, each with one data byte
 * equal to the low byte of its ID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CAN_MonitorApp;
using Xunit;

public class TxTests
{
    private static readonly tagTxBlock_Usr Timed =
        new tagTxBlock_Usr { m_bTimeTriggered = 1, m_unTimeInterval = 100 };

    private static tagTxBlock_Usr Keyed(char key) =>
        new tagTxBlock_Usr { m_bKeyTriggered = 1, m_ucKeyValue = (byte)key };

    private static void AddBlock(Application app, tagTxBlock_Usr block, params uint[] ids)
    {
        ushort index = 0;
        app.AddTxBlock(ref block);
        // Frames go to the last block, at index count - 1. Example: after the second block the
        // count is 2, so index 1. A count of 0 would wrap to 65535.
        app.GetTxBlockCount(ref index);
        foreach (uint id in ids)
        {
            var frame = BusTests.Frame(id, 1, (byte)id);
            app.AddMsgToTxBlock((ushort)(index - 1), ref frame);
        }
    }

    [Fact]
    public void TxBlocksAndTheirFramesAreKept()
    {
        var app = new Application();
        AddBlock(app, Timed, 1);
        AddBlock(app, Keyed('k'), 2, 3, 4);
        ushort count = 0;
        app.GetMsgCount(1, ref count);
        Assert.Equal(3, count);
        // Removes ID 2, so index 1 now holds ID 4 with one data byte, 4.
        app.DeleteMsgFromTxBlock(1, 0);
        var frame = BusTests.Frame(0, 0);
        app.GetMsgFromTxBlock(1, 1, ref frame);
        Assert.Equal((4u, 1, 1, 4), (frame.m_unMsgID, frame.m_ucChannel, frame.m_ucDataLen, frame.m_ucData[0]));
        app.ClearMsgList(1);
        app.GetMsgCount(1, ref count);
        Assert.Equal(0, count);

        // Deleting block 0 moves the 'k' block to index 0.
        app.DeleteTxBlock(0);
        var block = new tagTxBlock_Usr();
        app.GetTxBlock(0, ref block);
        Assert.Equal((0, 1, 'k'), (block.m_bTimeTriggered, block.m_bKeyTriggered, (char)block.m_ucKeyValue));
        app.GetTxBlockCount(ref count);
        Assert.Equal(1, count);
        app.ClearTxBlockList();
        // After ClearTxBlockList, index 0 no longer exists.
        Assert.Throws<ArgumentException>(() => app.GetTxBlock(0, ref block));
    }

    [Fact]
    public void StartSendsTimedBlocksAndKeysSendTheirBlocksUntilStop()
    {
        var app = new Application();
        AddBlock(app, Timed, 1, 2);
        AddBlock(app, Keyed('a'), 3);
        AddBlock(app, Keyed('b'), 4, 5);
        // Starting while disconnected is expected to fail.
        Assert.Throws<COMException>(() => app.StartTxMsgBlock());
        app.Connect(1);
        var ids = new List<uint>();
        var events = ComEvents.Bind(app);
        events.OnMessageReceived += m => ids.Add(m.m_unMsgID);

        // Start sends the timed block's frames, 1 and 2, before returning. Keyed blocks wait for
        // their key, and 'a' is never pressed.
        app.StartTxMsgBlock();
        Assert.Equal(new uint[] { 1, 2 }, ids);
        // Key 'b' sends frames 4 and 5 of its block.
        app.SendKeyValue((byte)'b');
        Assert.Equal(new uint[] { 1, 2, 4, 5 }, ids);
        app.StopTxMsgBlock();
        // After StopTxMsgBlock the key sends nothing, so the count stays at 4.
        app.SendKeyValue((byte)'b');
        ((IDisposable)events).Dispose();
        Assert.Equal(4, ids.Count);
    }

    [Fact]
    public void SimulatedSystemsAreKeptAndTheirHandlersSwitched()
    {
        var app = new Application();
        app.AddSimulatedSystem("/sim/engine.so");
        app.AddSimulatedSystem("/sim/brakes.so");
        app.GetSimulatedSystemCount(out ushort count);
        Assert.Equal(2, count);
        // Deleting index 0 moves the brakes system to index 0.
        app.DeleteSimulatedSystem(0);
        app.GetSimulatedSystemName(0, out string name);
        Assert.Equal("/sim/brakes.so", name);

        app.LoadAllDll();
        app.UnLoadAllDll();
        app.EnableDisableHandlers(1, eHandlerType.TimerHandler);
        // The value 4 cast to eHandlerType is expected to be rejected.
        Assert.Throws<ArgumentException>(() => app.EnableDisableHandlers(0, (eHandlerType)4));
    }
}
