using System.Collections.Generic;

namespace QuateVia.levels.generic
{
    /// <summary>
    /// Gives a generic level (one without a module, GameModule.None) a module to be played with.
    /// </summary>
    public interface IGenericModuleChooser
    {
        void ChooseGenericModule(GameLevel level);

        /// <summary>
        /// The module is set on the levels themselves, and nothing is returned.
        /// </summary>
        void ChooseGenericModules(List<GameLevel> levels);
    }
}
