using System.Collections.Generic;
using UnityEngine;

namespace Union.Common
{
	/////////////////////////////////////////////////////////////////
	/// <summary>Extended intended to be used as stack</summary>
	public class StackList<T> : List<T>
	{
		/// <summary>Push a new item to be added</summary>
		/// <remarks>Call this Push</remarks>
		public void Push(T item)
		{
			Add(item);
		}

		/// <summary>Removes the last, takes and returns it</summary>
		/// <returns>The last added, can be dafault or null in case of empty stack</returns>
		public T Pop()
		{
			if (Count > 0)
			{
				T item = this[Count-1];
				RemoveAt(Count - 1);
				return item;
			}
			// An empty stack returns default(T), so a stored null or zero cannot be told apart
			// from empty.
			return default(T);
		}
	}
}
