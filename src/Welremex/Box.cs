/*
 * Holds one value of any type in a class, so it can be shared and changed through a reference.
 */
namespace Welremex
{
	public class Box<T>
	{
		public T Item;

		public Box(T item)
		{
			this.Item = item;
		}
	}
}
