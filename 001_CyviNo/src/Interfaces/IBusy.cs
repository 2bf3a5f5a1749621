namespace CyviNo.Interfaces
{
    /// <summary>
    /// Provides a mechanism for determining if a class is busy.
    /// </summary>
    public interface IBusy
    {
        /// <summary>
        /// Gets whether the class is busy.
        /// </summary>
        bool IsBusy { get; }
    }
}
