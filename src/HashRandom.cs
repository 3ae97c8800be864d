/// <summary>
/// Random numbers that follow from their seeds alone: the same seeds give the same numbers in the same order.
/// </summary>
public class HashRandom
{
    private readonly int seed;
    private int seed2;
    private int seed3;
    private uint counter;

    public HashRandom(int seed, int seed2, int seed3)
    {
        this.seed = seed;
        Reset(seed2, seed3);
    }

    /// <summary>
    /// Starts the numbers again from the first seed and these two.
    /// </summary>
    public void Reset(int seed2, int seed3)
    {
        this.seed2 = seed2;
        this.seed3 = seed3;
        counter = 0;
    }

    /// <summary>
    /// The next number in [0, 1).
    /// </summary>
    public float Value()
    {
        // The counter makes the nth value depend only on the three seeds and n. The
        // multiplications wrap around in uint.
        uint h = (uint)seed * 0x9E3779B1u ^ (uint)seed2 * 0x85EBCA77u ^ (uint)seed3 * 0xC2B2AE3Du ^ counter++ * 0x27D4EB2Fu;
        h ^= h >> 15;
        h *= 0x2C1B3C6Du;
        h ^= h >> 12;
        h *= 0x297A2D39u;
        h ^= h >> 15;
        // The top 24 bits are divided by 2^24. A float holds every 24-bit integer exactly, so the
        // largest result, (2^24 - 1) / 2^24, stays below 1.
        return (h >> 8) / 16777216f;
    }

    /// <summary>
    /// The next whole number from min up to but not including max (min when the range is empty).
    /// </summary>
    public int Range(int min, int max)
    {
        // For example, Range(3, 7) with Value 0.99 gives 3 + (int)3.96 = 6, so 7 is never
        // returned.
        return max <= min ? min : min + (int)(Value() * (max - min));
    }
}
