// Stand-in for spine-csharp's ExposedList<T> (Spine): a list whose backing array and count are
// public, as the game reads them (Count, Items).
using System;

namespace Spine
{
	public class ExposedList<T>
	{
		public T[] Items = new T[4];
		public int Count;

		public void Add(T item)
		{
			if (Count == Items.Length)
				Array.Resize(ref Items, Items.Length * 2);
			Items[Count++] = item;
		}
	}
}
