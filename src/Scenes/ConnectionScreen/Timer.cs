/*
 * Shows the whole seconds elapsed since the component was created, counted by a stopwatch started
 * at construction.
 */
namespace Scenes.ConnectionScreen
{
	using System;
	using System.Diagnostics;
	using Welremex;
	using Monitor = System.Threading.Monitor;
	using UnityEngine;
	using UnityEngine.UI;
	
	internal class Timer : MonoBehaviour
	{
		private void Start()
		{
			timerText.text = "0";
		}

		private void Update()
		{
			// The text changes only when the truncated second changes, so 2.9 s still shows 2.
			if ((Int32) timer.Elapsed.TotalSeconds == lastSecondPrinted)
				return;
			lastSecondPrinted = (Int32) timer.Elapsed.TotalSeconds;
			timerText.text    = lastSecondPrinted.ToString();
		}

		[SerializeField] private Text timerText;

		private Stopwatch timer = Stopwatch.StartNew();
		private Int32     lastSecondPrinted;
	}
}
