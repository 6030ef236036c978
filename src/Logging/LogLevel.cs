/*
 * Logging verbosity: None writes nothing, Errors writes errors and warnings, and All also writes
 * info.
 */
namespace wellevia.Logging
{
    public enum LogLevel
    {
        None,
        Errors,
        All
    }
}
