/*
 * The enums and nested classes a level's JSON settings deserialize into. Each nested section
 * starts as a fresh instance, so a level whose JSON leaves one out still has usable defaults.
 */
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;

namespace QuateVia.levels
{
    public enum LevelPassType
    {
        /// <summary>
        /// In GameHandler, Default lets the adaptation decide and NeverPass never passes. Always
        /// and AfterTries pass every finished level.
        /// </summary>
        Default,
        Always,
        AfterTries,
        NeverPass
    }

    public enum LevelIntention
    {
        NONE,
        ASSESSMENT_LEVEL
    }

    public enum GameModule
    {
        /// <summary>
        /// None marks a generic level, which must be given a module first; GameHandler refuses to
        /// start it. Other names must match SceneName members.
        /// </summary>
        None,
        MemoryGame,
        MemorySpanTask
    }

    /// <summary>
    /// A level's settings, as the levels list gives them.
    /// </summary>
    public class LevelSettings
    {
        public bool inactive;
        public ContentType contentType;
        public PassSettings passSettings = new PassSettings();
        public AnalysisSettings analysisSettings = new AnalysisSettings();
        public ModuleSettings moduleSettings = new ModuleSettings();
        public TrialSettings trialSettings = new TrialSettings();
        public AdaptationSettings adaptationSettings = new AdaptationSettings();

        public class PassSettings
        {
            public LevelPassType levelPassType;
        }

        public class AnalysisSettings
        {
            public LevelIntention levelIntention;
        }

        public class ModuleSettings
        {
            public GameModule gameModule;
        }

        public class TrialSettings
        {
            public string imageFolder;
        }
    }
}
