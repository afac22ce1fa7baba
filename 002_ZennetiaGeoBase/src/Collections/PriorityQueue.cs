using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Collections
{
	/// <summary>
	/// Represents a binary heap which can be used to create priority queues.
	/// </summary>
	internal class PriorityQueue<TItem>
	{
		/// <summary>
		/// Binary heap in array form: the children of i are at 2i+1 and 2i+2, and its parent is at
		/// (i-1)/2.
		/// </summary>
		private List<TItem> _internalHeap;
		/// <summary>
		/// A positive result means the first argument must sit below the second, so the item that
		/// compares lowest is at index 0.
		/// </summary>
		private Function<int, TItem, TItem> _priorityComparer;

		/// <summary>
		/// Creates an empty priority queue.
		/// </summary>
		internal PriorityQueue(Function<int, TItem, TItem> priorityComparer)
		{
			_internalHeap = new List<TItem>();
			_priorityComparer = priorityComparer;
		}

		/// <summary>
		/// Returns the number of items in the queue.
		/// </summary>
		internal int Count
		{
			get { return _internalHeap.Count; }
		}

		/// <summary>
		/// Adds an item to this priority queue.
		/// </summary>
		/// <param name="item">The item to add.</param>
		internal void Enqueue(TItem item)
		{
			// Sift up: start one past the end and move parents down while they rank after the new
			// item. The slot found then takes the item.
			int index = Count;
			for(int parentIndex = (index-1)/2; index > 0 && _priorityComparer(_internalHeap[parentIndex], item) > 0;
				index = parentIndex, parentIndex = (index-1)/2) 
			{
				SetAt(index, _internalHeap[parentIndex]);
			}
			SetAt(index, item);
		}

		/// <summary>
		/// Writing at index Count appends the item. This is how Enqueue grows the list when no
		/// parent moved.
		/// </summary>
		private void SetAt(int index, TItem item)
		{
			if(index >= Count)
			{
				_internalHeap.Add(item);
			}
			else
			{
				_internalHeap[index] = item;
			}
		}

		/// <summary>
		/// Removes and returns the next item from this queue.
		/// </summary>
		/// <returns>The next item in this queue based on the sorting provided in the constructor.</returns>
		internal TItem Dequeue()
		{ 
			if(Count > 0)
			{
				TItem frontItem = _internalHeap[0];
				RemoveAtIndex(0);
				return frontItem;
			}
			else
			{
				// An empty queue gives default(TItem) rather than throwing, so a null or zero
				// result can't be told apart from a stored one.
				return default(TItem);
			}
		}

		/// <summary>
		/// Returns without removing the next item in this queue.
		/// </summary>
		/// <returns>The next item in this queue according to the sorting provided in the constructor.</returns>
		internal TItem Peek()
		{
			// Same empty rule as Dequeue: default(TItem) when nothing is queued.
			return (Count > 0) ? _internalHeap[0] : default(TItem);
		}

		/// <summary>
		/// The last item is taken out and then sifted down from the given index, filling the hole.
		/// The item is only moved downward.
		/// </summary>
		private void RemoveAtIndex(int index)
		{
			// Remove the last item in our heap and store it.
			TItem lastItem = _internalHeap[Count - 1];
			_internalHeap.RemoveAt(Count - 1);

			//If we removed the last item, then we're done.
			if(index == Count) return;
			
			//Otherwise we need to percolate things down as required.

			bool inPosition = false;
			
			// Left child of the current slot.
			int index2 = index * 2 + 1;

			while(!inPosition && index2 < Count)
			{
				int index2a = index2 + 1;
				int index2b = index2;

				//If there is a node on the right and it has 
				//higher priority than the node on the left....
				if(index2a < Count &&
					_priorityComparer(_internalHeap[index2], _internalHeap[index2a]) > 0)
				{
					//Grab the right node instead.
					index2b = index2a;
				}

				//See if we're in the correct position now.
				inPosition = _priorityComparer(lastItem, _internalHeap[index2b]) <= 0;

				
				// Move the preferred child up into the hole and keep descending from that child's
				// slot.
				if(!inPosition)
				{
					//Write it out, and update our indexes.
					_internalHeap[index] = _internalHeap[index2b];
					index = index2b;
					index2 = index * 2 + 1;
				}		
			}
			//This is the correct position for this item. so slam it in.
			_internalHeap[index] = lastItem;
		}

		/// <summary>
		/// Removes an item from the queue.
		/// </summary>
		/// <param name="itemPredicate">A predicate that examines an item to determine if it should be removed. The first item for which this function returns true will be removed.</param>
		/// <returns><code>True</code> if an item was removed.</returns>
		internal bool Remove(Predicate<TItem> itemPredicate)
		{
			// Linear search in heap order, so "first" means first in the array, not first by
			// priority.
			var index = _internalHeap.FindIndex(itemPredicate);
			if (index >= 0)
			{
				RemoveAtIndex(index);
				if (index < Count)
				{
					// The item that filled the hole may rank before the hole's parent, so sift it up.
					TItem movedItem = _internalHeap[index];
					while (index > 0 && _priorityComparer(_internalHeap[(index - 1) / 2], movedItem) > 0)
					{
						_internalHeap[index] = _internalHeap[(index - 1) / 2];
						index = (index - 1) / 2;
					}
					_internalHeap[index] = movedItem;
				}
				return true;	
			}
			return false;
		}
	}	
}
