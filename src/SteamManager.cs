using System;
using General.Networking;
using Welremex;
using Welremex.Collections.Threadsafe;
using Steamworks;

/// <summary>
/// The game's use of Steam: sign-in, callbacks, the server browser and stats. IsSteam stays false
/// when Steam fails to initialize; the rest of the game runs without it.
/// </summary>
public static class SteamManager
{
	private static bool isSteam;
	private static SteamStatsManager statsManager = new SteamStatsManager();

	private static HServerListRequest serverRequest = HServerListRequest.Invalid;
	private static ThreadedQueue<gameserveritem_t> serverResponses;
	private static Action serverRequestComplete;
	private static ISteamMatchmakingServerListResponse serverListResponse = new ISteamMatchmakingServerListResponse(OnServerResponded, delegate { }, OnRefreshComplete);

	public static bool IsSteam
	{
		get
		{
			return isSteam;
		}
	}

	public static SteamStatsManager StatsManager
	{
		get
		{
			return statsManager;
		}
	}

	public static void Initialize()
	{
		isSteam = SteamAPI.Init();
		if (!isSteam)
		{
			Log.WriteWarning("Steam failed to initialize");
			return;
		}
		// Runs after the network wrapper has closed, so its last packets still go out.
		General.Application.OnQuit(100, SteamAPI.Shutdown, "Shutting down steam");
		Log.Write("Steam initialized as {0} ({1})", SteamFriends.GetPersonaName(), SteamUser.GetSteamID().m_SteamID);
	}

	/// <summary>
	/// Server browser and ping results are delivered from here, on the main thread.
	/// </summary>
	public static void Update()
	{
		SteamAPI.RunCallbacks();
		statsManager.Update();
	}

	public static void SendName()
	{
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)ServerMessageType.SetName);
			builder.Write(SteamFriends.GetPersonaName());
			ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
	}

	public static void StartServerBrowserInternet(ThreadedQueue<gameserveritem_t> responses, Action onComplete)
	{
		StopServerRequest();
		serverResponses = responses;
		serverRequestComplete = onComplete;
		serverRequest = SteamMatchmakingServers.RequestInternetServerList(serverListResponse);
	}

	public static void StartServerBrowserLAN(ThreadedQueue<gameserveritem_t> responses, Action onComplete)
	{
		StopServerRequest();
		serverResponses = responses;
		serverRequestComplete = onComplete;
		serverRequest = SteamMatchmakingServers.RequestLANServerList(serverListResponse);
	}

	/// <summary>
	/// Releasing the request also cancels it, so no more servers are queued after this.
	/// </summary>
	public static void StopServerRequest()
	{
		if (serverRequest == HServerListRequest.Invalid)
			return;
		SteamMatchmakingServers.ReleaseRequest(serverRequest);
		serverRequest = HServerListRequest.Invalid;
		serverResponses = null;
		serverRequestComplete = null;
	}

	private static void OnServerResponded(HServerListRequest request, int server)
	{
		serverResponses.Enqueue(SteamMatchmakingServers.GetServerDetails(request, server));
	}

	private static void OnRefreshComplete(HServerListRequest request, EMatchMakingServerResponse response)
	{
		serverRequestComplete();
	}
}

/// <summary>
/// Stats set during a frame are stored together once per Update. Without Steam, setting does
/// nothing.
/// </summary>
public class SteamStatsManager
{
	private bool toStore;

	public void SetStat(string name, int value)
	{
		if (SteamUserStats.SetStat(name, value))
			toStore = true;
	}

	public void SetStat(string name, float value)
	{
		if (SteamUserStats.SetStat(name, value))
			toStore = true;
	}

	public void Update()
	{
		if (!toStore)
			return;
		toStore = false;
		SteamUserStats.StoreStats();
	}
}
