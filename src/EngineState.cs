/*
 * Process-wide engine settings: options, log file path and log handlers, all guarded by one lock.
 * MarkInitialized sets a flag that never resets. After that point, Configure and adding a
 * LogMessage handler throw, while SetLogPath and removing handlers still work. Messages reach the
 * handlers through RaiseLogMessage, and the logger reads the file path through GetLogPath.
 */
using System;
using System.Runtime.CompilerServices;

public sealed class EngineState
{
    public sealed class EngineOptions
    {
        public bool IsEnabled;

        public string LogFilePath;

        public string ConnectionString;

        public uint TimeoutSeconds;

        public ushort Port;
    }

    public delegate void LogHandler(ImportMode level, string message);

    private static object syncRoot = new object();

    private static bool initialized = false;

    private static EngineState.EngineOptions options = null;

    private static string logPath = null;

    private static EngineState.LogHandler logHandler = null;

    public static void Configure(EngineState.EngineOptions options)
    {
        using (new MonitorLock(syncRoot))
        {
            if (initialized)
            {
                throw new RecoverException("SelsaRen Recover engine is already initialized for this process.");
            }
            // Only the reference is kept, so later changes to the object's fields show through
            // GetOptions.
            EngineState.options = options;
        }
    }

    /// <summary>
    /// Unlike Configure, this may be called after initialization.
    /// </summary>
    public static void SetLogPath(string path)
    {
        using (new MonitorLock(syncRoot))
        {
            logPath = path;
        }
    }

    public static bool IsInitialized
    {
        // Read without taking the lock.
        get { return initialized; }
    }

    public static event EngineState.LogHandler LogMessage
    {
        add
        {
            using (new MonitorLock(syncRoot))
            {
                if (initialized)
                {
                    throw new RecoverException("SelsaRen Recover engine is already initialized for this process.");
                }
                logHandler = (LogHandler)Delegate.Combine(logHandler, value);
            }
        }
        // Removal is allowed at any time, including after initialization.
        remove
        {
            using (new MonitorLock(syncRoot))
            {
                logHandler = (LogHandler)Delegate.Remove(logHandler, value);
            }
        }
    }

    [SpecialName]
    public static void RaiseLogMessage(ImportMode level, string message)
    {
        // Handlers run while the lock is held, so other threads logging or changing handlers wait
        // until the handlers return.
        using (new MonitorLock(syncRoot))
        {
            if (logHandler != null)
            {
                logHandler(level, message);
            }
        }
    }

    internal static void EnsureNotInitialized()
    {
        // Checks the flag without taking the lock.
        if (initialized)
        {
            throw new RecoverException("SelsaRen Recover engine is already initialized for this process.");
        }
    }

    internal static void MarkInitialized()
    {
        using (new MonitorLock(syncRoot))
        {
            // A second call throws, so initialization happens exactly once per process.
            if (initialized)
            {
                throw new RecoverException("SelsaRen Recover engine is already initialized for this process.");
            }
            initialized = true;
        }
    }

    internal static unsafe void RaiseLogChars(LogCode code, char* text)
    {
        // Skips building the string when no handler is attached. LogCode is converted to
        // ImportMode by its numeric value.
        if (logHandler != null)
        {
            RaiseLogMessage((ImportMode)code, new string(text));
        }
    }

    internal static EngineState.EngineOptions GetOptions()
    {
        return options;
    }

    internal static string GetLogPath()
    {
        return logPath;
    }

    internal static bool HasLogHandlers
    {
        get { return logHandler != null; }
    }
}
