/*
 * Adjust log levels numbered from Verbose = 1 up to Suppress = 7.
 */
namespace com.adjust.sdk {
    public enum AdjustLogLevel {
        Verbose = 1,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        Suppress
    }
}
