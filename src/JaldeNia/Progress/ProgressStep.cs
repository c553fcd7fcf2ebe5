/*
 * Holds one step's settings for MultiStepProgress: its share of the whole, its unit count, a
 * notification threshold, an optional key and an optional embedded progress. The share and unit
 * count setters throw on out-of-range values.
 */
namespace JaldeNia.Progress
{
    using System;

    internal class ProgressStep
    {
        #region Fields

        private int _notificationSize;
        private string _key;
        private double _percentOfTotal;
        private int _total;

        #endregion

        #region Constructor

        public ProgressStep()
        {
            EmbeddedProgress = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A null key reads back as an empty string.
        /// </summary>
        public string Key
        {
            get { return _key ?? string.Empty; }
            set { _key = value; }
        }

        /// <summary>
        /// Must lie above 0 and at most 100. It stays 0 only while never set, and AddStep reads
        /// that 0 as a request for the remaining share.
        /// </summary>
        public double PercentOfTotal
        {
            get { return _percentOfTotal; }
            set
            {
                if (value <= 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                _percentOfTotal = value;
            }
        }

        /// <summary>
        /// Negative values throw; MultiStepProgress.SetStepTotal clamps them to 0 before assigning.
        /// </summary>
        public int Total
        {
            get
            {
                return _total;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                _total = value;
            }
        }

        /// <summary>
        /// The setter raises values below 1 to 1, but the field stays 0 until set, and
        /// MultiStepProgress then falls back to its own notification size.
        /// </summary>
        public int NotificationSize
        {
            get
            {
                return _notificationSize;
            }

            set
            {
                if (value < 1)
                {
                    value = 1;
                }

                _notificationSize = value;
            }
        }

        public MultiStepProgress EmbeddedProgress { get; set; }

        #endregion
    }
}
