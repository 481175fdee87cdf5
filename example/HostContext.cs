// The editor host's main-thread SynchronizationContext: continuations posted to it run when the host pumps.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace BriraDor.Host
{
    /// <summary>
    /// Posted callbacks wait in a thread-safe queue and run only when the host calls RunOne, which
    /// is how awaits resuming on this context return to the host's thread.
    /// </summary>
    public sealed class HostContext : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> m_Queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int m_Operations;

        /// <summary>async void methods started on this context and not finished yet.</summary>
        public int Operations => Volatile.Read(ref m_Operations);
        public int Pending => m_Queue.Count;

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            // On the pumping thread the callback runs inline, since blocking there would deadlock
            // with nobody left to drain the queue.
            if (Current == this)
            {
                d(state);
                return;
            }
            // From any other thread the callback is queued and the caller blocks until the host
            // runs it; its exception is rethrown inside an AggregateException.
            using var done = new ManualResetEventSlim();
            Exception error = null;
            m_Queue.Add((s =>
            {
                try { d(s); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            }, state));
            done.Wait();
            if (error != null)
                throw new AggregateException(error);
        }

        public override void OperationStarted() => Interlocked.Increment(ref m_Operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref m_Operations);
        /// <summary>
        /// Copies are this same instance, so every captured context feeds one queue and one
        /// operation count.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// True means an item ran, even if it threw; its exceptions are logged and ExitGUIException
        /// is dropped.
        /// </summary>
        public bool RunOne(int timeoutMs)
        {
            if (!m_Queue.TryTake(out var item, timeoutMs))
                return false;
            try
            {
                item.callback(item.state);
            }
            catch (ExitGUIException) { }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }
    }
}
