using System;

namespace JaldeNia.Progress
{
    /// <summary>
    /// Counts from 0 up to Total and fires ProgressChanged after at least NotificationSize units of
    /// change, and always on reaching Total.
    /// </summary>
    internal class SimpleProgress : ISimpleProgress
    {
        #region Protected fields

        protected int _value;

        protected int _previousFiredValue;

        protected int _notificationSize;

        private int _total;

        #endregion

        #region Constructor

        public SimpleProgress()
        {
            _notificationSize = 1;
        }

        public SimpleProgress(int total) : this()
        {
            if (total < 0)
                throw new ArgumentOutOfRangeException("total");
            _total = total;
        }

        #endregion

        #region Public event

        /// <summary>
        /// Occurs when value of progress changes
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged; 

        #endregion

        #region Protected methods

        /// <summary>
        /// Fires OnProgressChanged event with the specified event argument
        /// </summary>
        /// <param name="e">Event argument</param>
        protected virtual void OnProgressChanged(ProgressEventArgs e)
        {
            var h = ProgressChanged;
            if (h != null)
                h(this, e);
        }

        #endregion

        #region ISimpleProgress Members

        /// <summary>
        /// Gets current progress value
        /// </summary>
        public virtual int Value { get { return _value; } private set { _value = value; } }

        /// <summary>
        /// Gets the maximum progress value
        /// </summary>
        public virtual int Total
        {
            get {
                return _total;
            }
            set {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                _total = value;
            }
        }

        /// <summary>
        /// Gets or sets minimum change of value, which generates ProgressChanged event
        /// </summary>
        public virtual int NotificationSize
        {
            get { return _notificationSize; }
            set
            {
                // Values below 1 are clamped to 1 rather than rejected.
                if (value < 1)
                    value = 1;
                _notificationSize = value;
            }
        }

        /// <summary>
        /// Sets the NotificationSize as a percent of total value
        /// </summary>
        /// <param name="percent"></param>
        public virtual void SetNotificationSizePercent(double percent)
        {
            if (_total <= 0)
                return;

            // For example, a total of 250 at 10% gives 25. The result is clamped to the range 1 to
            // total.
            int newSize = Convert.ToInt32(_total / 100.0 * percent);
            if (newSize < 1)
                newSize = 1;
            else if (newSize > _total)
                newSize = _total;
            NotificationSize = newSize;
        }

        /// <summary>
        /// Returns percent of value to maximum
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Percent - int value in range 0-100</returns>
        public virtual int GetTotalPercentInt(int value)
        {
            if (value < 0)
                throw new ArgumentOutOfRangeException("value");
            if (_total <= 0)
                return 0;
            // A value beyond total is capped at 100%. Otherwise the result is rounded, e.g. 2 of 3
            // gives 67.
            if (_total < value)
                return 100;
            return Convert.ToInt32(value * 100d / _total);
        }

        /// <summary>
        /// Returns percent of value to maximum
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Percent - double value in range 0-1</returns>
        public virtual double GetTotalPercentDouble(int value)
        {
            if (value < 0)
                throw new ArgumentOutOfRangeException("value");
            if (_total <= 0)
                return 0;
            if (_total < value)
                return 1;
            return (double)value/_total;
        }

        /// <summary>
        /// Increments the progress value by 1
        /// </summary>
        public virtual void Increment()
        {
            // Stops at Total, so the value never exceeds it.
            if (_value >= _total)
                return;
            ++_value;
            // Reaching Total always fires, even if the step is smaller than NotificationSize.
            if (_value == _total || (_value - _previousFiredValue) >= _notificationSize)
            {
                OnProgressChanged(new ProgressEventArgs(_value));
                _previousFiredValue = _value;
            }
        }

        /// <summary>
        /// Increments the progress value up to specified position
        /// </summary>
        /// <param name="newValue">New value, should be greater than current, otherwise nothing will happen</param>
        public virtual void IncrementUpTo(int newValue)
        {
            if (newValue <= _value)
                return;
            // A target at or beyond Total is capped to Total and fires once. Later calls fire
            // nothing more.
            if (newValue < _total)
            {
                _value = newValue;
                // _value cannot equal _total in this branch, so only the NotificationSize gap
                // decides whether to fire.
                if (_value != _total && (_value - _previousFiredValue) < _notificationSize)
                    return;
            }
            else
            {
                _value = _total;
                if (_previousFiredValue >= _total)
                    return;
            }
            OnProgressChanged(new ProgressEventArgs(_value));
            _previousFiredValue = _value;
        }

        /// <summary>
        /// Increments the current value to the total end position
        /// </summary>
        public virtual void IncrementToEnd()
        {
            IncrementUpTo(_total);
        }

        /// <summary>
        /// Incremnts the value by specified amount
        /// </summary>
        /// <param name="incrementSize">Increment size</param>
        public virtual void IncrementBy(int incrementSize)
        {
            // A negative or zero increment has no effect, because IncrementUpTo ignores values
            // that are not larger.
            IncrementUpTo(_value + incrementSize);
        } 
        #endregion
    }
}
