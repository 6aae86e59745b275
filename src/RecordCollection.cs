/*
 * Holds a row's values keyed by column id in ascending id order, tied to the ReadOptions that
 * names those columns. Values are looked up by id directly or by name through ReadOptions, and
 * they enumerate in id order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class RecordCollection : BatchView, IDisposable
{
    private ReadOptions m_pSourcePageDir;
    private SortedDictionary<int, DbObjectBase> m_aHashtable;

    internal RecordCollection(ReadOptions table)
    {
        m_pSourcePageDir = table;
        m_aHashtable = new SortedDictionary<int, DbObjectBase>();
    }

    internal void Add(int columnId, DbObjectBase value)
    {
        // Throws ArgumentException when the column id has already been added.
        m_aHashtable.Add(columnId, value);
    }

    /// <summary>
    /// The value of the column of that name in the table; null where the table has none.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("Item")]
    public DbObjectBase this[string name]
    {
        get
        {
            // Each call scans all entries in id order and asks ReadOptions for every column name
            // until it finds an exact, case-sensitive match.
            foreach (KeyValuePair<int, DbObjectBase> pair in m_aHashtable)
            {
                if (m_pSourcePageDir.GetColumn(pair.Key).GetName() == name)
                    return pair.Value;
            }
            return null;
        }
    }

    public int Count
    {
        get { return m_aHashtable.Count; }
    }

    public IEnumerator GetEnumerator()
    {
        // Yields values only, ordered by column id; Keys gives the ids in the same order.
        return m_aHashtable.Values.GetEnumerator();
    }

    public SortedDictionary<int, DbObjectBase>.KeyCollection Keys
    {
        get { return m_aHashtable.Keys; }
    }

    public SortedDictionary<int, DbObjectBase>.ValueCollection Values
    {
        get { return m_aHashtable.Values; }
    }

    [System.Runtime.CompilerServices.IndexerName("Item")]
    public DbObjectBase this[int key]
    {
        get
        {
            // An absent id gives null rather than the dictionary's KeyNotFoundException.
            if (m_aHashtable.ContainsKey(key))
                return m_aHashtable[key];
            return null;
        }
    }

    public bool IsNotEmpty
    {
        get { return m_aHashtable.Count > 0; }
    }

    public ReadOptions SourcePageDir
    {
        get { return m_pSourcePageDir; }
    }

    protected void ReleaseResources(bool disposing)
    {
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }
}
