using System;
using System.IO;
using System.Runtime.CompilerServices;

public sealed partial class ComponentFactory : IDisposable
{
    public sealed partial class LogWriter : IDisposable
    {
        public void LogDebug(string g, params object[] h)
        {
        }

        public void LogInfo(string g, params object[] h)
        {
        }

        public void LogNotice(string g, params object[] h)
        {
            Write(ImportMode.Option3, g, h);
        }

        public void LogWarning(string g, params object[] h)
        {
            Write(ImportMode.Option4, g, h);
        }

        public void LogError(string g, params object[] h)
        {
            Write(ImportMode.Option5, g, h);
        }

        public void LogFatal(string g, params object[] h)
        {
            Write(ImportMode.Option6, g, h);
        }

        /// <summary>
        /// Hands the finished text to the LogMessage handlers, and appends it to the log file when
        /// a log path is set.
        /// </summary>
        private static void Write(ImportMode level, string format, object[] args)
        {
            string text = string.Format(format, args);
            EngineState.RaiseLogMessage(level, text);
            string path = EngineState.GetLogPath();
            if (path != null)
            {
                File.AppendAllText(path, text + Environment.NewLine);
            }
        }

        public void Log(ImportMode g, string h, params object[] i)
        {
            // Levels 1 and 2 are dropped. Values outside 1 to 6 are logged as errors, preceded by
            // a note naming the unknown level.
            switch ((int)g)
            {
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    LogNotice(h, i);
                    break;
                case 4:
                    LogWarning(h, i);
                    break;
                case 5:
                    LogError(h, i);
                    break;
                case 6:
                    LogFatal(h, i);
                    break;
                default:
                    // The note is a preformatted string, so an empty argument array is passed.
                    object[] noArgs = new object[0];
                    LogError(string.Format("Unknown log level {0}, assuming error", g), noArgs);
                    LogError(h, i);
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
        /// Disposing any LogWriter shuts down the shared native engine, and so does finalizing one.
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

    private static IValueStore valueStore;

    private static ComponentFactory.LogWriter logger;

    public static LogReader CreateLoader(ConnectionManager g)
    {
        return new LogReader(g);
    }

    public static LogInstaller CreateInstaller(ConnectionManager g)
    {
        return new LogInstaller(g);
    }

    public static ProgressMonitor CreateMonitor(NativeResourceBase g)
    {
        return new ProgressMonitor(g);
    }

    public static DataSource CreateDataSource(ConnectionManager g, ConnectionSource[] h)
    {
        // Only CreateDataSource ensures initialization before it calls into the engine.
        EnsureInitialized();
        return DataSource.Create(g, h);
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
    /// The static constructor runs InitializeEngine once, on first use of ComponentFactory, after
    /// the logger exists.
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
