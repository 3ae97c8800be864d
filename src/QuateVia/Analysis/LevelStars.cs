/*
 * A level's earned star count beside the most it can give.
 */
namespace QuateVia.Analysis
{
    public class LevelStars
    {
        public int stars;
        public int maxStars;
    }
}
