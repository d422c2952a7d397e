using System;

namespace Welremex
{
	/// <summary>
	/// Provides functionality for time bound actions
	/// </summary>
	public static class Time
	{
		private const double OneOverTicksPerSecond = 1.0 / TimeSpan.TicksPerSecond;
		private const double OneOverTicksPerMilliSecond = 1.0 / TimeSpan.TicksPerMillisecond;

		/// <summary>
		/// Start point is fixed when the class is first used, not at app launch.
		/// </summary>
		private static DateTime timeStart = DateTime.UtcNow;

		/// <summary>
		/// Gets the number of milliseconds since start.
		/// </summary>
		/// <value>The milliseconds since start.</value>
		public static long MillisecondsSinceStart
		{
			get { return (DateTime.UtcNow.Ticks - timeStart.Ticks) / TimeSpan.TicksPerMillisecond; }
		}
		/// <summary>
		/// Gets the number of seconds since start in double form.
		/// </summary>
		/// <value>The seconds since start.</value>
		public static double SecondsSinceStartDouble
		{
			get { return (DateTime.UtcNow.Ticks - timeStart.Ticks) / (double)TimeSpan.TicksPerSecond; }
		}

		/// <summary>
		/// Gets the number of seconds since start in int form.
		/// </summary>
		/// <value>The seconds since start.</value>
		public static int SecondsSinceStartInt
		{
			// The int cast overflows only after about 68 years of run time.
			get { return (int)((DateTime.UtcNow.Ticks - timeStart.Ticks) / TimeSpan.TicksPerSecond); }
		}

		/// <summary>
		/// Gets the ticks since start.
		/// </summary>
		/// <value>The ticks since start.</value>
		public static long TicksSinceStart
		{
			get { return DateTime.UtcNow.Ticks - timeStart.Ticks; }
		}

        /// <summary>
        /// Yields a string with the format yyyy-MM-dd_HH-mm-ss using DateTime.Now
        /// </summary>
        public static string FullTimeStamp()
        {
            // Uses local time, unlike the UTC-based counters above.
            return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        }

		/// <summary>
		/// Helper struct to determine when to invoke an action next time
		/// </summary>
		public struct Timer
		{
			/// <summary>
			/// Holds state in a mutable struct: call ToTrigger on a field, not a copy, or the last
			/// trigger time is lost.
			/// </summary>
			private double cooldown;
			private double lastTrigger;

			public Timer(double cooldown)
			{
				this.cooldown = cooldown;
				// Last trigger at zero means the first call fires once the elapsed time since
				// start reaches the cooldown.
				this.lastTrigger = 0.0f;
			}

			public bool ToTrigger()
			{
                double now = Time.SecondsSinceStartDouble;
                // Returns true at most once per cooldown and only then records the trigger time.
                if (now - this.lastTrigger < this.cooldown)
				{
					return false;
				}
                this.lastTrigger = now;
				return true;
			}
		}
	}
}
