namespace pellaNo.Collections
{
	/// <summary>
	/// Class for iterating over pool elements.
	/// </summary>
	public class gtPoolIterator<T> where T : class, new()
	{
		private gtPool<T>	parent;
		/// <summary>
		/// Null means before the first element; a null from Next marks the end and restarts the
		/// walk on the following call.
		/// </summary>
		private T 			currentValue;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="pellaNo.Collections.gtPoolIterator`1"/> class.
		/// </summary>
		/// <param name="parent">
		/// Parent.
		/// </param>
		public gtPoolIterator(gtPool<T> parent)
		{
			this.parent = parent;
		}
		
		/// <summary>
		/// Check the iterator for another value;
		/// </summary>
		/// <returns>
		/// <c>true</c>, if next was hased, <c>false</c> otherwise.
		/// </returns>
		public bool HasNext()
		{
			// Each step re-searches the pool for currentValue, so a full pass over n items costs
			// O(n squared).
			return parent.IterationHasNext(currentValue);
		}
		
		/// <summary>
		/// Get the next value in the iterator.
		/// </summary>
		/// <returns>
		/// The next value.
		/// </returns>
		public T Next()
		{
			currentValue = parent.IterationNext(currentValue);
			return currentValue;
		}
		
		/// <summary>
		/// Get the previous value in the iterator.
		/// </summary>
		/// <returns>
		/// The previous value.
		/// </returns>
		public T Prev()
		{
			currentValue = parent.IterationPrevious(currentValue);
			return currentValue;
		}

		/// <summary>
		/// Advances in place and returns the same object, so prefix and postfix use both yield the
		/// moved iterator.
		/// </summary>
		public static gtPoolIterator<T> operator ++(gtPoolIterator<T> iter) 
        {
			iter.currentValue = iter.parent.IterationNext(iter.currentValue);
            return iter;
        }
		
		/// <summary>
		/// Stepping back from the head yields null, which resets the iterator to before the start.
		/// </summary>
		public static gtPoolIterator<T> operator --(gtPoolIterator<T> iter) 
        {
			iter.currentValue = iter.parent.IterationPrevious(iter.currentValue);
            return iter;
        }
	}
}
