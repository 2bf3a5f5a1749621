using System.Threading;

namespace CyviNo.Interfaces
{
    /// <summary>
    /// Provides a mechanism for canceling
    /// procedures.
    /// </summary>
    public interface ICancellable
    {
        /// <summary>
        /// Gets or sets the token used to
        /// cancel procedure.
        /// </summary>
        CancellationToken CancellationToken { get; set; }
    }
}
