/*
 * Declares the contract only: Value can only be read through it, while Total and NotificationSize
 * can also be set, so callers change Value only through the Increment methods.
 */
namespace JaldeNia.Progress
{
    /// <summary>
    /// Progress that counts from 0 up to Total.
    /// </summary>
    internal interface ISimpleProgress
    {
        #region Properties

        int Value { get; }

        int Total { get; set; }

        int NotificationSize { get; set; }

        #endregion

        #region Methods

        void SetNotificationSizePercent(double percent);

        int GetTotalPercentInt(int value);

        double GetTotalPercentDouble(int value);

        void Increment();

        void IncrementUpTo(int newValue);

        void IncrementToEnd();

        void IncrementBy(int incrementSize);

        #endregion
    }
}
