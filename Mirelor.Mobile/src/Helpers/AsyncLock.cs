using System;
using System.Threading.Tasks;
namespace Mirelor.Mobile.Helpers
{
    /// <summary>
    /// Async-compatible mutex.
    /// </summary>
    public class AsyncLock
    {
        /// <summary>
        /// The task returned from every call to Lock. 
        /// Because it's always the same, it is created once and reused.
        /// </summary>
        private readonly Task<Releaser> m_releaser;

        /// <summary>
        /// Semaphore used behind the scenes.
        /// </summary>
        private readonly AsyncSemaphore m_semaphore;

        /// <summary>
        /// Initializes the <see cref="AsyncLock"/>.
        /// </summary>
        public AsyncLock()
        {
            // A count of one lets a single holder in at a time. It is not reentrant: a nested
            // LockAsync while the lock is held waits on the same slot.
            m_semaphore = new AsyncSemaphore(1);
            m_releaser = Task.FromResult(new Releaser(this));
        }

        /// <summary>
        /// Asynchronously locks.
        /// </summary>
        /// <returns>Task with a Releaser used to dispose of the lock.</returns>
        public Task<Releaser> LockAsync()
        {
            // If the slot was free, the cached releaser task is returned and the uncontended path
            // allocates nothing new. Otherwise a continuation builds the releaser, with this
            // passed as state instead of captured.
            var wait = m_semaphore.WaitAsync();
            return wait.IsCompleted
                ? m_releaser
                : wait.ContinueWith((_, state) => new Releaser((AsyncLock)state),
                    this, System.Threading.CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>Lock releaser.</summary>
        public struct Releaser : IDisposable
        {
            /// <summary>
            /// Reference to the AsyncLock that created this instance; may be null.
            /// </summary>
            private readonly AsyncLock m_toRelease;

            /// <summary>
            /// Initializes the <see cref="Releaser"/>.
            /// </summary>
            /// <param name="toRelease">
            /// The AsyncLock to release; may be null.
            /// </param>
            internal Releaser(AsyncLock toRelease) { m_toRelease = toRelease; }
            /// <summary>
            /// Disposes this <see cref="Releaser"/>, releasing the lock.
            /// </summary>
            public void Dispose()
            {
                // A default Releaser holds null and releases nothing. Dispose each Releaser
                // exactly once, since a second Dispose releases a slot it does not hold.
                if (m_toRelease != null)
                    m_toRelease.m_semaphore.Release();
            }
        }
    }
}
