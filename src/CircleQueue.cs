///<summary>
///循环队列：
///	环形结构的FIFO队列
///	Push：入队，若当前Count == 队列容量 则覆盖队头元素
///	Pop ：出队
///	[Item]：支持index下标访问，0号下标对应最先入队的元素
///</summary>
using System.Text;

/// <summary>
/// 循环队列
/// </summary>
public class CircleQueue<T>
{
    /// <summary>
    /// Fixed-size storage; the capacity never grows, and once full each Push overwrites the oldest
    /// item.
    /// </summary>
    private T[] data;
    /**队头，队尾指针：
	 * 队空时，head == tail
	 * 队非空时，head指向了实际队头，tail指向了下一次入队后的队尾
	 */
    private int head, tail;
    /// <summary>
    /// Number of items stored, from 0 up to data.Length.
    /// </summary>
    private int size;

    public CircleQueue(int cap)
    {
        data = new T[cap];
        head = 0; tail = 0; size = 0;
    }

    public int Count
    {
        get { return size; }
    }

    /// <summary>
    /// Example with capacity 3: after pushing a, b and c, head and tail are both 0; pushing d
    /// writes slot 0, moves tail to 1, and moves head with it, so the order becomes b, c, d.
    /// </summary>
    public void Push(T val)
    {
        data[tail] = val;
        tail = NextIndex(tail);
        if (size == data.Length)
            head = tail;
        else
            ++size;
    }

    /// <summary>
    /// Returns false and sets val to default on an empty queue; the freed slot is cleared so the
    /// array does not keep the old item.
    /// </summary>
    public bool Pop(out T val)
    {
        val = default(T);
        if (size == 0) return false;
        val = data[head];
        data[head] = default(T);
        head = NextIndex(head);
        --size;
        return true;
    }

    /// <summary>
    /// On an empty queue this returns default(T), just like a stored default value would.
    /// </summary>
    public T Pop()
    {
        T val;
        Pop(out val);
        return val;
    }

    public T this[int idx]
    {
        // Index 0 is the oldest item. The index is wrapped but not checked against Count, so a
        // past-the-end index reads a stale or cleared slot.
        get { return data[((head + idx) % data.Length)]; }
    }

    private int NextIndex(int idx)
    {
        return idx + 1 >= data.Length ? 0 : idx + 1;
    }
    private int PrevIndex(int idx)
    {
        return idx == 0 ? data.Length - 1 : idx - 1;
    }


    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(base.ToString());
        sb.Append("{ ");
        // Lists the raw slots in storage order, empty ones included, not in queue order.
        for (int i = 0; i < data.Length; i++)
        {
            if (i != 0) sb.Append(", ");
            var val = data[i];
            sb.Append(val);
        }
        sb.Append(" }");
        return sb.ToString();
    }

    public T TailValue
    {
        get
        {
            if (size == 0) return default(T);
            // tail points one past the newest item, so the newest item sits at the slot before it.
            return data[PrevIndex(tail)];
        }
    }

    public T FrontValue
    {
        get
        {
            if (size == 0) return default(T);
            return data[head];
        }
    }

}
