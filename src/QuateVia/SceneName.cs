/*
 * Modules, loaded by member name as scenes; none means no module is loaded yet.
 */
namespace QuateVia
{
    public enum SceneName
    {
        none,
        PlayerSelection,
        PlayerCreation,
        AdventureMap,
        Shop,
        MemoryGame,
        MemorySpanTask,
        PlayerGroups
    }
}
