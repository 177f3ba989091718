/*
 * Wraps the untyped Hashtable so that values stored under int or uint keys come back already cast
 * to T. The indexers read a missing key as default(T) and write by adding or replacing. Every Add
 * overload logs a duplicate key and overwrites the entry instead of throwing.
 */
using System;
using System.Collections;
using pellaNo.Objects;

namespace pellaNo.Collections
{
	// auto casting helper for Hashtable
	[Serializable]
	public class gtHashTable<T> : Hashtable
	{
		public gtHashTable() : base()
		{

		}
		
		public gtHashTable(int capacity) : base(capacity)
		{
			
		}
		
		public new T this[int key] 
		{
	    	get 
			{
		    	// A missing key yields default(T), such as 0 for int values, so an absent key and
		    	// a stored default look the same.
		    	return ContainsKey( key ) ? (T)base[key] : default(T);
	    	}

	    	set 
			{
		        if ( ContainsKey( key ) )
		        {
			        base[key] = value;
		        }
		        else
		        {
		        	Add( key, value );
		        }
	    	}
	    }
		
		public T this[uint key] 
		{
	    	get 
			{
		    	// The unchecked cast wraps large keys: 4294967295u becomes -1, so it shares an
		    	// entry with key -1.
		    	return this[(int)key];
	    	}

	    	set 
			{
		    	this[(int)key] = value;
	    	}
	    }
		
		public override void Add(object key, object value)
		{
			// The value's exact runtime type must be T, so an instance of a subclass of T is
			// rejected with BadData.
			if ( (key.GetType() == typeof(int) || key.GetType() == typeof(uint) ) 
            &&  value.GetType() == typeof(T) )
			{
				if (!ContainsKey( key ))
				{
					base.Add(key, value);					
				}
				else
				{
					gtLogger.LogError("collections", gtErrorCode.Duplicate, string.Empty);
					this[key] = value;
				}
			}
			else
			{
				gtLogger.LogError("collections", gtErrorCode.BadData, string.Empty);
				
				throw new gtException("The values passed to the hash table are not of the correct type (" + typeof(int).ToString () + ", " + typeof(T).ToString () + ").", gtErrorCode.BadData);
			}
		}

		public void Add(int key, T value)
		{
			if ( !ContainsKey( key ) )
			{
				base.Add(key, value );
			}
			else
			{
				gtLogger.LogError("collections", gtErrorCode.Duplicate, string.Empty);
				this[key] = value;
			}
		}
		
		/// <summary>
		/// Boxed uint and int keys are different Hashtable keys, so a uint key is stored cast to
		/// int, matching the uint indexer; Add(5u, v) and this[5] refer to the same entry.
		/// </summary>
		public void Add(uint key, T value)
		{
			if ( !ContainsKey( (int)key ) )
			{
				base.Add((int)key, value );
			}
			else
			{
				gtLogger.LogError("collections", gtErrorCode.Duplicate, string.Empty);
				this[key] = value;
			}
		}
	}
}
