using System;
using System.Collections;
using System.Collections.Generic;

public sealed class RecordCollection : BatchView, IDisposable
{
    private ReadOptions m_pSourcePageDir;
    private SortedDictionary<int, DbObjectBase> m_aHashtable;

    public int Count
    {
        get { return m_aHashtable.Count; }
    }

    public IEnumerator GetEnumerator()
    {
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
