/*
 * Connects to a Steam server as a per-frame sequence and receives that attempt's network callbacks
 * through the static Instance set in Start. Update shows a message and then starts the connection
 * once, preferring GameManager.QueuedServerID over the server stored in ConnectionScreenStatic.
 * OnConnectionMade sends the auth ticket, OnAuthorized finishes setup, and OnRefused shows the
 * reason. A timeout from the Multiplayer settings, or a refusal, sets showedTimeout, which stops
 * Update and schedules a return to the main menu after five seconds.
 */
namespace Scenes.ConnectionScreen
{
	using System;
	using System.Diagnostics;
	using General.Settings;
	using Welremex;
	using Welremex.Threading;
	using Steamworks;
	using Monitor = System.Threading.Monitor;
	using UnityEngine;
	using UnityEngine.UI;
	
	public class ConnectionScreenSteam : MonoBehaviour
	{
		private void Start()
		{
			Instance = this;
		}

		private void Update()
		{
			if (ConnectionScreenStatic.PendingConnectionType != ConnectionType.Steam)
				return;
			if (!showedTimeout)
			{
				// The stopwatch starts when the component is created, so the timeout covers the
				// whole connect attempt up to authorization, including waiting for it.
				double totalSeconds = startTimeout.Elapsed.TotalSeconds;
				// On timeout both pending targets are cleared, so the next attempt does not reuse
				// them.
				if (totalSeconds > variables.SteamConnectingTimeoutSeconds)
				{
					showedTimeout                     = true;
					ConnectionScreenStatic.SteamServer = null;
					GameManager.QueuedServerID        = 0ul;
					SetProgress(string.Format("Connecting timed out after {0} seconds.\n The server may be full. Returning to main menu in 5 seconds.", variables.SteamConnectingTimeoutSeconds));
					ThreadManager.InvokeOnMainThread(GameManager.ReloadToMainMenu, 5d);
				}
			}
			if (showedTimeout)
				return;
			if (!showedStartConnecting)
			{
				SetProgress("Trying to connect to steam server...");
				showedStartConnecting = true;
				return;
			}
			if (didStartConnecting)
				return;
			// 0 means no queued ID; it is cleared after use so it is taken only once.
			if (GameManager.QueuedServerID != 0ul)
			{
				ClientWrapper.InitializeAsSteam(GameManager.QueuedServerID);
				GameManager.QueuedServerID = 0ul;
			}
			else
			{
				ClientWrapper.InitializeAsSteam(ConnectionScreenStatic.SteamServer);
			}
			didStartConnecting = true;
		}

		public static void OnAuthorized()
		{
			if (Instance != null)
			{
				// Authorized: the timeout no longer runs while the world data arrives.
				Instance.startTimeout.Stop();
				Instance.SetProgress("Connection authorized by server, requesting world data...");
			}
			ConnectionScreenStatic.OnConnectionComplete();
		}

		/// <summary>
		/// data is not read here; it goes straight to SendTicket on the Steam network manager.
		/// </summary>
		public static void OnConnectionMade(ByteReader data)
		{
			if (Instance != null)
				Instance.SetProgress("Connection made with server, waiting for authorization...");
			(ClientWrapper.GetManager() as NetworkSteam).SendTicket(data);
		}

		/// <summary>
		/// Sets showedTimeout so that Update stops and the timeout cannot post a second message. A
		/// reason outside the three cases leaves the old text but still returns to the menu, and
		/// with no Instance the refusal is ignored.
		/// </summary>
		public static void OnRefused(ByteReader data)
		{
			if (Instance != null)
			{
				Instance.showedTimeout = true;
				switch ((ConnectionRefusalReason) data.ReadU16())
				{
					case ConnectionRefusalReason.MaxPlayerCount:
						Instance.SetProgress("Connection refused, server is full.\nReturning to main menu in 5 seconds.");
						break;
					case ConnectionRefusalReason.BlackListed:
						Instance.SetProgress("Connection refused, you are blacklisted.\nReturning to main menu in 5 seconds.");
						break;
					case ConnectionRefusalReason.NotOnWhiteList:
						Instance.SetProgress("Connection refused, you are not whitelisted.\nReturning to main menu in 5 seconds.");
						break;
				}
				ThreadManager.InvokeOnMainThread(GameManager.ReloadToMainMenu, 5d);
			}
		}

		private void SetProgress(string message)
		{
			progressText.text = message;
			Log.Write(message);
		}

		[SerializeField] private Text progressText;

		private bool    showedStartConnecting;
		private bool    didStartConnecting;
		private bool    showedTimeout;
		private static  ConnectionScreenSteam    Instance;
		private         Stopwatch                startTimeout  = Stopwatch.StartNew();
		private         Variables                variables     = new Variables();

		[AutoVariable]
		public class Variables : VariablesHelper
		{
			public Variables() : base("gamedata/settings/client.json", "Multiplayer")
			{
			}

			public double SteamConnectingTimeoutSeconds;
		}
	}
}
