using System;
using System.Collections.Generic;
using Welremex.Threading;

namespace Welremex
{
	/// <summary>
	/// A thread-safe pool of reusable objects with a maximum capacity
	/// </summary>
	public class ThreadedObjectPool<T>
	{
		private int maxCapacity;
		private Stack<T> objects;
		private Func<T> objectConstructor;
		private Action<T> objectResetter;
		private Action<T> objectDisposer;
		private SpinLock spinLock;

		public ThreadedObjectPool(Func<T> constructor, int maxCapacity, Action<T> resetter = null, Action<T> disposer = null)
		{
			// Initial stack capacity is limited to 50; the pool can still grow up to maxCapacity.
			objects = new Stack<T>(maxCapacity < 50 ? maxCapacity : 50);
			objectConstructor = constructor;
			objectResetter = resetter;
			objectDisposer = disposer;
			this.maxCapacity = maxCapacity;
		}

		/// <summary>
		/// Takes an object from the pool, or constructs a new one if the pool is empty
		/// </summary>
		public T Get()
		{
			spinLock.Enter();
			try
			{
				if (objects.Count > 0)
				{
					// The constructor runs outside the lock, so slow construction does not block
					// other threads.
					return objects.Pop();
				}
			}
			finally
			{
				spinLock.Exit();
			}
			return objectConstructor();
		}

		/// <summary>
		/// Resets the object and puts it back in the pool; disposes it if the pool is full
		/// </summary>
		public void Return(T obj)
		{
			// Resetting happens outside the lock, and even for objects that end up disposed.
			if (objectResetter != null)
			{
				objectResetter(obj);
			}

			spinLock.Enter();
			try
			{
				if (objects.Count < maxCapacity)
				{
					objects.Push(obj);
					return;
				}
			}
			finally
			{
				spinLock.Exit();
			}

			// Objects over capacity are disposed outside the lock, or just dropped when no
			// disposer is given.
			if (objectDisposer != null)
			{
				objectDisposer(obj);
			}
		}
	}
}
