/*
 * Holds a value and total pair that compares by content, so two instances with equal numbers are
 * equal and hash alike.
 */
namespace JaldeNia.Threading.Progress
{
    using System;

    internal class SimpleProgressInfo : IProgressInfo, IEquatable<SimpleProgressInfo>
    {
        #region Constructor

        public SimpleProgressInfo()
        { }

        public SimpleProgressInfo(int value, int total)
        {
            Value = value;
            Total = total;
        }

        #endregion

        #region Properties

        public int Value { get; set; }

        public int Total { get; set; }

        /// <summary>
        /// A Total of 0 reads as completed from the start.
        /// </summary>
        public bool IsCompleted
        {
            get { return Value >= Total; }
        }

        #endregion

        #region IEquatable<ProgressInfo> Members

        public bool Equals(SimpleProgressInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;

            return Value == other.Value && Total == other.Total;
        }

        #endregion

        /// <summary>
        /// The exact types must match, so a derived instance never equals a base one.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;

            return Equals((SimpleProgressInfo)obj);
        }

        /// <summary>
        /// Multiplication binds before ^, so Value 2 and Total 10 give 794 ^ 10 = 784.
        /// </summary>
        public override int GetHashCode()
        {
            return Value * 397 ^ Total;
        }
    }
}
