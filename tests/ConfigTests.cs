/*
 * xUnit facts for the configuration side of the application: logging blocks and the log file they
 * write, filter schemes, saving and loading configurations, and importing a message database.
 * Tests that need files use temporary paths and delete them at the end.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using CAN_MonitorApp;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void LoggingBlocksAreKeptAndLogTheBusWhileLogging()
    {
        var app = new Application();
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "old\n");
        // m_bOverwrite = 1, so the expected log content has no "old" line.
        var overwrite = new tagLoggingBlockUsr { m_acFilePath = path, m_bOverwrite = 1 };
        var other = new tagLoggingBlockUsr { m_acFilePath = "/nonexistent/other.log" };
        // The other block is added first so that RemoveLoggingBlock(0) removes it, leaving the
        // overwrite block at index 0.
        app.AddLoggingBlock(ref other);
        app.AddLoggingBlock(ref overwrite);
        app.GetLoggingBlockCount(out ushort count);
        Assert.Equal(2, count);
        app.RemoveLoggingBlock(0);
        app.GetLoggingBlock(0, out var block);
        Assert.Equal((path, 1), (block.m_acFilePath, block.m_bOverwrite));

        app.Connect(1);
        app.StartLogging();
        var frame = BusTests.Frame(0x123, 2, 0xAB, 0xCD);
        app.SendCANMSg(ref frame);
        app.WriteToLogFile(0, "note");
        app.StopLogging();
        app.SendCANMSg(ref frame);
        Assert.Throws<COMException>(() => app.WriteToLogFile(0, "late"));
        // A bus line holds channel, hex ID, length and data bytes. The frame sent after
        // StopLogging is not logged, and writing a note after the stop throws.
        Assert.Equal("2 0x123 2 AB CD\nnote\n", File.ReadAllText(path));
        File.Delete(path);
    }

    [Fact]
    public void FilterSchemesKeepTheirFilters()
    {
        var app = new Application();
        app.AddFilterScheme("pass", true);
        app.AddFilterScheme("stop", false);
        app.GetFilterSchCount(out ushort count);
        Assert.Equal(2, count);
        // Adds the filters 0x100 to 0x1FF and 0x300 to 0x3FF to scheme 1, the second scheme added
        // ("stop").
        foreach (uint from in new uint[] { 0x100, 0x300 })
        {
            var filter = new SFILTER_USR { m_unFromMsgID = from, m_unToMsgID = from + 0xFF };
            app.UpdateFilterSch(1, ref filter);
        }
        app.GetFilterCountInSch(1, out count);
        Assert.Equal(2, count);
        // Deleting filter 0 moves the 0x300 filter to index 0.
        app.DeleteFilterInSch(1, 0);
        app.GetFilterInFilterSch(1, 0, out var got);
        Assert.Equal((0x300u, 0x3FFu), (got.m_unFromMsgID, got.m_unToMsgID));
        app.EnableFilterSch(EFILTERMODULE.Display, 1);
    }

    [Fact]
    public void ConfigurationsAreSavedAndLoadedBack()
    {
        var app = new Application();
        string path = Path.GetTempFileName();
        // Saving before any SaveConfigurationAs is expected to fail.
        Assert.Throws<COMException>(() => app.SaveConfiguration());
        var block = new tagTxBlock_Usr { m_bTimeTriggered = 1, m_unTimeInterval = 50 };
        app.AddTxBlock(ref block);
        app.SaveConfigurationAs(path);
        app.AddSimulatedSystem("/sim/engine.so");
        // Saves again to the path given to SaveConfigurationAs, so the file now also holds the
        // simulated system.
        app.SaveConfiguration();
        // Clearing before the load makes the values read back below come from the file.
        app.ClearTxBlockList();
        app.DeleteSimulatedSystem(0);

        app.LoadConfiguration(path);
        app.GetTxBlock(0, ref block);
        Assert.Equal(50u, block.m_unTimeInterval);
        app.GetSimulatedSystemName(0, out string name);
        Assert.Equal("/sim/engine.so", name);
        Assert.Throws<COMException>(() => app.LoadConfiguration(path + ".missing"));
        File.WriteAllText(path, "not a configuration");
        // A missing file and content that is not a configuration must both throw COMException.
        Assert.Throws<COMException>(() => app.LoadConfiguration(path));
        File.Delete(path);
    }

    [Fact]
    public void TheImportedDatabaseGivesMessagesByName()
    {
        var app = new Application();
        string path = Path.GetTempFileName();
        // Each database line gives a name, a hex ID and a data length.
        File.WriteAllText(path, "EngineData 0x100 8\nBrakeData 0x1A2 4\n");
        app.ImportDatabase(path);
        // The file is deleted before the lookups, so GetMsgInfo relies on data already imported.
        File.Delete(path);
        var info = new sMESSAGESTRUCT();
        app.GetMsgInfo("BrakeData", ref info);
        Assert.Equal((0x1A2u, 4), (info.m_unMsgID, info.m_ucDataLen));
        Assert.Throws<ArgumentException>(() => app.GetMsgInfo("Unknown", ref info));
    }
}
