/*
 * The two values a pause cause can take.
 */
namespace QuateVia
{
    public enum PauseCause
    {
        system,
        OTHER
    }
}
