using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class EngineTests
{
    /// <summary>
    /// The lock is held while the action runs and the list is copied. Monitor locks are reentrant,
    /// so the handler in TestServer can still add entries on this thread. Entries from other
    /// threads wait until the copy is taken.
    /// </summary>
    private static List<KeyValuePair<ImportMode, string>> Log(Action action)
    {
        lock (TestServer.Logged)
        {
            TestServer.Logged.Clear();
            action();
            return TestServer.Logged.ToList();
        }
    }

    [Fact]
    public void LoggerReachesHandlersByLevelOnceTheEngineHasStarted()
    {
        List<KeyValuePair<ImportMode, string>> seen = Log(() =>
        {
            // Levels 1 to 6 are logged, but only 3 to 6 come back, so levels 1 and 2 never reach
            // the handlers.
            for (int level = 1; level <= 6; level++)
            {
                ComponentFactory.Logger.Log((ImportMode)level, "level {0} of {1}", level, 6);
            }
        });

        Assert.Equal(new[] { 3, 4, 5, 6 }, seen.Select(entry => (int)entry.Key));
        Assert.Equal(new[] { "level 3 of 6", "level 4 of 6", "level 5 of 6", "level 6 of 6" }, seen.Select(entry => entry.Value));
        Assert.True(EngineState.IsInitialized);
        Assert.Equal("2008.06.0838", ComponentFactory.Version);
        // Once the engine has started, both reconfiguring it and adding a handler throw. This is
        // why TestServer adds its handler in a module initializer.
        Assert.Throws<RecoverException>(() => EngineState.Configure(new EngineState.EngineOptions()));
        Assert.Throws<RecoverException>(() => EngineState.LogMessage += (level, text) => { });
    }

    [Fact]
    public void UnknownLevelIsLoggedAsAnErrorAfterANote()
    {
        // Level 9 is not a known level. It gives two entries, both at Option5: first the note,
        // then the formatted message.
        List<KeyValuePair<ImportMode, string>> seen = Log(() => ComponentFactory.Logger.Log((ImportMode)9, "odd {0}", "text"));

        Assert.Equal(new[] { ImportMode.Option5, ImportMode.Option5 }, seen.Select(entry => entry.Key));
        Assert.Equal(new[] { "Unknown log level 9, assuming error", "odd text" }, seen.Select(entry => entry.Value));
    }

    [Fact]
    public void LinesAreAppendedToTheLogPath()
    {
        string path = Path.GetTempFileName();
        // Holding this lock keeps tests that use Log from running while the log path points at
        // this file.
        lock (TestServer.Logged)
        {
            EngineState.SetLogPath(path);
            try
            {
                ComponentFactory.Logger.LogWarning("disk {0} full", "C");
                // Debug output is not written to the file; only the warning line is expected.
                ComponentFactory.Logger.LogDebug("not kept");
            }
            finally
            {
                // The path is reset in finally so that a failure does not send later output to
                // this temp file.
                EngineState.SetLogPath(null);
            }
        }

        Assert.Equal(new[] { "disk C full" }, File.ReadAllLines(path));
    }

    [Fact]
    public unsafe void NativeMessagesKeepTheirLevel()
    {
        List<KeyValuePair<ImportMode, string>> seen = Log(() =>
        {
            // fixed pins the string so the char pointer stays valid during the call. The LogCode
            // level must arrive as the matching ImportMode.
            fixed (char* text = "page 7 torn")
            {
                EngineState.RaiseLogChars(LogCode.Option4, text);
            }
        });

        Assert.Equal(new KeyValuePair<ImportMode, string>(ImportMode.Option4, "page 7 torn"), Assert.Single(seen));
    }

    [Fact]
    public unsafe void EqualHalvesCompareEqualAndAnEmptyHandleSlotGivesNull()
    {
        // Each side holds eight 16-bit values. Only index 7 is set, and changing it alone is
        // enough to make HalfsEqual false.
        ushort* left = stackalloc ushort[8];
        ushort* right = stackalloc ushort[8];
        left[7] = right[7] = 5;
        Assert.True(Module1.HalfsEqual((HalfFloat*)left, (HalfFloat*)right));
        right[7] = 6;
        Assert.False(Module1.HalfsEqual((HalfFloat*)left, (HalfFloat*)right));
        Assert.Null(Module1.GetStoredValue());
    }
}
