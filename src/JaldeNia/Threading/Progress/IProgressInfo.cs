namespace JaldeNia.Threading.Progress
{
    /// <summary>
    /// A progress report: Value out of Total.
    /// </summary>
    internal interface IProgressInfo
    {
        #region Properties

        int Value { get; }

        int Total { get; }

        bool IsCompleted { get; }

        #endregion
    }

    /// <summary>
    /// Handles a reported progress value.
    /// </summary>
    internal delegate void ProgressChangedEventHandler<in T>(object sender, T progressInfo);
}
