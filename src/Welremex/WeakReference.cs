namespace Welremex
{
	public class WeakReference<T> where T : class
	{
		private readonly System.WeakReference<T> reference;

		public WeakReference(T target)
		{
			this.reference = new System.WeakReference<T>(target);
		}

		public bool IsAlive
		{
			get
			{
				T target;
				return this.reference.TryGetTarget(out target);
			}
		}

		public bool TryGetValue(out T target)
		{
			return this.reference.TryGetTarget(out target);
		}
	}
}
