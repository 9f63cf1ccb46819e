using System;

namespace DriftwoodIsland
{
	/// <summary>
	/// An item kept in a binary heap: it knows its place in the heap and compares with the others.
	/// </summary>
	public interface IHeapItem<T> : IComparable<T>
	{
		int HeapIndex { get; set; }
	}
}
