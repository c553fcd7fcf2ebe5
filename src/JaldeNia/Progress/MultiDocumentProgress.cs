/*
 * Combines progress over a fixed number of documents into one 0 to 100 percent stream. One
 * MultiStepProgress is reused for every document: StartDocument resets it, reloads the template
 * steps and notification size, and moves it to its first step. Its progress events become an
 * overall percent, which is the share already covered by finished documents plus the inner
 * fraction times one document's share, and that percent is raised only when its whole number
 * rises. Callers pass rising indexes to StartDocument and call FinishCurrentDocument after each
 * document; Total and the increment calls do nothing outside a running document.
 */
using System;
using System.Collections.Generic;

namespace JaldeNia.Progress
{
    internal class MultiDocumentProgress : ISimpleProgress
    {
        #region Private fields

        /// <summary>
        /// -1 means no document has started yet; _documentCount means the run is finished.
        /// </summary>
        private int _documentIndex = -1;
        private int _documentCount;

        private MultiStepProgress _documentProgress;
        private double _previousDocumentsPercent;
        /// <summary>
        /// Inner progress events are forwarded only while this is true, from StartDocument until it
        /// is called with an index past the last document.
        /// </summary>
        private bool _fireEvents;
        /// <summary>
        /// Kept here so it can be reapplied to the inner progress after each reset.
        /// </summary>
        private int _notificationSize = 1;

        /// <summary>
        /// Template steps copied into the inner progress for every document.
        /// </summary>
        private readonly List<ProgressStep> _steps = new List<ProgressStep>();

        /// <summary>
        /// Highest overall percent raised so far.
        /// </summary>
        private int _lastProgressValue;
        #endregion

        private MultiDocumentProgress()
        {
        }

        public MultiDocumentProgress(int documentCount)
        {
            if (documentCount <= 0)
                throw new ArgumentOutOfRangeException("documentCount");
            _documentCount = documentCount;
            _documentProgress = new MultiStepProgress();
            _documentProgress.ProgressChanged += DocumentProgressOnProgressChanged;
            _documentProgress.StepChanged += DocumentProgressOnStepChanged;
            _documentIndex = -1;
            _previousDocumentsPercent = 0;
            _lastProgressValue = 0;
            _fireEvents = false;
        }

        public int CurrentDocumentIndex
        {
            get { return _documentIndex; }
        }

        public int DocumentCount
        {
            get { return _documentCount; }
        }

        public void StartDocument(int documentIndex)
        {
            if (documentIndex < 0) return;
            // Only moves forward: a call for the current document or an earlier one is ignored.
            if (documentIndex <= _documentIndex) 
                return;
            // An index at or past the count marks the whole run complete: with the base at 100,
            // FireProgress(0) raises 100 if that value has not been raised yet, and then
            // forwarding stops.
            if (documentIndex >= _documentCount)
            {
                // Progress completed
                _documentIndex = _documentCount;
                _previousDocumentsPercent = 100;
                FireProgress(0);

                _fireEvents = false;
                return;
            }

            if (documentIndex == 0)
                _previousDocumentsPercent = 0;
            else
                _previousDocumentsPercent = 100.0 / _documentCount * documentIndex;
            _documentProgress.Reset();
            _documentProgress.NotificationSize = _notificationSize;
            if (_steps.Count > 0)
            {
                foreach (var step in _steps)
                {
                    _documentProgress.AddStep(step);
                }
            }

            // Events are enabled and the index is set before FirstStep, so any progress FirstStep
            // reports is forwarded against the new document.
            _fireEvents = true;
            _documentIndex = documentIndex;
            OnDocumentStarted(_documentIndex);

            _documentProgress.FirstStep();
        }

        public void GoToNextDocumentStep()
        {
            _documentProgress.NextStep();
        }

        public void GoToDocumentStep(int stepIndex)
        {
            _documentProgress.MoveToStep(stepIndex);
        }

        public void FinishCurrentDocument()
        {
            // Raises the base plus one full document share, so the finished document counts as
            // complete even if its steps never reached the end.
            FireProgress(1);
            UpdatePreviousDocumentsPercent();
            OnDocumentFinished(_documentIndex);
            // After the last document the index moves to the count, so Value and Total report 0
            // and GetTotalPercentInt reports 100.
            if (_documentIndex == _documentCount - 1)
                _documentIndex = _documentCount;
        }

        public void AddDocumentStep(ProgressStep newStep)
        {
            _steps.Add(newStep);
        }

        public int Value
        {
            get {
                if (_documentIndex < 0 || _documentIndex >= _documentCount)
                    return 0;
                return _documentProgress.Value;
            }
        }

        public int Total
        {
            get {
                if (_documentIndex < 0 || _documentIndex >= _documentCount)
                    return 0;
                return _documentProgress.Total;
            }
            set {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                // Before the first document or after the last one, setting Total is ignored,
                // though negative values still throw.
                if (_documentIndex < 0 || _documentIndex >= _documentCount)
                    return;
                _documentProgress.Total = value;
            }
        }

        public void Increment()
        {
            if (_documentIndex < 0 || _documentIndex >= _documentCount)
                return;
            _documentProgress.Increment();
        }

        public void IncrementUpTo(int newValue)
        {
            if (_documentIndex < 0 || _documentIndex >= _documentCount)
                return;
            _documentProgress.IncrementUpTo(newValue);
        }

        public void IncrementToEnd()
        {
            if (_documentIndex < 0 || _documentIndex >= _documentCount)
                return;
            _documentProgress.IncrementToEnd();
        }

        public void IncrementBy(int incrementSize)
        {
            if (_documentIndex < 0 || _documentIndex >= _documentCount)
                return;
            _documentProgress.IncrementBy(incrementSize);
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        protected virtual void OnProgressChanged(ProgressEventArgs e)
        {
            var h = ProgressChanged;
            if (h != null)
                h(this, e);
        }

        public event EventHandler<ProgressDocumentEventArgs> DocumentStarted;

        public event EventHandler<ProgressDocumentEventArgs> DocumentFinished;

        public event EventHandler<NewStepEventArgs> DocumentStepChanged;

        protected virtual void OnDocumentStepChanged(NewStepEventArgs e)
        {
            var h = DocumentStepChanged;
            if (h != null) h(this, e);
        }

        protected virtual void OnDocumentStarted(int documentIndex)
        {
            var h = DocumentStarted;
            if (h != null) h(this, new ProgressDocumentEventArgs(documentIndex));
        }

        protected virtual void OnDocumentFinished(int documentIndex)
        {
            var h = DocumentFinished;
            if (h != null) h(this, new ProgressDocumentEventArgs(documentIndex));
        }

        public int NotificationSize
        {
            get {
                return _notificationSize;
            }
            set {
                // Must be at least 1; the value is also pushed to the inner progress straight
                // away.
                if (value <= 0) throw new ArgumentOutOfRangeException("value");
                _notificationSize = value;
                _documentProgress.NotificationSize = _notificationSize;
            }
        }

        public void SetNotificationSizePercent(double percent)
        {
            // The size set here isn't stored in _notificationSize, so the next StartDocument
            // replaces it with that field's value.
            _documentProgress.SetNotificationSizePercent(percent);
        }

        public int GetTotalPercentInt(int value)
        {
            if (_documentIndex < 0)
                return 0;
            if (_documentIndex >= _documentCount)
                return 100;
            double docPercent = _documentProgress.GetTotalPercentDouble(value);
            // With 4 documents, in document 2 (base 50) with an inner fraction of 0.5: 50 + 25 ×
            // 0.5 = 62.5, which is truncated to 62.
            double totalPercent = _previousDocumentsPercent + 100.0/_documentCount*docPercent;
            return Convert.ToInt32(System.Math.Truncate(totalPercent));
        }

        public double GetTotalPercentDouble(int value)
        {
            // Built from the truncated whole percent, so the result is a 0 to 1 fraction in steps
            // of 0.01; for example, 62 gives 0.62.
            return GetTotalPercentInt(value)/100.0;
        }

        private void UpdatePreviousDocumentsPercent()
        {
            if (_documentIndex <= 0)
                _previousDocumentsPercent = 0;
            else if (_documentIndex >= _documentCount)
                _previousDocumentsPercent = 100;
            else
                _previousDocumentsPercent = 100.0/_documentCount*(_documentIndex + 1);
        }

        private void FireProgress(double percentInCurrentDocument)
        {
            var totalPercent = _previousDocumentsPercent +
                               100.0/_documentCount*percentInCurrentDocument;
            var percentInt = Convert.ToInt32(System.Math.Truncate(totalPercent));
            // Drops any value not above the last one raised, so listeners never see a repeated or
            // a falling percent.
            if (percentInt > _lastProgressValue)
            {
                _lastProgressValue = percentInt;
                OnProgressChanged(new ProgressEventArgs(percentInt));
            }
        }

        private void DocumentProgressOnStepChanged(object sender, NewStepEventArgs newStepEventArgs)
        {
            OnDocumentStepChanged(newStepEventArgs);
        }

        private void DocumentProgressOnProgressChanged(object sender, ProgressEventArgs progressEventArgs)
        {
            // Ignored before the first document starts and after the run is complete.
            if (!_fireEvents)
                return;
            // Any exception thrown while converting or raising the percent is caught and dropped,
            // so it doesn't reach the code that advanced the inner progress.
            try {
                var docProgress = sender as MultiStepProgress;
                if (docProgress == null)
                    return;
                var docPercent = docProgress.GetTotalPercentDouble(progressEventArgs.Value);
                FireProgress(docPercent);
            }
            catch (Exception) {
            }
        }
    }

    /// <summary>
    /// Carries the zero-based index of the document that started or finished.
    /// </summary>
    internal class ProgressDocumentEventArgs : EventArgs
    {
        public int DocumentIndex { get; private set; }

        public ProgressDocumentEventArgs(int documentIndex)
        {
            DocumentIndex = documentIndex;
        }
    }
}
