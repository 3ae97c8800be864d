/*
 * Holds text display options. letterCase is a public field that starts at ItemCase.NORMAL. The
 * other properties have internal setters and start at false or null.
 */
using QuateVia.adaptation;

namespace QuateVia.game
{
    public class TextSettings 
    {
        public ItemCase letterCase = ItemCase.NORMAL;
        public TextSettings() {}

        public bool showPlayerLetterCaseSetting { get; internal set; }

        public bool showSyllableSetting { get; internal set; }

        public string defaultFont { get; internal set; }

        public bool allowTextSprites { get; internal set; }
    }
}
