namespace General
{
    using Welremex;
	using Welremex.Collections;
	using System;

	/// <summary>
	/// <see cref="IsAlive"/> --
	/// <see cref="IsQuiting"/> --
	/// <see cref="IsQuitQueued"/> --
	/// <see cref="OnQuit(int, System.Action, string)"/> --
	/// <see cref="QueueKill"/> --
	/// <see cref="Kill"/>
	/// </summary>
    public static class Application
    {
        /// <summary>
        /// Set only by QueueKill; nothing in this class reads it except IsQuitQueued, and nothing
        /// clears it.
        /// </summary>
        private static bool isQuitQueued = false;
        private static bool isAlive = true;
        private static bool isQuiting = false;

        /// <summary>
        /// Whether the application is alive, e.g. if the <see cref="Kill"/> function has returned or not
        /// </summary>
        public static bool IsAlive 
		{ 
			get 
			{ 
				return isAlive; 
			} 
		}

        /// <summary>
        /// Whether the application has recieved a quit command and is now running <see cref="Kill"/>
        /// </summary>
        public static bool IsQuiting 
		{ 
			get 
			{ 
				return isQuiting; 
			} 
		}

        /// <summary>
        /// Whether the application is scheduled for quitting
        /// </summary>
        public static bool IsQuitQueued 
		{ 
			get 
			{ 
				return isQuitQueued; 
			} 
		}

        /// <summary>
        /// Queue a function by <paramref name="order"/> to be invoked on closing
        /// </summary>
        /// <param name="order"></param>
        /// <param name="doThing"></param>
		/// <param name="description"></param>
        public static void OnQuit(int order, Action doThing, string description)
        {
            OnQuitActions.Add(order, new OnQuitAction(doThing, description));
        }

        /// <summary>
        /// queue for quiting on next tick
        /// </summary>
        public static void QueueKill()
        {
            isQuitQueued = true;
        }

        /// <summary>
        /// Immediatly kill the program <para>This will invoke all registered OnQuit <see cref="Action"/> in order</para>
        /// </summary>
        public static void Kill()
        {
			// Kill runs the quit actions once; a later call after isAlive is false does nothing.
			if (isAlive)
			{
				isQuiting = true;
				// The loop checks Count on every pass, so actions added through OnQuit while
				// draining still run, numbered past initialCount in the log.
				int initialCount = OnQuitActions.Count;
				int n = 0;
				while (OnQuitActions.Count > 0)
				{
					// The try is inside the loop, so one throwing action is logged and the
					// remaining actions still run.
					try
					{
						//Used to accept the actions from lowest to highest order
						OnQuitAction action = OnQuitActions.ExtractValueMin();
						action.Invoke(n++, initialCount);
					}
					catch (Exception e)
					{
						Log.WriteException("Exception in OnQuit action: ", e);
					}
				}
				Log.Write("OnQuit complete.");
				isAlive = false;
			}
			
        }

        /// <summary>
        /// The a &lt; b comparer makes ExtractValueMin return the lowest order first.
        /// </summary>
        private static BinaryHeap<int, OnQuitAction> OnQuitActions = new BinaryHeap<int, OnQuitAction>(20, (a, b) => a < b);

        private struct OnQuitAction
        {
            private readonly Action action;
			private readonly string description;

			public OnQuitAction(Action action, string description)
			{
				this.action = action;
				this.description = description;
			}

            public void Invoke(int idx, int idxMax)
            {
				// idx is zero-based, so the first of three actions logs as "#1/3".
				Log.Write("Invoking OnQuitAction #{0}/{1}: {2}", idx+1, idxMax, description);
				action.Invoke();
            }
        }
    }
}
