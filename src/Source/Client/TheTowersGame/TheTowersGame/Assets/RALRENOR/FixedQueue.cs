using System;

/// <summary>
/// A constant queue with a fixed buffer length.
/// </summary>
public class FixedQueue<T>
{
    /// <summary>
    /// Circular buffer. m_start is the front and m_end the next free slot. They are equal both when
    /// empty and when full, so m_count tells the two apart.
    /// </summary>
    private T[] m_buffer;
    private int m_end;
    private int m_start;
    private int m_count;

    public int Count { get { return m_count; } }

    /// <summary>
    /// A constructor that takes in the bounded size of the queue.
    /// </summary>
    /// <param name="size">The size of the buffer queue we want.</param>
    public FixedQueue(int size)
    {
        // A size of 0 makes every Enqueue throw "full". A negative size throws here.
        m_buffer = new T[size];
        m_start = 0;
        m_end = 0;
        m_count = 0;
    }

    /// <summary>
    /// Allows us to look at the first element in the queue.
    /// </summary>
    /// <returns>The item in the queue.</returns>
    public T Peek()
    {
        if (m_count == 0)
        {
            throw new SystemException("FixedPriorityQueue is empty - can't peek");
        }
        return m_buffer[m_start];
    }

    /// <summary>
    /// This method allows us to add items to the end of the queue.
    /// </summary>
    /// <param name="item">The item we want to add to the queue.</param>
    public void Enqueue(T item)
    {
        if (m_count == m_buffer.Length) { throw new SystemException("FixedPriorityQueue is full"); }

        m_buffer[m_end] = item;
        // Wraps around: with size 4, m_end 3 moves to 0.
        m_end = (m_end + 1) % m_buffer.Length;

        m_count++;
    }

    /// <summary>
    /// This method returns the node at the front of the queue and removes it from the buffer.
    /// </summary>
    /// <returns>The front most item in the queue.</returns>
    public T Dequeue()
    {
        if (m_count == 0)
        {
            throw new SystemException("FixedPriorityQueue is empty - can't dequeue");
        }
        var result = m_buffer[m_start];
        // The slot is not cleared, so a dequeued item stays referenced until it is overwritten or
        // Clear runs.
        m_start = (m_start + 1) % m_buffer.Length;

        m_count--;

        return result;
    }

    /// <summary>
    /// This method allows us to empty the queue.
    /// </summary>
    public void Clear()
    {
        // Resets every slot, so the buffer holds no references to old items.
        for (int i = 0; i < m_buffer.Length; i++)
            m_buffer[i] = default(T);

        m_end = m_start = m_count = 0;
    }
}
