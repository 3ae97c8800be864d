/*
 * The outcomes LevelScreen reports to an adaptation for each trial.
 */
namespace QuateVia.ingame
{
    public enum TrialResult
    {
        CorrectOnFirst,
        Wrong,
        Canceled
    }
}
