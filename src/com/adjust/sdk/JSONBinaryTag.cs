/*
 * Numeric tags 1 through 7 for array, class and typed value nodes.
 */
namespace com.adjust.sdk {
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7,
    }
}
