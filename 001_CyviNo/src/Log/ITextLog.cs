/*
 * Declares the delegate type for handlers that receive one log message string.
 */
namespace CyviNo.Log
{
    public delegate void ITextLogEventHandler(string message);
}
