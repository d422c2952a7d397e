/*
 * Development-time checks that log a warning through Log, rather than throwing, when a reference
 * is null or a condition is false.
 */
using System.Diagnostics;

namespace Welremex.Assertions
{
	public static class Assert
	{
		private const string DevelopmentBuildSymbol = "DEVELOPMENT_BUILD";

		private const string EditorSymbol = "UNITY_EDITOR";

		/// <summary>
		/// Calls compile in when either symbol is defined; otherwise the call, and the evaluation
		/// of its arguments, is removed.
		/// </summary>
		[Conditional(DevelopmentBuildSymbol), Conditional(EditorSymbol)]
		public static void IsNotNull<T>(T val, string warning) where T : class
		{
			if (val == null)
			{
				Log.WriteWarning("Assert.IsNotNull failed: {0}", warning);
			}
		}

		[Conditional(DevelopmentBuildSymbol), Conditional(EditorSymbol)]
		public static void IsTrue(bool val, string warning)
		{
			if (!val)
			{
				Log.WriteWarning("Assert.IsTrue failed: {0}", warning);
			}
		}
	}
}
