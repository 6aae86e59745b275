/*
 * Exposes product and licence details, read partly from fixed values and partly from a native
 * config block allocated for each reader. The numeric and date properties read ints and shorts at
 * fixed offsets in that block. UserName, Organization and IsRegistered return fields that nothing
 * in the class sets, so they stay null and false. Dispose frees the block and nulls the pointer.
 */
using System;
using System.Runtime.InteropServices;

public sealed class LogReader : IDisposable
{
    private ConnectionManager manager;

    private unsafe Config* config;

    private string userName;

    private string organization;

    private bool registered;

    /// <summary>
    /// The config block starts zeroed: nothing stores a licence in it.
    /// </summary>
    internal unsafe LogReader(ConnectionManager manager)
    {
        this.manager = manager;
        config = (Config*)Module1.AllocateMemory((uint)sizeof(Config));
    }

    private unsafe void FreeConfig()
    {
        Module1.FreeHeapBlock((void*)config);
        config = null;
    }

    public string ProductYear
    {
        get
        {
            return "2008";
        }
    }

    public unsafe int EditionCode
    {
        get
        {
            return *(int*)((nint)config + 1632);
        }
    }

    public unsafe int DaysRemaining
    {
        get
        {
            return *(int*)((nint)config + 324);
        }
    }

    public unsafe bool IsExpired
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            int num;
            // Reads the same int as DaysRemaining: a value of 5 gives false, while 0 or any
            // negative value gives true.
            if (*(int*)((nint)config + 324) > 0)
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            return num != 0;
        }
    }

    public string UserName
    {
        get
        {
            return userName;
        }
    }

    public string Organization
    {
        get
        {
            return organization;
        }
    }

    public bool IsRegistered
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return registered;
        }
    }

    public string ProductName
    {
        get
        {
            return "SelsaRen Recover";
        }
    }

    public unsafe DateTime ExpirationDate
    {
        get
        {
            Config* ptr = config;
            DateTime result = default(DateTime);
            // A day value of zero or less yields DateTime.MaxValue. Otherwise the shorts at
            // offsets 1636, 50 and 1628 go in as year, month and day, and an out-of-range value
            // makes DateTime throw ArgumentOutOfRangeException.
            if (*(short*)((nint)ptr + 1628) <= 0)
            {
                result = DateTime.MaxValue;
            }
            else
            {
                DateTime dateTime = new DateTime(*(short*)((nint)ptr + 1636), *(short*)((nint)ptr + 50), *(short*)((nint)ptr + 1628));
                result = dateTime;
            }
            return result;
        }
    }

    public unsafe DateTime MaintenanceDate
    {
        get
        {
            Config* ptr = config;
            DateTime result = default(DateTime);
            // Follows the same scheme as ExpirationDate, with the day at offset 1638, the month at
            // 590 and the year at 1618.
            if (*(short*)((nint)ptr + 1638) <= 0)
            {
                result = DateTime.MaxValue;
            }
            else
            {
                DateTime dateTime = new DateTime(*(short*)((nint)ptr + 1618), *(short*)((nint)ptr + 590), *(short*)((nint)ptr + 1638));
                result = dateTime;
            }
            return result;
        }
    }

    public int ProductId
    {
        get
        {
            return 300100681;
        }
    }

    private unsafe void DisposeCore([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Both paths free the block and null the pointer; the non-disposing path does it through
        // FreeConfig.
        if (disposing)
        {
            Module1.FreeHeapBlock((void*)config);
            config = null;
        }
        else
        {
            FreeConfig();
        }
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }
}
