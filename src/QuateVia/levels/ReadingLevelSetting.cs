/*
 * The reading level choices, with Automatic first, so Automatic is the default value.
 */
namespace QuateVia.levels
{
    public enum ReadingLevelSetting
    {
        Automatic,
        Letters,
        Words,
        AuditoryDuration,
        Fluency
    }
}
