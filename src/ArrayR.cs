using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A reusable list: an array that grows by a fixed step and keeps its storage when emptied
/// (ClearCount), so that lists rebuilt every frame allocate nothing. Only the first Count items
/// are in the list: the indexer, foreach and the copies see those only.
/// </summary>
public class ArrayR<T> : IEnumerable<T>
{
	T[] data;
	int count;
	int enlargeStep;

	/// <summary>
	/// A list of initSize default items, growing by enlargeStep items at a time.
	/// </summary>
	public ArrayR(int initSize, int enlargeStep)
	{
		this.enlargeStep = Math.Max(1, enlargeStep);
		count = Math.Max(0, initSize);
		data = new T[Math.Max(count, this.enlargeStep)];
	}

	/// <summary>
	/// A list holding a copy of the given items (none when null), growing by enlargeStep items.
	/// </summary>
	public ArrayR(T[] initData, int enlargeStep)
	{
		this.enlargeStep = Math.Max(1, enlargeStep);
		count = (initData != null) ? initData.Length : 0;
		data = new T[Math.Max(count, this.enlargeStep)];
		if (count > 0)
		{
			Array.Copy(initData, data, count);
		}
	}

	public int Count
	{
		get { return count; }
	}

	public T this[int idx]
	{
		get
		{
			if ((uint) idx >= (uint) count)
			{
				throw new ArgumentOutOfRangeException("idx");
			}
			return data[idx];
		}
		set
		{
			if ((uint) idx >= (uint) count)
			{
				throw new ArgumentOutOfRangeException("idx");
			}
			data[idx] = value;
		}
	}

	public T LastElement
	{
		get { return this[count - 1]; }
		set { this[count - 1] = value; }
	}

	public void Add(T item)
	{
		if (count == data.Length)
		{
			Array.Resize(ref data, data.Length + enlargeStep);
		}
		data[count++] = item;
	}

	/// <summary>
	/// Empties the list and keeps its storage (the items stay referenced until overwritten).
	/// </summary>
	public void ClearCount()
	{
		count = 0;
	}

	/// <summary>
	/// Empties the list. clearData also forgets the stored items (so they can be collected);
	/// shrink also gives back the storage beyond one enlarge step.
	/// </summary>
	public void Clear(bool clearData, bool shrink)
	{
		if (shrink && data.Length > enlargeStep)
		{
			data = new T[enlargeStep];
		}
		else if (clearData)
		{
			Array.Clear(data, 0, data.Length);
		}
		count = 0;
	}

	public void RemAt(int idx)
	{
		if ((uint) idx >= (uint) count)
		{
			throw new ArgumentOutOfRangeException("idx");
		}
		count--;
		if (idx < count)
		{
			Array.Copy(data, idx + 1, data, idx, count - idx);
		}
		data[count] = default(T);
	}

	public void RemLast(int num)
	{
		if (num <= 0)
		{
			return;
		}
		int newCount = Math.Max(0, count - num);
		Array.Clear(data, newCount, count - newCount);
		count = newCount;
	}

	/// <summary>
	/// Removes the item at idx by moving the last item into its place (the order is not kept).
	/// </summary>
	public void ReplaceWithLast(int idx)
	{
		if ((uint) idx >= (uint) count)
		{
			throw new ArgumentOutOfRangeException("idx");
		}
		count--;
		data[idx] = data[count];
		data[count] = default(T);
	}

	public int FindByValue(T val)
	{
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < count; i++)
		{
			if (comparer.Equals(data[i], val))
			{
				return i;
			}
		}
		return -1;
	}

	public int FindByPredicate(Predicate<T> match)
	{
		for (int i = 0; i < count; i++)
		{
			if (match(data[i]))
			{
				return i;
			}
		}
		return -1;
	}

	public T[] GetDataCopy()
	{
		T[] copy = new T[count];
		Array.Copy(data, copy, count);
		return copy;
	}

	/// <summary>
	/// The storage itself. With trim, the storage is first cut to the items of the list, so the
	/// array returned holds exactly Count items; without, it may hold more than Count.
	/// </summary>
	public T[] GetData(bool trim)
	{
		if (trim && data.Length != count)
		{
			Array.Resize(ref data, count);
		}
		return data;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < count; i++)
		{
			yield return data[i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
