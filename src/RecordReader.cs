/*
 * Serves a table's rows through a data-reader interface, using two background threads started by
 * the constructor. The provider thread reads rows from the server into provider_cache. The
 * sequence thread turns each row into a RecordCollection keyed by column id and puts it on
 * sequence_cache. Read2, on the caller's thread, takes one collection per call and makes it the
 * current row. Each queue ends with a null marker written in a finally block, and an error on
 * either thread is kept in a field and rethrown by Read2 once the queues run dry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

public partial class RecordReader : DataReader
{
    private NativeResourceBase provider = null;
    private Thread provider_thread = null;
    private Thread sequence_thread = null;
    private bool sequence_complete = false;
    private RecordCollection sequence = null;
    /// <summary>
    /// Maps public ordinal to column id. It is built once in the constructor and only read
    /// afterwards, including by LazyBatch on the sequence thread.
    /// </summary>
    private SortedDictionary<int, int> ordinals = null;
    /// <summary>
    /// Maps column name to public ordinal; if two columns share a name, the later id's ordinal
    /// replaces the earlier one.
    /// </summary>
    private SortedDictionary<string, int> ordinals_by_name = null;
    private long provider_records = 0;
    private long sequence_records = 0;
    private Exception provider_exception = null;
    private readonly GuidSet provider_activity;
    private unsafe NativeBuffer3* native_buffer;
    private readonly GuidSet sequence_activity;
    private ReadOptions options;
    private Exception sequence_exception = null;
    private readonly GuidSet batch_activity;
    private readonly SwapQueue<NativeStructHandle> provider_cache;
    private readonly GuidSet cache_activity;
    private readonly SwapQueue<RecordCollection> sequence_cache;

    /// <summary>
    /// How many records each of the two queues holds before its writer waits.
    /// </summary>
    private const int QueueCapacity = 1024;

    /// <summary>
    /// Public ordinals follow the table's columns in column id order.
    /// </summary>
    internal RecordReader( DataSource source, ReadOptions table )
    {
        provider = source;
        options = table;
        ordinals = new SortedDictionary<int, int>();
        ordinals_by_name = new SortedDictionary<string, int>();
        // The cast requires the options to be a ColumnSet. Sorting fixes the ordinals: ids 9, 2, 5
        // become ordinals 0→2, 1→5, 2→9.
        List<int> columnIds = new List<int>( ( ( ColumnSet ) table ).ColumnIds );
        columnIds.Sort();
        foreach ( int columnId in columnIds )
        {
            ordinals_by_name[ table.GetColumn( columnId ).GetName() ] = ordinals.Count;
            ordinals.Add( ordinals.Count, columnId );
        }
        provider_activity = new GuidSet();
        sequence_activity = new GuidSet();
        batch_activity = new GuidSet();
        cache_activity = new GuidSet();
        provider_cache = new SwapQueue<NativeStructHandle>( QueueCapacity );
        sequence_cache = new SwapQueue<RecordCollection>( QueueCapacity );
        // Started last, so the dictionaries, queues and options are in place before either thread
        // reads them.
        StartThreads();
    }

    /// <summary>
    /// Provider thread: queues the table's rows from the server, reporting progress to the data
    /// source's monitors after each, until the rows end or a monitor asks to cancel; then a null.
    /// </summary>
    private void ReadProvider()
    {
        try
        {
            DataSource source = ( DataSource ) provider;
            ColumnSet table = ( ColumnSet ) options;
            // Position of this table's database among the source's databases, reported with
            // progress. No match gives -1, which the uint cast turns into 4294967295.
            uint sourceOrdinal = ( uint ) Array.FindIndex( source.Sources, s => s.Database == table.Database );
            ulong total = source.GetRowCount( table );
            ulong rows = 0;
            foreach ( object[] row in source.Connection.Server.Rows( table.Database, table.ObjectId ) )
            {
                // A false result from Enqueue ends the loop without counting the row.
                if ( !provider_cache.Enqueue( new NativeStructHandle( row ) ) )
                {
                    break;
                }
                rows++;
                // Fraction done is rows over total, so 250 of 1000 gives 0.25; a total of 0
                // reports 1.0 rather than dividing by zero. A true result from ReportProgress
                // stops reading.
                if ( source.ReportProgress( total == 0 ? 1.0 : ( double ) rows / total, rows, sourceOrdinal ) )
                {
                    break;
                }
            }
        }
        catch ( Exception ex )
        {
            provider_exception = ex;
        }
        finally
        {
            // Runs on normal end, break and exception alike, so the sequence thread's loop always
            // reaches its null.
            provider_cache.Enqueue( null );
        }
    }

    /// <summary>
    /// Sequence thread: turns each queued record into a batch, then queues a null. After an error
    /// the provider's queue is still read to its end, so the provider can finish.
    /// </summary>
    private void ReadSequence()
    {
        NativeStructHandle record;
        try
        {
            while ( ( record = provider_cache.Dequeue() ) != null )
            {
                // Disposing the batch disposes the record's handle once its RecordCollection has
                // been queued.
                using ( LazyBatch batch = new LazyBatch( this, record ) )
                {
                    sequence_cache.Enqueue( batch.GetBatch() );
                }
            }
        }
        catch ( Exception ex )
        {
            sequence_exception = ex;
            // Draining disposes the remaining handles and frees space in the bounded queue. A
            // provider waiting on a full queue can then reach its finally and queue the null that
            // ends this loop.
            while ( ( record = provider_cache.Dequeue() ) != null )
            {
                record.Dispose();
            }
        }
        finally
        {
            // Lets Read2 see the end of the data even after an error.
            sequence_cache.Enqueue( null );
        }
    }

    private unsafe void FinalizeBuffer()
    {
        NativeBuffer3* pValue = native_buffer;
        if ( pValue != null )
        {
            Module1.DestroyBuffer3( pValue );
            Module1.DeleteNative( ( void* ) pValue );
            native_buffer = null;
        }
    }

    private unsafe void DisposeBuffer()
    {
        NativeBuffer3* pValue = native_buffer;
        if ( pValue != null )
        {
            Module1.DestroyBuffer3( pValue );
            Module1.DeleteNative( ( void* ) pValue );
            native_buffer = null;
        }
    }

    public virtual BatchView CurrentBatch
    {
        get
        {
            return sequence;
        }
    }

    public ReadOptions Options
    {
        get
        {
            return options;
        }
    }

    [IndexerName( "Item" )]
    public virtual object this[ String aspName ]
    {
        get
        {
            // Valid only after Read2 has returned true; before that, and after the end, sequence
            // is null. The as-cast gives null for a value that is not a DbValue.
            return sequence[ aspName ] as DbValue;
        }
    }

    [IndexerName( "Item" )]
    public virtual object this[ int anIndex ]
    {
        get
        {
            // The ordinal is mapped to a column id first: with ordinals 0→2 and 1→5, index 1 reads
            // column 5.
            return sequence[ MapOrdinal( anIndex ) ] as DbValue;
        }
    }

    public virtual String GetName( int anIndex )
    {
        return options.GetColumn( MapOrdinal( anIndex ) ).GetName();
    }

    public virtual String GetDataTypeName( int anIndex )
    {
        throw new NotSupportedException();
    }

    public virtual Type GetFieldType( int anIndex )
    {
        throw new NotSupportedException();
    }

    public virtual Object GetValue( int anIndex )
    {
        throw new NotSupportedException();
    }

    public virtual Int32 GetOrdinal( String aspName )
    {
        if ( ordinals_by_name.ContainsKey( aspName ) )
        {
            return ordinals_by_name[ aspName ];
        }

        throw new IndexOutOfRangeException( String.Format( "Column {0} doesn't exist.", aspName ) );
    }

    public virtual Int64 GetBytes( int aColumn, long aStart, byte[] aBuffer, Int32 anIndex, Int32 aLength )
    {
        // The column's value must be SqlBytes; Read copies up to aLength bytes from offset aStart
        // into aBuffer at anIndex and returns the count.
        return ( ( SqlBytes ) ( sequence[ MapOrdinal( aColumn ) ] as DbValue ).GetValue() ).Read( aStart, aBuffer, anIndex, aLength );
    }

    [return: MarshalAs( UnmanagedType.U2 )]
    public virtual Char GetChar( Int32 aColumn )
    {
        throw new NotSupportedException();
    }

    public virtual Int64 GetChars( Int32 aColumn, Int64 aStart, Char[] aBuffer, Int32 anIndex, Int32 aLength )
    {
        throw new NotSupportedException();
    }

    public virtual IDataReader GetData( Int32 anIndex )
    {
        return null;
    }

    public virtual Int32 Depth
    {
        get
        {
            return 0;
        }
    }

    public virtual Boolean IsClosed
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            // True after Close, or after Read2 has seen the end of the data; Close sets only this
            // flag.
            return sequence_complete;
        }
    }

    public virtual Int32 RecordsAffected
    {
        get
        {
            return -1;
        }
    }

    public virtual void Close()
    {
        sequence_complete = true;
    }

    public virtual DataTable GetSchemaTable()
    {
        return null;
    }

    [ return: MarshalAs( UnmanagedType.U1 ) ]
    public virtual bool NextResult()
    {
        return false;
    }

    /// <summary>
    /// Returns the next batch queued by the sequence thread; a null dequeue means production has
    /// finished, and later calls return false.
    /// </summary>
    [ return: MarshalAs( UnmanagedType.U1 ) ]
    public virtual bool Read2()
    {
        // Both threads are cleared once the end has been seen, so every later call returns false
        // at once.
        if ( sequence_thread == null )
        {
            return false;
        }
        // Waits for the sequence thread when the queue is empty; null is the end marker that
        // thread writes last.
        RecordCollection result = sequence_cache.Dequeue();

        if ( result != null )
        {
            sequence = result;
            return true;
        }

        MonitorLock guard = new MonitorLock( provider_cache );
        try
        {
            // Cleared before any rethrow, so a stored error is thrown by one call only and later
            // calls return false.
            provider_thread = null;
            sequence_thread = null;

            // The provider's error is checked first, so when both threads failed, the sequence
            // thread's error is not reported.
            Exception production_exception = provider_exception;
            if ( production_exception != null )
            {
                throw production_exception;
            }

            production_exception = sequence_exception;
            if ( production_exception != null )
            {
                throw production_exception;
            }

            sequence = null;
            sequence_complete = true;
        }
        finally
        {
            ( ( IDisposable ) guard ).Dispose();
        }

        return false;
    }

    private DbValue GetColumnValue( string aspName )
    {
        return sequence[ aspName ] as DbValue;
    }

    private DbValue GetColumnValue( int anIndex )
    {
        return sequence[ MapOrdinal( anIndex ) ] as DbValue;
    }

    private unsafe NativeCount* GetCount()
    {
        NativeBuffer3* pValue = native_buffer;
        int num;

        if ( pValue == null )
        {
            num = 0;
        }
        else
        {
            // Reads the first int stored in the buffer and reinterprets that number as a pointer;
            // with no buffer the result is a null pointer.
            num = *( int* ) pValue;
        }

        return ( NativeCount* ) num;
    }

    private int MapOrdinal( int anIndex )
    {
        // Ordinals run from 0 to the column count minus one, so with three columns index 3 throws.
        if ( ordinals.ContainsKey( anIndex ) )
        {
            return ordinals[ anIndex ];
        }

        throw new IndexOutOfRangeException( String.Format( "Column {0} is out of range.", anIndex ) );
    }

    private static void ProviderThreadProc( Object obj )
    {
        ( obj as RecordReader ).ReadProvider();
    }

    private static void SequenceThreadProc( Object obj )
    {
        ( obj as RecordReader ).ReadSequence();
    }

    private void StartThreads()
    {
        provider_thread = new Thread( new ParameterizedThreadStart( ProviderThreadProc ) );
        provider_thread.Start( this );
        sequence_thread = new Thread( new ParameterizedThreadStart( SequenceThreadProc ) );
        sequence_thread.Start( this );
    }

    private void CountProviderRecord()
    {
        // Interlocked keeps the count exact if several threads increment it at once.
        System.Threading.Interlocked.Increment( ref provider_records );
    }

    private void CountSequenceRecord()
    {
        System.Threading.Interlocked.Increment( ref sequence_records );
    }

    protected virtual void Dispose4( [ MarshalAs( UnmanagedType.U1 ) ] Boolean disposing )
    {
        // The managed queues are disposed only on this path. The nested finally blocks make each
        // of the three releases run even if an earlier one throws.
        if ( disposing )
        {
            try
            {
                DisposeBuffer();
            }
            finally
            {
                try
                {
                    ( ( IDisposable ) sequence_cache ).Dispose();
                }
                finally
                {
                    ( ( IDisposable ) provider_cache ).Dispose();
                }
            }
        }
        else
        {
            // On the finalizer path only the native buffer is freed.
            FinalizeBuffer();
        }
    }

    public void Dispose()
    {
        Dispose4( true );
        GC.SuppressFinalize( this );
    }

    private partial class LazyBatch : IDisposable
    {
        private RecordReader reader = null;
        private RecordCollection batch = null;
        private readonly GuidSet activity;
        private readonly NativeStructHandle handle;
        private ReadOptions options;
        private Exception exception = null;

        internal LazyBatch( RecordReader reader, NativeStructHandle handle )
        {
            this.reader = reader;
            this.handle = handle;
            options = reader.options;
            activity = new GuidSet();
        }

        /// <summary>
        /// One row: each column id to its value, taken from the row in ordinal order.
        /// </summary>
        private void Load()
        {
            object[] row = handle.Row;
            RecordCollection records = new RecordCollection( options );
            foreach ( KeyValuePair<int, int> pair in reader.ordinals )
            {
                // Row position equals public ordinal, and the value is stored under the column id.
                // With ordinals 0→2 and 1→5, row[0] goes to column 2 and row[1] to column 5, so
                // the row needs at least as many items as there are ordinals.
                records.Add( pair.Value, new DbValue( options.GetColumn( pair.Value ), records, row[ pair.Key ] ) );
            }
            batch = records;
        }

        public RecordCollection GetBatch()
        {
            // A batch already loaded by TryLoad is counted in provider_records; a load done here
            // is counted in sequence_records instead.
            if ( batch != null )
            {
                reader.CountProviderRecord();
                return batch;
            }

            // A failure kept by TryLoad is rethrown here rather than retried.
            Exception error = exception;
            if ( error != null )
            {
                throw error;
            }

            Load();
            reader.CountSequenceRecord();
            return batch;
        }

        /// <summary>
        /// Catches any load error and stores it for GetBatch to raise, so the exception does not
        /// escape this method.
        /// </summary>
        public void TryLoad()
        {
            if ( batch == null )
            {
                try
                {
                    Load();
                }
                catch ( Exception ex )
                {
                    exception = ex;
                }
            }
        }

        /// <summary>
        /// Takes an object so it can serve as a callback with one object argument; that argument
        /// must be a LazyBatch.
        /// </summary>
        public static void LoadWorker( Object obj )
        {
            ( obj as RecordReader.LazyBatch ).TryLoad();
        }

        protected virtual void Dispose5( [ MarshalAs( UnmanagedType.U1 ) ] Boolean disposing )
        {
            if ( disposing )
            {
                ( ( IDisposable ) handle ).Dispose();
            }
        }

        public void Dispose()
        {
            Dispose5( true );
            GC.SuppressFinalize( this );
        }
    }
}
