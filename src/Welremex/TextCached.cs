using System;
using UnityEngine.UI;

namespace Welremex
{
	/// <summary>
	/// A UI.Text equivalent that caches the last input
	/// </summary>
	public class TextCached: Text
	{
		private string cachedText;
		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		public override string text
		{
			get
			{
				return base.text;
			}
			set
			{
				// Skips the base setter when the value repeats, sparing a rebuild; the cache
				// tracks only values set through this property.
				if (string.Equals(value, cachedText))
				{
					return;
				}
				this.cachedText = value;
				base.text = value;
			}
		}
	}
}
