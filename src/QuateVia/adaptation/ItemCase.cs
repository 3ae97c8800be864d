/*
 * Four named values; NORMAL, being first, is the zero default.
 */
namespace QuateVia.adaptation
{
    public enum ItemCase
    {
        NORMAL,
        Lowercase,
        Uppercase,
        SmallCapitals
    }
}
