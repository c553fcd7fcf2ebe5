/*
 * Carries the value of a progress event; MultiStepProgress passes the current step's own unit
 * count.
 */
namespace JaldeNia.Progress
{
    using System;

    internal class ProgressEventArgs : EventArgs
    {
        #region Properties

        public int Value { get; private set; }

        #endregion

        #region Constructor

        public ProgressEventArgs(int value)
        {
            Value = value;
        }

        #endregion
    }
}
