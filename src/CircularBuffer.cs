/// <summary>
/// Keeps the newest items up to its capacity; enqueueing into a full buffer drops the oldest.
/// </summary>
public class CircularBuffer<T>
{
    private readonly T[] items;
    private int start;

    public CircularBuffer(int capacity)
    {
        items = new T[capacity];
    }

    public int Count { get; private set; }

    /// <summary>
    /// The item at index, 0 being the oldest.
    /// </summary>
    public T this[int index]
    {
        // The index must be below Count. Higher indexes wrap around into old or default slots.
        get { return items[(start + index) % items.Length]; }
    }

    public void Enqueue(T item)
    {
        if (Count < items.Length)
        {
            items[(start + Count) % items.Length] = item;
            Count++;
        }
        else
        {
            // When full, start holds the oldest item. It is overwritten, and start moves on so the
            // next-oldest becomes index 0.
            items[start] = item;
            start = (start + 1) % items.Length;
        }
    }
}
