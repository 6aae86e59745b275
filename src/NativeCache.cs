/*
 * Owns a pointer to a native cache core and frees it through Module1.DestroyCacheCore and then
 * DeleteObject. Dispose and the finalization path both run the same release steps, skipping them
 * when the pointer is null.
 */
using System;
using System.Runtime.CompilerServices;

internal class NativeCache : IDisposable
{
    private unsafe NativeCacheCore* cacheCore;

    protected virtual unsafe void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            NativeCacheCore* core = cacheCore;
            if (core != null)
            {
                Module1.DestroyCacheCore(core);
                Module1.DeleteObject(core);
            }
        }
        else
        {
            ReleaseNative();
        }
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    private unsafe void ReleaseNative()
    {
        NativeCacheCore* core = cacheCore;
        if (core != null)
        {
            Module1.DestroyCacheCore(core);
            Module1.DeleteObject(core);
        }
    }
}
