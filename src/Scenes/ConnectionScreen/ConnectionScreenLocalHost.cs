/*
 * Looks for a server on this machine for a LocalHost connection, one step per frame. Each step
 * sets a progress message and returns, so the message is shown before the next, possibly slow,
 * step runs. It first tries a local client connection, then asks Steam to ping a fixed address and
 * port, and connects through Steam when the ping answers. If both fail it returns to the main menu
 * after five seconds; done stops all further steps.
 */
namespace Scenes.ConnectionScreen
{
	using Welremex;
	using Welremex.Threading;
	using Steamworks;
	using Monitor = System.Threading.Monitor;
	using UnityEngine;
	using UnityEngine.UI;
	
	public class ConnectionScreenLocalHost : MonoBehaviour
	{
		private void Update()
		{
			if (ConnectionScreenStatic.PendingConnectionType != ConnectionType.LocalHost)
				return;
			if (done)
				return;
			if (!showedGettingConnection)
			{
				SetProgress("Finding server running on this computer...");
				showedGettingConnection = true;
				return;
			}
			if (!triedConnectingLocal)
			{
				if (ClientWrapper.InitializeAsLocal())
				{
					ConnectionScreenStatic.OnConnectionComplete();
					SetProgress("Found singleplayer server, waiting for world data");
					done = true;
				}
				triedConnectingLocal = true;
				return;
			}
			if (!triedPingSteam)
			{
				// The ping callbacks set gotResultSteam, which the step below waits for frame by
				// frame. They also reset query so OnDisable does not cancel a query that has
				// already finished.
				query = SteamMatchmakingServers.PingServer(2130706433u, 27018, new ISteamMatchmakingPingResponse(delegate(gameserveritem_t server)
				{
					gotResultSteam = true;
					steamWasSuccess = true;
					foundServer = server;
					query = HServerQuery.Invalid;
				}, delegate()
				{
					gotResultSteam = true;
					steamWasSuccess = false;
					query = HServerQuery.Invalid;
				}));
				SetProgress("Trying to ping local steam server...");
				triedPingSteam = true;
				return;
			}
			if (!gotResultSteam)
				return;
			if (steamWasSuccess)
			{
				SetProgress("Found steam server, waiting for world data");
				ClientWrapper.InitializeAsSteam(foundServer.m_steamID.m_SteamID);
				done = true;
				return;
			}
			SetProgress("Failed to find steam/singleplayer server running on this computer.\nReloading to main menu in 5 seconds.");
			ThreadManager.InvokeOnMainThread(delegate()
			{
				GameManager.ReloadToMainMenu();
			}, 5d);
			done = true;
		}

		private void SetProgress(string message)
		{
			progressText.text = message;
			Log.Write(message);
		}

		/// <summary>
		/// Cancels a ping that is still waiting when the component is disabled, and marks the query
		/// as gone.
		/// </summary>
		private void OnDisable()
		{
			if (query == HServerQuery.Invalid)
				return;
			SteamMatchmakingServers.CancelServerQuery(query);
			query = HServerQuery.Invalid;
		}

		[SerializeField] private Text progressText;

		private bool                    showedGettingConnection;
		private bool                    triedConnectingLocal;
		private bool                    triedPingSteam;
		private HServerQuery            query = HServerQuery.Invalid;
		private bool                    gotResultSteam;
		private bool                    steamWasSuccess;
		private bool                    done;
		private        gameserveritem_t foundServer;
	}
}
