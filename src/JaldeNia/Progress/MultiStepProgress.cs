/*
 * Tracks progress through an ordered list of steps. Each step has a share of the whole
 * (PercentOfTotal) and its own unit count (Total). The inherited value counts units inside the
 * current step only. Whole-job percentages add the shares of all earlier steps, kept in
 * _previousStepsPercent, to the current step's fraction of its own share. MoveToStep and its
 * wrappers finish the step being left, reset the counters and raise StepChanged. A step with an
 * embedded MultiStepProgress gets Total 100 and follows that child's whole-job percent.
 */
namespace JaldeNia.Progress
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class MultiStepProgress : SimpleProgress
    {
        #region Fields

        /// <summary>
        /// True while _steps holds only the placeholder 100% step from the parameterless
        /// constructor or Reset; the next AddStep discards that step.
        /// </summary>
        private bool _defaultSteps;
        private List<ProgressStep> _steps;
        private int _currentStep;
        /// <summary>
        /// Sum of PercentOfTotal for every step before _currentStep, recomputed by MoveToStep.
        /// </summary>
        private double _previousStepsPercent;

        #endregion

        #region Events

        public event EventHandler<NewStepEventArgs> StepChanged;

        protected virtual void OnStepChanged(NewStepEventArgs e)
        {
            var handler = StepChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Starts with one placeholder step that owns the whole 100%, so progress can be reported
        /// before any step is added.
        /// </summary>
        public MultiStepProgress()
        {
            _steps = new List<ProgressStep>(1) { new ProgressStep { PercentOfTotal = 100 } };
            _defaultSteps = true;
        }

        /// <summary>
        /// The steps are copied into a new list, and their shares are not checked to add up to 100.
        /// These steps are never treated as the placeholder, so AddStep appends to them.
        /// </summary>
        public MultiStepProgress(IEnumerable<ProgressStep> steps)
        {
            if (steps == null)
            {
                throw new ArgumentNullException("steps");
            }

            var stepList = new List<ProgressStep>(steps);
            if (stepList.Count == 0)
            {
                throw new ArgumentException("At least 1 step must be added.");
            }

            _steps = stepList;
        }

        #endregion

        #region Progress percent

        /// <summary>
        /// Example: earlier steps total 30, current share 50, Total 200, value 100 gives 30 + 100 ×
        /// 50 / 200 = 55. The arithmetic is done in double because PercentOfTotal is double, then
        /// truncated. A step with Total 0 adds nothing.
        /// </summary>
        public override int GetTotalPercentInt(int value)
        {
            if (_currentStep < 0 || _currentStep >= _steps.Count)
            {
                return (0);
            }

            double percent = _previousStepsPercent;

            if (_steps[_currentStep].Total > 0)
            {
                percent += (value * _steps[_currentStep].PercentOfTotal) / _steps[_currentStep].Total;
            }

            return (Convert.ToInt32(Math.Truncate(percent)));
        }

        /// <summary>
        /// Same sum as GetTotalPercentInt, but scaled to a fraction and not truncated, so the
        /// example there gives 0.55.
        /// </summary>
        public override double GetTotalPercentDouble(int value)
        {
            if (_currentStep < 0 || _currentStep >= _steps.Count)
            {
                return (0);
            }

            double percent = _previousStepsPercent / 100d;

            if (_steps[_currentStep].Total > 0)
            {
                percent += ((value * _steps[_currentStep].PercentOfTotal) / _steps[_currentStep].Total) / 100d;
            }

            return percent;
        }

        public int GetThisStepPercentInt(int value)
        {
            if (_currentStep < 0 || _currentStep >= _steps.Count)
            {
                return (0);
            }

            if (_steps[_currentStep].Total > 0)
            {
                // Value 50 of 200 gives 25, whatever the step's share of the whole. A step with
                // Total 0 reports 100.
                return Convert.ToInt32(Math.Truncate((value * 100d) / _steps[_currentStep].Total));
            }

            return 100;
        }

        /// <summary>
        /// Fraction from 0 to 1 for the current step alone, so 50 of 200 gives 0.25; a step with
        /// Total 0 reports 1.
        /// </summary>
        public double GetThisStepPercentDouble(int value)
        {
            if (_currentStep < 0 || _currentStep >= _steps.Count)
            {
                return (0d);
            }

            if (_steps[_currentStep].Total > 0)
            {
                return (double)value / _steps[_currentStep].Total;
            }

            return 1;
        }

        #endregion

        #region Steps

        /// <summary>
        /// Sets the base notification size, not the step's own, from the current step's Total. Up
        /// to 100 gives 1; otherwise Total / 100 is used, capped at 100, so 5000 gives 50 and 50000
        /// gives 100. A step's own NotificationSize, once set, still overrides this in Increment.
        /// </summary>
        public void SetOptimumStepNotificationSize()
        {
            int total = GetCurrentStepTotal();
            if (total > 100)
            {
                if ((total / 100) > 100)
                {
                    NotificationSize = (100);
                }
                else
                {
                    NotificationSize = (total / 100);
                }
            }
            else
            {
                NotificationSize = (1);
            }
        }

        public void SetCurrentStepTotal(int total)
        {
            SetStepTotal(_currentStep, total);
        }

        public int GetCurrentStepTotal()
        {
            return GetStepTotal(_currentStep);
        }

        /// <summary>
        /// Indexes outside the list are ignored, and negative totals become 0 because
        /// ProgressStep.Total throws on them.
        /// </summary>
        public void SetStepTotal(int stepIndex, int total)
        {
            if (stepIndex < 0 || stepIndex >= _steps.Count)
            {
                return;
            }

            if (total < 0)
            {
                total = 0;
            }

            _steps[stepIndex].Total = total;
        }

        public int GetStepTotal(int stepIndex)
        {
            if (stepIndex < 0 || stepIndex >= _steps.Count)
            {
                return 0;
            }

            return (_steps[stepIndex].Total);
        }

        public int StepCount
        {
            get
            {
                return (_steps == null ? 0 : _steps.Count);
            }
        }

        /// <summary>
        /// Reads and writes the current step's Total, so each step keeps its own count.
        /// </summary>
        public override int Total
        {
            get
            {
                return GetCurrentStepTotal();
            }

            set
            {
                SetCurrentStepTotal(value);
            }
        }

        /// <summary>
        /// Stores on the current step a size of percent of its Total, rounded by Convert.ToInt32
        /// and kept between 1 and Total; Total 400 at 5 gives 20. Nothing changes while Total is 0.
        /// </summary>
        public override void SetNotificationSizePercent(double percent)
        {
            if (_currentStep < 0 || _currentStep >= _steps.Count)
            {
                return;
            }

            int total = _steps[_currentStep].Total;
            if (total <= 0)
            {
                return;
            }

            int newNotificationSize = Convert.ToInt32((total / 100d) * percent);
            if (newNotificationSize < 1)
            {
                newNotificationSize = 1;
            }
            else if (newNotificationSize > total)
            {
                newNotificationSize = total;
            }

            _steps[_currentStep].NotificationSize = newNotificationSize;
        }

        /// <summary>
        /// Returns the first step whose Key matches, or -1 when none does.
        /// </summary>
        public int GetStepIndex(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            return _steps.FindIndex(step => step.Key == key);
        }

        #endregion

        #region Steps navigation

        /// <summary>
        /// Clamped into the list's index range.
        /// </summary>
        public int CurrentStep
        {
            get
            {
                if (_currentStep < 0)
                {
                    return 0;
                }

                if (_currentStep >= _steps.Count)
                {
                    return _steps.Count - 1;
                }

                return _currentStep;
            }
        }

        /// <summary>
        /// Nothing happens once the value has reached the step's Total, so a step with Total 0
        /// never fires. Reaching Total always fires. Before that, an event fires only after at
        /// least notificationSize units since the last one, so with size 10 events come at 10, 20
        /// and so on, and at Total.
        /// </summary>
        public override void Increment()
        {
            if (_currentStep < 0 || _currentStep >= _steps.Count)
            {
                return;
            }

            if (_value >= _steps[_currentStep].Total)
            {
                return;
            }

            _value++;
            if (_value != _steps[_currentStep].Total)
            {
                int notificationSize = _steps[_currentStep].NotificationSize;
                // The step's own size wins; 0 means it was never set, so the base size is used.
                if (notificationSize <= 0)
                {
                    notificationSize = _notificationSize;
                }

                if (_value - _previousFiredValue < notificationSize)
                {
                    return;
                }
            }

            OnProgressChanged(new ProgressEventArgs(_value));
            _previousFiredValue = _value;
        }

        /// <summary>
        /// Values at or below the current one are ignored. Below Total, the jump fires only if it
        /// clears the notification gap; at or past Total, the value is clamped to Total and fires
        /// once. With Total 100, size 10 and the last event at 20, IncrementUpTo(25) stays silent
        /// and IncrementUpTo(150) sets 100 and fires.
        /// </summary>
        public override void IncrementUpTo(int newValue)
        {
            if (_currentStep < 0 || _currentStep >= _steps.Count)
            {
                return;
            }

            if (newValue <= _value)
            {
                return;
            }

            if (newValue < _steps[_currentStep].Total)
            {
                _value = newValue;
                if (_value != _steps[_currentStep].Total)
                {
                    int notificationSize = _steps[_currentStep].NotificationSize;
                    if (notificationSize <= 0)
                    {
                        notificationSize = _notificationSize;
                    }

                    if (_value - _previousFiredValue < notificationSize)
                    {
                        return;
                    }
                }
            }
            else
            {
                _value = _steps[_currentStep].Total;

                // The step's end was already reported, so no second event is raised.
                if (_previousFiredValue >= _value)
                {
                    return;
                }
            }

            OnProgressChanged(new ProgressEventArgs(_value));
            _previousFiredValue = _value;
        }

        public override void IncrementToEnd()
        {
            if (_currentStep < 0 || _currentStep >= _steps.Count)
            {
                return;
            }

            // Fires the step's final event unless that was already reported.
            IncrementUpTo(_steps[_currentStep].Total);
        }

        /// <summary>
        /// Indexes outside the list are ignored.
        /// </summary>
        public void MoveToStep(int newStepIndex)
        {
            if (newStepIndex < 0)
            {
                return;
            }

            if (newStepIndex >= _steps.Count)
            {
                return;
            }

            // Moving forward completes the step being left, firing its Total unless already
            // reported, so listeners see that step reach its full share. This fires before
            // _currentStep changes, so totals computed in handlers still use the old step. Going
            // back to step 0 fires 0; moving back to a later step or staying put fires no progress
            // event.
            if (newStepIndex > 0 && newStepIndex > _currentStep)
            {
                if (_previousFiredValue < _steps[_currentStep].Total)
                {
                    _value = _steps[_currentStep].Total;
                    OnProgressChanged(new ProgressEventArgs(_value));
                }
            }
            else if (newStepIndex == 0)
            {
                OnProgressChanged(new ProgressEventArgs(0));
            }

            // Counters restart for the new step even when it is already the current one.
            _currentStep = newStepIndex;
            _value = 0;
            _previousFiredValue = 0;

            // With shares 20, 30 and 50, moving to step 2 gives 50.
            double percent = 0;
            if (newStepIndex > 0)
            {
                for (int i = 0; i < newStepIndex; i++)
                {
                    percent += _steps[i].PercentOfTotal;
                }
            }

            _previousStepsPercent = percent;

            OnStepChanged(new NewStepEventArgs(newStepIndex));
        }

        /// <summary>
        /// At the last step the index is out of range, so MoveToStep does nothing.
        /// </summary>
        public void NextStep()
        {
            MoveToStep(_currentStep + 1);
        }

        public void FirstStep()
        {
            MoveToStep(0);
        }

        /// <summary>
        /// Jumps to the last step, completing the current step on the way if it lies earlier, then
        /// fills the last step.
        /// </summary>
        public void FinishAllSteps()
        {
            if (_currentStep != _steps.Count - 1)
            {
                MoveToStep(_steps.Count - 1);
            }

            IncrementToEnd();
        }

        #endregion

        #region Steps Management

        public void AddStep(ProgressStep newStep)
        {
            if (newStep == null)
            {
                throw new ArgumentNullException("newStep");
            }

            // The first added step replaces the placeholder rather than sitting beside it.
            if (_defaultSteps)
            {
                _steps = new List<ProgressStep>();
                _defaultSteps = false;
            }

            // Only a step whose share was never set can be 0 here, because the setter rejects 0 or
            // less. Such a step takes the remainder, so shares of 30 and 50 leave it 20. If the
            // others already reach 100, the remainder is 0 or less and the setter throws.
            if (newStep.PercentOfTotal <= 0)
            {
                double percent = _steps.Sum(step => step.PercentOfTotal);
                newStep.PercentOfTotal = 100 - percent;
            }

            if (newStep.PercentOfTotal > 100)
            {
                newStep.PercentOfTotal = 100;
            }

            // The child's whole-job percent, 0 to 100, maps directly onto this step's units
            // because Total is fixed at 100.
            if (newStep.EmbeddedProgress != null)
            {
                newStep.Total = 100;

                // The index this step will have once it is added below.
                int thisStepIndex = _steps.Count;

                newStep.EmbeddedProgress.ProgressChanged += (sender, args) =>
                {
                    // Events from the embedded progress are dropped unless this step is current,
                    // and for good once a Reset has put other steps in its place.
                    if (thisStepIndex != _currentStep || _steps[thisStepIndex] != newStep)
                    {
                        return;
                    }

                    // Any exception in the update is caught here and is not passed back to the
                    // child raising the event.
                    try
                    {
                        // Only senders that are a MultiStepProgress are followed.
                        var progress = sender as MultiStepProgress;
                        if (progress == null)
                        {
                            return;
                        }

                        int value = progress.GetTotalPercentInt(args.Value);

                        // Compared with the step's own value, which MoveToStep resets, so the
                        // embedded work runs again after moving back to this step.
                        if (value > _value)
                        {
                            IncrementUpTo(value);
                        }
                    }
                    // ReSharper disable EmptyGeneralCatchClause
                    catch (Exception)
                    {
                    }
                    // ReSharper restore EmptyGeneralCatchClause
                };
            }

            _steps.Add(newStep);
        }

        /// <summary>
        /// Returns to a single placeholder step at index 0, with every counter zero and base
        /// notification size 1, and raises no events.
        /// </summary>
        public void Reset()
        {
            _value = 0;
            _previousFiredValue = 0;
            _previousStepsPercent = 0;
            _currentStep = 0;
            _notificationSize = 1;

            _steps = new List<ProgressStep>(1) { new ProgressStep { PercentOfTotal = 100 } };

            _defaultSteps = true;
        }

        #endregion
    }
}
