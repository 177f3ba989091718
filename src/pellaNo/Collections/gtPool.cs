using pellaNo.Objects;

namespace pellaNo.Collections
{
	/// <summary>
	/// Class for managing an object pool.
	/// </summary>
	public class gtPool<T> where T : class, new()
	{
		/// <summary>
		/// Callback for iterating through pool items.
		/// </summary>
		public delegate bool gtPoolIterationCb(T pItem, object pUserData);
		
		/// <summary>
		/// Linked list container for pool items.
		/// </summary>
		public class gtPoolUnit
		{
			/// <summary>
			/// The item.
			/// </summary>
			public T 				value;
			/// <summary>
			/// Links the unit into either the dead list or the alive list; a unit is in exactly one
			/// at a time.
			/// </summary>
			public gtPoolUnit		next;
			public gtPoolUnit		prev;
			/// <summary>
			/// True while the unit is reserved; cleared on release.
			/// </summary>
			public bool				isValid;
			
			public gtPoolUnit()
			{
				// Every value is allocated once, up front, and reused; releasing never frees it,
				// so callers must reinitialise after Reserve.
				value = new T();
			}
		}
		
		/// <summary>
		/// How many items are currently contained by the pool. 
		/// </summary>
		/// <value>
		/// The count number.
		/// </value>
		public int Count 
		{ 
			get {  return count; }
		}
		
		/// <summary>
		/// How big the pool is. 
		/// </summary>
		/// <value>
		/// The size number.
		/// </value>
		public int Size 
		{ 
			get {  return units != null ? units.Length : 0; }
		}
		
		private gtPoolUnit		deadPool;
		private gtPoolUnit		alivePool;
		private gtPoolUnit		endUnit;
		
		private gtPoolUnit[]	units;
		private int 			count;

		private void Populate()
		{
			// Built back to front so each unit can link to the one after it; the dead list starts
			// as units[0] through units[size - 1] in order.
			for (int i = units.Length - 1; i >= 0; i--)
			{
				units[i] = new gtPoolUnit();
				if (i < units.Length - 1)
				{
					units[i].next = units[i + 1];
				}
				else
				{
					units[i].next = null;
				}
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="gtPool`1"/> class.
		/// </summary>
		/// <param name='size'>
		/// Size.
		/// </param>
		public gtPool(int size)
		{
			// A size of zero fails at units[0] below, so the pool needs at least one slot.
			units = new gtPoolUnit[size];
			Populate();
			
			deadPool = units[0];
			alivePool = null;
			endUnit = null;
			count = 0;
		}
		
		/// <summary>
		/// Logs if items are still reserved but clears the lists anyway; any later Reserve throws
		/// because deadPool is null.
		/// </summary>
		public void Destroy()
		{
			if (alivePool != null)
			{
				gtLogger.LogError("collections", gtErrorCode.BadData, string.Empty);
			}
			
			deadPool = null;
			units = null;
		}
		
		/// <summary>
		/// Check if you can reserve memory.
		/// </summary>
		/// <returns>
		/// The reserve.
		/// </returns>
		public bool CanReserve()
		{
			return !(deadPool == null);
		}
		
		/// <summary>
		/// Reserve memory from the pool and return the value. You need to initialize the memory after you reserve it.
		/// </summary>
		/// <returns>
		/// The reserve.
		/// </returns>
		public T Reserve()
		{
			if (deadPool == null)
			{
				throw new System.OutOfMemoryException();
			}
			
			// pull from the dead pool
			gtPoolUnit move = deadPool;
			// Take the head of the dead list and push it on the head of the alive list, so the
			// newest item is always iterated first.
			deadPool = deadPool.next;
			move.prev = null;
			
			// push onto the alive pool
			move.next = alivePool;
			if (alivePool != null)
			{
				alivePool.prev = move;
			}
			
			alivePool = move;
			
			// for fast iteration keep a count of how many items are in the pool
			if (endUnit == null)
			{
				endUnit = move;
			}
			
			count++;
			
			move.isValid = true;
			
			return move.value;
		}
		
		/// <summary>
		/// Reserve memory from the pool and return the value. Use this version of reserve when you want to stash the return value in preparation for shuffling. You need to initialize the memory after you reserve it.
		/// </summary>
		/// <param name="val">
		/// Value.
		/// </param>
		/// <returns>
		/// The reserve.
		/// </returns>
		public T Reserve(out T val)
		{
			T reserved = Reserve();
			val = reserved;
			return reserved;
		}

		/// <summary>
		/// Releases all elements in the pool, calling the supplied callback for each element. Useful for cleanup.
		/// </summary>
		/// <param name="cleanupCb">
		/// Callback.
		/// </param>
		public void ReleaseAll(gtPoolIterationCb cleanupCb, object userData)
		{
			// tear through the pool back to front
			gtPoolUnit gtPoolUnit = alivePool;
			while (gtPoolUnit != null)
			{
				if (cleanupCb != null)
				{
					cleanupCb(gtPoolUnit.value, userData);
				}
				
				// prepare to move to the next pool unit
				gtPoolUnit next = gtPoolUnit.next;
				
				// return the pool uint to the dead pool
				gtPoolUnit.next = deadPool;
				deadPool = gtPoolUnit;
				
				// prev is left stale on released units; Reserve clears it before reuse.
				gtPoolUnit.isValid = false;
				
				gtPoolUnit = next;
			}
			
			alivePool = null;
			endUnit = null;
			count = 0;
		}
		
		/// <summary>
		/// Releases all elements in the pool.
		/// </summary>
		public void ReleaseAll()
		{
			ReleaseAll(null, null);
		}
	
		/// <summary>
		/// Releases the memory reserved for the provided value. O(n)
		/// </summary>
		/// <param name='value'>
		/// Value.
		/// </param>
		public void Release(T value)
		{
			Release(null, value);
		}
		
		/// <summary>
		/// Releases the memory reserved for the provided value. O(n) Also takes a callback for cleanup.
		/// </summary>
		/// <param name='cleanupCb'>
		/// Cleanup callback.
		/// </param>
		/// <param name='value'>
		/// Value to release.
		/// </param>
		public void Release(gtPoolIterationCb cleanupCb, T value)
		{
			// Linear search by reference; a value not currently reserved, including one already
			// released, is logged and ignored.
			gtPoolUnit target = GetPoolUnitFromValue(value);
			
			if (target == null)
			{
				gtLogger.LogError("collections", gtErrorCode.BadHandle, string.Empty);
				return;
			}
			
			if (cleanupCb != null)
			{
				cleanupCb(target.value, null);
			}
			
			// prepare for reordering
			if (target == endUnit)
			{
				endUnit = endUnit.prev;
			}
			
			gtPoolUnit prev = target.prev;
			gtPoolUnit next = target.next;
			if (prev != null)
			{
				prev.next = next;
				if (next != null)
				{
					next.prev = prev;
				}
			}
			else
			{
				// target is the head
				alivePool = next;
				if (next != null)
				{
					next.prev = null;
				}
			}
			
			// move the numbered unit into the dead pool for reuse later
			target.isValid = false;
			target.next = deadPool;
			deadPool = target;
			
			count--;
		}
		
		/// <summary>
		/// Gets the last element in the pool.
		/// </summary>
		/// <returns>
		/// The end.
		/// </returns>
		public T GetEnd()
		{
			return endUnit == null ? default(T) : endUnit.value;
		}
		
		/// <summary>
		/// Gets the pool iterator.
		/// </summary>
		/// <returns>
		/// The iterator.
		/// </returns>
		public gtPoolIterator<T> GetIterator()
		{
			return new gtPoolIterator<T>(this);
		}
		
		/// <summary>
		/// Check if an iteration has a next element (repeated calls will return until all elements have returned true).
		/// </summary>
		/// <returns>
		/// <c>true</c>, if has next was iterationed, <c>false</c> otherwise.
		/// </returns>
		/// <param name='last'>
		/// Last element.
		/// </param>
		public bool IterationHasNext(T last)
		{
			// first round?
			if (last == null)
			{
				return !(alivePool == null);
			}

			// last must still be reserved: if it was released during iteration the lookup returns
			// null and this throws.
			gtPoolUnit current = GetPoolUnitFromValue(last);
			
			return !(current.next == null);
		}
		
		/// <summary>
		/// Gets the next element in the iteration.
		/// </summary>
		/// <returns>
		/// The next iteration element.
		/// </returns>
		/// <param name='last'>
		/// Last element in the iteration.
		/// </param>
		public T IterationNext(T last)
		{
			// first round?
			if (last == null)
			{
				return alivePool == null ? default(T) : alivePool.value;
			}

			gtPoolUnit current = GetPoolUnitFromValue(last);
			
			return current.next == null ? default(T) : current.next.value;
		}
		
		/// <summary>
		/// Gets the previous iteration element.
		/// </summary>
		/// <returns>
		/// The previous iteration.
		/// </returns>
		/// <param name='last'>
		/// Last element in the iteration.
		/// </param>
		public T IterationPrevious(T last)
		{
			// first round?
			if (last == null)
			{
				// Stepping back from the start gives the head, same as stepping forward, so Prev
				// on a fresh iterator returns the first item.
				return alivePool == null ? default(T) : alivePool.value;
			}

			gtPoolUnit current = GetPoolUnitFromValue(last);
			
			return current.prev == null ? default(T) : current.prev.value;
		}
		
		/// <summary>
		/// Gets a pool unit at random.
		/// </summary>
		/// <returns>
		/// The random.
		/// </returns>
		public T GetRandom()
		{
			if (alivePool == null)
			{
				return default(T);
			}
			
			gtPoolUnit	current	= alivePool;
			// Picks an index from 0 to count - 1, since the int overload of Random.Range excludes
			// the upper bound, then walks that many links.
			int 		size	= UnityEngine.Random.Range(0, count);
			
			for (int i = 0; i < size; i++)
			{
				current = current.next;
				if (current == null)
				{
					return default(T);
				}
			}
			
			return current.value;
		}

		/// <summary>
		/// Bounded by count so a broken link cannot loop forever; the cost is O(n) for every
		/// iteration step that uses it.
		/// </summary>
		private gtPoolUnit GetPoolUnitFromValue(T value)
		{
			if (alivePool != null)
			{
				gtPoolUnit step = alivePool;
				for (int i = 0; i < count; i++)
				{
					if (step.value == value)
					{
						return step;
					}
					
					step = step.next;
					if (step == null)
					{
						break;
					}
				}
			}
			
			return null;
		}
	}
}
