/*
 * Shared fallback SynchronizationContext for threads without a current one; its Post runs
 * callbacks on the thread pool.
 */
namespace JaldeNia.Threading.Progress
{
    using System.Threading;

    internal static class ProgressStatics
    {
        #region Fields

        internal static readonly SynchronizationContext DefaultContext = new SynchronizationContext();
        #endregion
    }
}
