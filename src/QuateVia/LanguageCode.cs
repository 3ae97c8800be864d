/*
 * Languages; Language.SwitchLanguage loads the Resources file named after each member.
 */
namespace QuateVia
{
    public enum LanguageCode
    {
        EN,
        EN_US,
        FI,
        SV,
        SV_FI,
        FR,
        DE,
        NO,
        PT_BR
    }
}
