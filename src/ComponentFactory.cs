/*
 * A static factory that builds loaders, installers, progress monitors and data sources, and holds
 * the shared logger and value store. Its static constructor runs before any member is first used
 * and marks the engine initialized, so EngineState options and log handlers must be set up before
 * this class is touched. The nested LogWriter formats a message once, raises it to the EngineState
 * log handlers, and appends it to the log file when a path is set. Disposing the logger shuts down
 * the native module for the whole process.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

public sealed partial class ComponentFactory : IDisposable
{
    public sealed partial class LogWriter : IDisposable
    {
        /// <summary>
        /// Debug messages are discarded: neither the handlers nor the log file see them.
        /// </summary>
        public void LogDebug(string format, params object[] args)
        {
        }

        /// <summary>
        /// Info messages are discarded in the same way as debug messages.
        /// </summary>
        public void LogInfo(string format, params object[] args)
        {
        }

        public void LogNotice(string format, params object[] args)
        {
            Write(ImportMode.Option3, format, args);
        }

        public void LogWarning(string format, params object[] args)
        {
            Write(ImportMode.Option4, format, args);
        }

        public void LogError(string format, params object[] args)
        {
            Write(ImportMode.Option5, format, args);
        }

        public void LogFatal(string format, params object[] args)
        {
            Write(ImportMode.Option6, format, args);
        }

        /// <summary>
        /// Hands the finished text to the LogMessage handlers, and appends it to the log file when
        /// a log path is set.
        /// </summary>
        private static void Write(ImportMode level, string format, object[] args)
        {
            // A placeholder with no matching argument makes string.Format throw before anything is
            // raised or written.
            string text = string.Format(format, args);
            EngineState.RaiseLogMessage(level, text);
            string path = EngineState.GetLogPath();
            // With no log path set, the message reaches only the LogMessage handlers.
            if (path != null)
            {
                // Each message opens, appends to and closes the file; File.AppendAllText creates
                // the file if it is absent.
                File.AppendAllText(path, text + Environment.NewLine);
            }
        }

        public void Log(ImportMode level, string format, params object[] args)
        {
            // Levels 1 and 2 are dropped, and 3 to 6 go to the method of matching rank. Any other
            // value is written as an error twice: first a note naming the level, then the message.
            // For example, level 9 gives "Unknown log level 9, assuming error" followed by the
            // message itself.
            switch ((int)level)
            {
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    LogNotice(format, args);
                    break;
                case 4:
                    LogWarning(format, args);
                    break;
                case 5:
                    LogError(format, args);
                    break;
                case 6:
                    LogFatal(format, args);
                    break;
                default:
                    // The note is already formatted, and it passes through string.Format again in
                    // Write with this empty argument array.
                    object[] noArgs = new object[0];
                    LogError(string.Format("Unknown log level {0}, assuming error", level), noArgs);
                    LogError(format, args);
                    break;
            }
        }

        internal LogWriter()
        {
        }

        private void ReleaseFactory()
        {
            ComponentFactory.Shutdown();
        }

        /// <summary>
        /// Both branches end in ComponentFactory.Shutdown, so disposing the shared logger shuts
        /// down the native module for every user of the factory.
        /// </summary>
        protected void DisposeCore(bool disposing)
        {
            if (disposing)
            {
                ComponentFactory.Shutdown();
            }
            else
            {
                ReleaseFactory();
            }
        }

        public void Dispose()
        {
            DisposeCore(true);
            GC.SuppressFinalize(this);
        }
    }

    private static object syncRoot;

    /// <summary>
    /// Stays null until a caller assigns ValueStore.
    /// </summary>
    private static IValueStore valueStore;

    private static ComponentFactory.LogWriter logger;

    public static LogReader CreateLoader(ConnectionManager manager)
    {
        return new LogReader(manager);
    }

    public static LogInstaller CreateInstaller(ConnectionManager manager)
    {
        return new LogInstaller(manager);
    }

    public static ProgressMonitor CreateMonitor(NativeResourceBase resource)
    {
        return new ProgressMonitor(resource);
    }

    public static DataSource CreateDataSource(ConnectionManager manager, ConnectionSource[] sources)
    {
        // EnsureInitialized does no work here; reaching this line has already run the static
        // constructor.
        EnsureInitialized();
        return DataSource.Create(manager, sources);
    }

    public static ComponentFactory.LogWriter Logger
    {
        get { return logger; }
    }

    public static string Version
    {
        get { return "2008.06.0838"; }
    }

    public static IValueStore ValueStore
    {
        get { return valueStore; }
        set { valueStore = value; }
    }

    internal static void EnsureInitialized()
    {
    }

    internal static void Shutdown()
    {
        Module1.ShutdownNative();
    }

    /// <summary>
    /// If MarkInitialized throws because the engine is already initialized, the type initializer
    /// fails, and every later use of ComponentFactory throws TypeInitializationException.
    /// </summary>
    static ComponentFactory()
    {
        syncRoot = new object();
        valueStore = null;
        logger = new ComponentFactory.LogWriter();
        InitializeEngine();
    }

    /// <summary>
    /// Starts the engine; after this, options and log handlers can no longer change.
    /// </summary>
    private static void InitializeEngine()
    {
        EngineState.MarkInitialized();
    }

    /// <summary>
    /// Private, so ComponentFactory is never instantiated outside its own members.
    /// </summary>
    private ComponentFactory()
    {
    }

    protected void DisposeCore(bool disposing)
    {
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }
}
