/*
 * Holds user interface options for the feedback screen, credits, score meter, player selector,
 * sticker book and instructor. Most values sit behind properties that any code can read but only
 * the assembly can set. creditsButtonEnabled, minButtonSizeCM and the two replacement strings are
 * public fields, so any code may change them. Nothing here checks the values.
 */
using QuateVia;
using QuateVia.adaptation;

namespace QuateVia.game
{
    public class UISettings
    {
        /// <summary>
        /// The nagging screen and the duplicate-name id display are both off by default.
        /// </summary>
        private bool _showNaggingScreen = false;
        private bool _showIdInPlayerSelectorIfSameNames = false;

        /// <summary>
        /// The feedback screen is on by default and is exposed through ShowFeedbackScreen.
        /// </summary>
        private bool showFeedbackScreen = true;
        public bool creditsButtonEnabled = true;
        
        private bool _allowCreditsWithoutPlayer = true;
        /// <summary>
        /// The score meter starts as RADIAL and, by default, its progress counts ONLY_CORRECT.
        /// </summary>
        private ScoreMeterType scoreMeterType = ScoreMeterType.RADIAL;
        private ScoreMeterProgressType scoreMeterProgressType = ScoreMeterProgressType.ONLY_CORRECT;
        private bool _showAvatarInPlayerSelector = true;
        private bool _showStickerBook = true;
        /// <summary>
        /// A public field with no range check, so any assigned value, even zero or a negative one,
        /// is kept.
        /// </summary>
        public float minButtonSizeCM = 1.35f;

        /// <summary>
        /// A pair of opening and closing color markup strings. Both are public fields, so code
        /// outside the assembly can also replace them.
        /// </summary>
        public string itemTextBraceReplacement1 = "<color=#850000>";
        public string itemTextBraceReplacement2 = "</color>";

        public UISettings() { }

        public bool ShowFeedbackScreen
        {
            get { return showFeedbackScreen; }
            internal set { showFeedbackScreen = value; }
        }

        public bool showNaggingScreen
        {
            get { return _showNaggingScreen; }
            internal set { _showNaggingScreen = value; }
        }

        public bool allowCreditsWithoutPlayer
        {
            get { return _allowCreditsWithoutPlayer; }
            internal set { _allowCreditsWithoutPlayer = value; }
        }

        /// <summary>
        /// The score meter type.
        /// </summary>
        public ScoreMeterType ScoreMeterType
        {
            get { return scoreMeterType; }
            internal set { scoreMeterType = value; }
        }

        /// <summary>
        /// The score meter progress type.
        /// </summary>
        public ScoreMeterProgressType ScoreMeterProgressType
        {
            get { return scoreMeterProgressType; }
            internal set { scoreMeterProgressType = value; }
        }

        /// <summary>
        /// Has no backing field or initializer, so it is false until set internally.
        /// </summary>
        public bool showPlayerInfoMenu { get; internal set; }

        /// <summary>
        /// Show/hide a player's avatar in the player selector.
        /// </summary>
        public bool showAvatarInPlayerSelector
        {
            get { return _showAvatarInPlayerSelector; }
            internal set { _showAvatarInPlayerSelector = value; }
        }

        /// <summary>
        /// Show/hide player id in player selector field if there are at least two players with same name.
        /// </summary>
        public bool showIdInPlayerSelectorIfSameNames
        {
            get { return _showIdInPlayerSelectorIfSameNames; }
            internal set { _showIdInPlayerSelectorIfSameNames = value; }
        }

        /// <summary>
        /// Show the sticker book to the end user?
        /// </summary>
        public bool showStickerBook
        {
            get { return _showStickerBook; }
            internal set { _showStickerBook = value; }
        }

        /// <summary>
        /// Starts at the zero value of InstructorType until assigned.
        /// </summary>
        public InstructorType instructorType { get; internal set; }
    }
}
