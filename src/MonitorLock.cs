/*
 * Scoped wrapper over Monitor on a caller-supplied object that records whether this instance holds
 * the lock. Repeated Enter or Exit calls do nothing, and Dispose releases only a lock actually
 * held. The one-argument constructor blocks until it enters, so a using block becomes a lock scope
 * that also offers Wait and Pulse.
 */
using System;
using System.Diagnostics;
using System.Threading;

internal class MonitorLock : IDisposable
{
    private object syncRoot;
    private LockState state;

    public MonitorLock(object syncRoot, LockState initialState)
    {
        this.syncRoot = syncRoot;
        // Starting from Unlocked lets ChangeState enter for Locked or Trying and return at once
        // for Unlocked.
        state = LockState.Unlocked;
        ChangeState(initialState);
    }

    public MonitorLock(object syncRoot)
    {
        this.syncRoot = syncRoot;
        state = LockState.Unlocked;
        Enter();
    }

    public LockState State
    {
        get { return state; }
    }

    /// <summary>
    /// Monitor.Wait releases the lock, blocks until pulsed, and re-enters before returning; it
    /// throws if the calling thread does not hold the lock.
    /// </summary>
    public bool Wait()
    {
        return Monitor.Wait(syncRoot);
    }

    public void Pulse()
    {
        Monitor.Pulse(syncRoot);
    }

    public void PulseAll()
    {
        Monitor.PulseAll(syncRoot);
    }

    public void Enter()
    {
        if (state != LockState.Locked)
        {
            Debug.Assert(state != LockState.Trying);
            Monitor.Enter(syncRoot);
            state = LockState.Locked;
        }
    }

    /// <summary>
    /// Never blocks; on failure the state stays Unlocked, so a later Exit or Dispose does nothing.
    /// </summary>
    public void TryAcquire()
    {
        if (state != LockState.Locked)
        {
            if (Monitor.TryEnter(syncRoot))
            {
                state = LockState.Locked;
            }
            else
            {
                state = LockState.Unlocked;
            }
        }
    }

    public void Exit()
    {
        if (state != LockState.Unlocked)
        {
            Debug.Assert(state != LockState.Trying);
            Monitor.Exit(syncRoot);
            state = LockState.Unlocked;
        }
    }

    private void ChangeState(LockState target)
    {
        if (target == state)
        {
            return;
        }
        Debug.Assert(state != LockState.Trying);
        switch (target)
        {
            case LockState.Locked:
                Monitor.Enter(syncRoot);
                state = LockState.Locked;
                break;
            // Trying is only a request: the state ends as Locked or Unlocked and is never stored
            // as Trying, so the asserts hold.
            case LockState.Trying:
                if (Monitor.TryEnter(syncRoot))
                {
                    state = LockState.Locked;
                }
                else
                {
                    state = LockState.Unlocked;
                }
                break;
            case LockState.Unlocked:
                Monitor.Exit(syncRoot);
                state = LockState.Unlocked;
                break;
        }
    }

    protected virtual void ReleaseResources(bool disposing)
    {
        if (disposing)
        {
            Exit();
        }
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    public enum LockState : int
    {
        Unlocked = 2,
        Trying = 1,
        Locked = 0,
    }
}
