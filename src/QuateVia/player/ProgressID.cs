namespace QuateVia.player
{
    /// <summary>
    /// The keys of the settings kept in a player's progress.
    /// </summary>
    public enum ProgressID
    {
        /// <summary>
        /// Dictionary keys are written to JSON by member name, so renaming a member loses the
        /// values saved under it.
        /// </summary>
        levelQueue,
        LevelsFile,
        adaptationItemKnowledgeLimit,
        playerInventory,
        shopProgressData,
        ShopAvailableInventories,
        AdventureQuestState,
        MapHasQueuedLevel,
        adventureMapEnabledSetting,
        showAdventureMapGuideArrowsSetting,
        adaptationTriggers,
        dimensionsOff,
        AdventureMapState,
        AdventureMapContents
    }
}
