/*
 * Selects whether Adjust runs against sandbox or production.
 */
namespace com.adjust.sdk {
    public enum AdjustEnvironment {
        Sandbox,
        Production
    }
}
