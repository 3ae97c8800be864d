using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.levels.generic;

namespace QuateVia.levelselector
{
    /// <summary>
    /// Gives each generic level one of the modules at random; levels chosen together get different modules while
    /// there are modules left.
    /// </summary>
    public class GenericModuleChooser : IGenericModuleChooser
    {
        private static readonly GameModule[] modules = { GameModule.MemoryGame, GameModule.MemorySpanTask };

        public void ChooseGenericModule(GameLevel level)
        {
            ChooseGenericModules(new List<GameLevel> { level });
        }

        public void ChooseGenericModules(List<GameLevel> levels)
        {
            List<GameModule> left = new List<GameModule>();
            foreach (GameLevel level in levels)
            {
                // A level that already has a module keeps it and takes none from the set.
                if (level.settings.moduleSettings.gameModule != GameModule.None)
                    continue;
                // When the set is empty, it is refilled in a new shuffled order. With two modules
                // and three generic levels, the first two differ and the third gets either one.
                if (left.Count == 0)
                {
                    left.AddRange(modules);
                    left.Shuffle();
                }
                level.settings.moduleSettings.gameModule = left[0];
                left.RemoveAt(0);
            }
        }
    }
}
