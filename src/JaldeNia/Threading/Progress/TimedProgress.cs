/*
 * Buffers reported progress values in a queue and delivers them on a timer. Report only enqueues.
 * Each tick drains the queue, posting every value, in the order it was reported, to the
 * SynchronizationContext captured at construction, where the handler runs and then
 * ProgressChanged. Delivery therefore lags the report by up to one polling interval.
 */
namespace JaldeNia.Threading.Progress
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    internal class TimedProgress<T> : IProgress<T> where T : class, IProgressInfo
    {
        #region Fields
        private readonly SynchronizationContext m_synchronizationContext;
        private readonly Action<T> m_handler;
        private readonly SendOrPostCallback m_invokeHandlers;

        private Timer _timer;
        private Queue<T> _progressInfoQueue;
        #endregion

        internal event ProgressChangedEventHandler<T> ProgressChanged;

        public TimedProgress(TimeSpan pollingInterval)
        {
            // Captured once, so handlers run on the constructing thread's context, or on the
            // thread pool through the shared fallback.
            m_synchronizationContext = SynchronizationContext.Current ?? ProgressStatics.DefaultContext;
            m_invokeHandlers = InvokeHandlers;

            _progressInfoQueue = new Queue<T>();
            // First tick comes one interval after construction; ticks run on thread-pool threads.
            // The timer holds this object only weakly, so a dropped one is still finalized and
            // its finalizer stops the timer.
            _timer = new Timer(TimerCallback, new WeakReference(this), pollingInterval, pollingInterval);
        }

        /// <summary>
        /// Stops the timer when the object is collected; the weak reference passed to the timer
        /// lets that happen.
        /// </summary>
        ~TimedProgress()
        {
            if (_timer != null)
            {
                _timer.Dispose();
            }
        }

        /// <summary>
        /// The handler is required here; the single-argument constructor relies on ProgressChanged
        /// subscribers alone.
        /// </summary>
        public TimedProgress(TimeSpan pollingInterval, Action<T> handler) : this(pollingInterval)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            m_handler = handler;
        }

        void IProgress<T>.Report(T value)
        {
            OnReport(value);
        }

        /// <summary>
        /// Locked because Report may come from any thread while a timer tick is draining the queue.
        /// </summary>
        protected virtual void OnReport(T value)
        {
            lock (_progressInfoQueue)
            {
                _progressInfoQueue.Enqueue(value);
            }
        }

        private static void TimerCallback(object state)
        {
            var progress = (TimedProgress<T>)((WeakReference)state).Target;
            if (progress != null)
            {
                progress.ProcessUpdate();
            }
        }

        /// <summary>
        /// The unlocked Count check is only a quick exit. With no handler and no subscribers,
        /// values stay queued until a subscriber appears.
        /// </summary>
        private void ProcessUpdate()
        {
            if (_progressInfoQueue.Count == 0)
            {
                return;
            }

            var handler = m_handler;
            var changedEvent = ProgressChanged;

            if (handler != null || changedEvent != null)
            {
                lock (_progressInfoQueue)
                {
                    while (_progressInfoQueue.Count > 0)
                    {
                        T args = _progressInfoQueue.Dequeue();
                        // Post does not wait for the handlers, so the lock is held only while the
                        // posts are queued.
                        m_synchronizationContext.Post(m_invokeHandlers, args);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the captured context, calling the handler first and then the event's subscribers
        /// with the same value.
        /// </summary>
        private void InvokeHandlers(object state)
        {
            var progressInfo = (T)state;
            var handler = m_handler;
            var changedEvent = ProgressChanged;

            if (handler != null)
            {
                handler(progressInfo);
            }

            if (changedEvent != null)
            {
                changedEvent(this, progressInfo);
            }
        }
    }
}
