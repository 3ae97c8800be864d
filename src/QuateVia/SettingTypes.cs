/*
 * Options for settings: score meter type and its progress counting, instructor type and PIN type.
 */
namespace QuateVia
{
    public enum ScoreMeterType
    {
        RADIAL,
        NONE
    }

    public enum ScoreMeterProgressType
    {
        ONLY_CORRECT,
        CORRECT_AND_INCORRECT
    }

    public enum InstructorType
    {
        None,
        Pelican,
        Starling
    }

    public enum PINType
    {
        None,
        Default,
        HousePassCode
    }
}
