// Stand-in for spine-csharp's ExposedList<T> (Spine): a list whose backing array and count are
// public, as the game reads them (Count, Items).
namespace Spine
{
	public class ExposedList<T>
	{
		public T[] Items = new T[4];
		public int Count;
	}
}
