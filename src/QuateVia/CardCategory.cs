/*
 * Bit flags, combined with | and tested with &; Every is -1, all bits set, so it matches any
 * combination.
 */
using System;

namespace QuateVia
{
    [Flags]
    public enum CardCategory
    {
        MAP = 1,
        INVENTORY = 2,
        WordCardOptions = 4,
        WordCardOptionsIdealLearn = 8,
        Every = -1
    }

    [Flags]
    public enum CardFeature
    {
        Colorable = 1,
        AvatarColorUnlock = 2,
        NotForSale = 4,
        Consumable = 8,
        Every = -1
    }
}
