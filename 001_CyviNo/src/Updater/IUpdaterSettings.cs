/*
 * Exposes three read-write strings: a services host, a mirror and an info mirror.
 */
namespace CyviNo.Updater
{
    public interface IUpdaterSettings
    {
        string ServicesHost { get; set; }
        string Mirror       { get; set; }
        string InfoMirror   { get; set; }
    }
}
