/*
 * Marks whether a player data change counts toward server sync.
 */
namespace QuateVia.player
{
    public enum DataChangeImportance
    {
        DoesNotTriggerSaveToServer,
        Normal
    }
}
