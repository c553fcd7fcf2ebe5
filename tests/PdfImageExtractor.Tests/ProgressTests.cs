/*
 * Tests three progress counters: one that raises ProgressChanged every NotificationSize units, one
 * whose steps each own a percentage share and may follow an embedded counter, and one that splits
 * the whole evenly across documents. It also tests TimedProgress delivery to a callback and
 * SimpleProgressInfo equality. The expected numbers fix how values clamp, how shares combine into
 * percentages and when events fire.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JaldeNia.Progress;
using JaldeNia.Threading.Progress;
using Xunit;

namespace PdfImageExtractor.Tests
{
    public class SimpleProgressTests
    {
        private static List<int> Record(SimpleProgress progress)
        {
            var fired = new List<int>();
            progress.ProgressChanged += (s, e) => fired.Add(e.Value);
            return fired;
        }

        [Fact]
        public void FiresEveryNotificationSizeAndAlwaysOnReachingTotal()
        {
            var progress = new SimpleProgress(10) { NotificationSize = 3 };
            var fired = Record(progress);

            for (int i = 0; i < 12; i++) progress.Increment();

            // With a step of 3 the event fires at 3, 6 and 9, then once at 10 because reaching the
            // total always reports; the last two increments are past the total and change nothing.
            Assert.Equal(new[] { 3, 6, 9, 10 }, fired);
            Assert.Equal(10, progress.Value);
        }

        [Fact]
        public void NotificationSizeIsKeptBetweenOneAndTotal()
        {
            var progress = new SimpleProgress(250);

            progress.SetNotificationSizePercent(10);
            // 10% of 250 is 25; 0.1% is 0.25, raised to the minimum of 1; 400% is 1000, cut to the
            // total of 250.
            Assert.Equal(25, progress.NotificationSize);
            progress.SetNotificationSizePercent(0.1);
            Assert.Equal(1, progress.NotificationSize);
            progress.SetNotificationSizePercent(400);
            Assert.Equal(250, progress.NotificationSize);
            progress.NotificationSize = 0;
            Assert.Equal(1, progress.NotificationSize);
        }

        [Fact]
        public void IncrementUpToNeverMovesBackAndStopsAtTotal()
        {
            var progress = new SimpleProgress(10);
            var fired = Record(progress);

            progress.IncrementUpTo(5);
            progress.IncrementUpTo(3);
            progress.IncrementBy(-2);
            Assert.Equal(5, progress.Value);

            progress.IncrementUpTo(50);
            progress.IncrementToEnd();
            Assert.Equal(10, progress.Value);
            // Lower targets and negative increments leave 5 with no event; IncrementUpTo(50) stops
            // at the total and reports 10, and IncrementToEnd then has nothing left to add.
            Assert.Equal(new[] { 5, 10 }, fired);
        }

        [Fact]
        public void PercentIsRoundedAndCapped()
        {
            var progress = new SimpleProgress(3);

            // 2 of 3 is 66.67%, which gives 67, not the truncated 66; past the total, the int form
            // caps at 100 and the double form, a fraction of one, caps at 1.
            Assert.Equal(67, progress.GetTotalPercentInt(2));
            Assert.Equal(100, progress.GetTotalPercentInt(5));
            Assert.Equal(1d, progress.GetTotalPercentDouble(5));
            Assert.Equal(0, new SimpleProgress(0).GetTotalPercentInt(1));
            Assert.Throws<ArgumentOutOfRangeException>(() => progress.GetTotalPercentInt(-1));
        }
    }

    public class MultiStepProgressTests
    {
        private static ProgressStep Step(double percent, int total)
        {
            return new ProgressStep { PercentOfTotal = percent, Total = total };
        }

        [Fact]
        public void EachStepAddsItsShareOfTheWhole()
        {
            var progress = new MultiStepProgress(new[] { Step(20, 0), Step(30, 0), Step(50, 200) });

            progress.MoveToStep(2);

            Assert.Equal(50, progress.GetTotalPercentInt(0));
            // At step 2 the earlier shares make 20 + 30 = 50; 50 of 200 is 25% of this step, worth
            // 12.5 of its 50% share, so 62.5 in all, given as 62.
            Assert.Equal(62, progress.GetTotalPercentInt(50));
            Assert.Equal(0.625, progress.GetTotalPercentDouble(50));
            Assert.Equal(25, progress.GetThisStepPercentInt(50));
            Assert.Equal(0.25, progress.GetThisStepPercentDouble(50));
        }

        [Fact]
        public void MovingForwardReportsTheStepLeftAtItsTotal()
        {
            var progress = new MultiStepProgress(new[] { Step(50, 10), Step(50, 4) }) { NotificationSize = 5 };
            var events = new List<string>();
            progress.ProgressChanged += (s, e) => events.Add("value " + e.Value);
            progress.StepChanged += (s, e) => events.Add("step " + e.StepIndex);

            for (int i = 0; i < 3; i++) progress.Increment();
            progress.NextStep();

            // Three increments reach only 3, below the notification size of 5. NextStep then
            // reports the old step at its total of 10 before raising StepChanged for step 1, and
            // the new step starts at 0 with step 0's 50% counted as done.
            Assert.Equal(new[] { "value 10", "step 1" }, events);
            Assert.Equal(0, progress.Value);
            Assert.Equal(50, progress.GetTotalPercentInt(progress.Value));
        }

        [Fact]
        public void EmbeddedProgressMovesItsStepOnlyWhileThatStepIsCurrent()
        {
            var embedded = new MultiStepProgress { Total = 10 };
            var progress = new MultiStepProgress();
            progress.AddStep(Step(50, 10));
            // This step has no share, so AddStep gives it the remaining 50%.
            progress.AddStep(new ProgressStep { EmbeddedProgress = embedded });

            embedded.IncrementUpTo(2);
            // While step 0 is current, the embedded counter's moves do not reach the outer value.
            Assert.Equal(0, progress.Value);

            progress.NextStep();
            embedded.IncrementUpTo(6);
            // The outer value follows the embedded counter as a percentage: 6 of 10 gives 60, and
            // 50 + 60% of 50 gives 80 overall.
            Assert.Equal(60, progress.Value);
            Assert.Equal(80, progress.GetTotalPercentInt(progress.Value));

            // Moving back to the step and running the embedded work again moves it again.
            progress.FirstStep();
            progress.NextStep();
            embedded.FirstStep();
            embedded.IncrementUpTo(4);
            Assert.Equal(40, progress.Value);
        }

        [Fact]
        public void AddStepGivesAStepWithoutAShareWhatRemains()
        {
            var progress = new MultiStepProgress();
            var last = new ProgressStep();

            progress.AddStep(Step(30, 1));
            progress.AddStep(Step(45, 1));
            progress.AddStep(last);

            Assert.Equal(25, last.PercentOfTotal);
            Assert.Equal(3, progress.StepCount);
            progress.MoveToStep(2);
            Assert.Equal(75, progress.GetTotalPercentInt(0));
        }
    }

    public class MultiDocumentProgressTests
    {
        [Fact]
        public void EachDocumentTakesAnEqualShare()
        {
            var progress = new MultiDocumentProgress(4);
            var fired = new List<int>();
            progress.ProgressChanged += (s, e) => fired.Add(e.Value);

            progress.StartDocument(0);
            progress.Total = 10;
            progress.IncrementUpTo(5);
            // Each of the four documents is worth 25%: 5 of 10 in document 0 gives 12.5, reported
            // as 12, and finishing it reports 25.
            progress.FinishCurrentDocument();
            progress.StartDocument(1);
            progress.Total = 2;
            progress.Increment();
            // One of 2 in document 1 adds half of 25 to the finished 25, reported as 37.
            Assert.Equal(37, progress.GetTotalPercentInt(progress.Value));
            // Starting document 3 counts documents 0 to 2 as done and reports 75; finishing it
            // reports 100.
            progress.StartDocument(3);
            progress.FinishCurrentDocument();

            Assert.Equal(new[] { 12, 25, 37, 75, 100 }, fired);
        }

        [Fact]
        public void NothingIsReportedOutsideADocumentAndCompletionOnce()
        {
            var progress = new MultiDocumentProgress(1);
            var fired = new List<int>();
            progress.ProgressChanged += (s, e) => fired.Add(e.Value);

            progress.Total = 10;
            progress.Increment();
            Assert.Empty(fired);
            Assert.Equal(0, progress.GetTotalPercentInt(0));

            progress.StartDocument(0);
            progress.FinishCurrentDocument();
            progress.StartDocument(1);
            // Index 1 is past the only document, so neither this start nor the increment reports
            // anything after the single 100.
            progress.Increment();

            Assert.Equal(new[] { 100 }, fired);
            Assert.Equal(100, progress.GetTotalPercentInt(0));
        }
    }

    public class ProgressInfoTests
    {
        /// <summary>
        /// Runs each posted callback at once on the posting thread, so no message loop is needed.
        /// </summary>
        private class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                d(state);
            }
        }

        private class DerivedInfo : SimpleProgressInfo
        {
        }

        [Fact]
        public void TimedProgressHandsEveryReportedValueOnInOrder()
        {
            var received = new List<int>();
            var allReceived = new ManualResetEventSlim();
            var previous = SynchronizationContext.Current;
            // Only the construction runs under InlineContext; the previous context is restored
            // right after, so later code on this thread is unaffected.
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            IProgress<SimpleProgressInfo> progress;
            try
            {
                progress = new TimedProgress<SimpleProgressInfo>(TimeSpan.FromMilliseconds(20), info =>
                    {
                        received.Add(info.Value);
                        if (received.Count == 5) allReceived.Set();
                    });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            // The five reports come faster than the 20 ms interval, yet the test expects every one
            // of them, in order.
            for (int i = 1; i <= 5; i++) progress.Report(new SimpleProgressInfo(i, 5));

            Assert.True(allReceived.Wait(5000));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, received);
        }

        [Fact]
        public void DroppedTimedProgressIsCollected()
        {
            WeakReference reference = null;
            // Creating the reporter on another thread leaves no local in this method holding it,
            // so only the weak reference points to it when the collection runs.
            var thread = new Thread(() => reference = new WeakReference(new TimedProgress<SimpleProgressInfo>(TimeSpan.FromMilliseconds(20))));
            thread.Start();
            thread.Join();

            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.False(reference.IsAlive);
        }

        [Fact]
        public void SimpleProgressInfoEqualityAndCompletion()
        {
            Assert.Equal(new SimpleProgressInfo(2, 5), new SimpleProgressInfo(2, 5));
            Assert.NotEqual(new SimpleProgressInfo(2, 5), new SimpleProgressInfo(3, 5));
            // A derived instance with the same values is not equal, so equality also requires the
            // same type.
            Assert.False(new SimpleProgressInfo(2, 5).Equals((object)new DerivedInfo { Value = 2, Total = 5 }));
            Assert.False(new SimpleProgressInfo(4, 5).IsCompleted);
            Assert.True(new SimpleProgressInfo(5, 5).IsCompleted);
            Assert.True(new SimpleProgressInfo().IsCompleted);
        }
    }
}
