/*
 * Carries the index of the step MoveToStep has just made current, raised after the counters reset.
 */
namespace JaldeNia.Progress
{
    using System;

    internal class NewStepEventArgs : EventArgs
    {
        #region Properties

        public int StepIndex { get; private set; }

        #endregion

        #region Constructor

        public NewStepEventArgs(int stepIndex)
        {
            StepIndex = stepIndex;
        }

        #endregion
    }
}
