using System;
using System.Collections.Generic;
using System.Globalization;

namespace Steamworks
{
	public static class SteamAPI
	{
		internal static readonly object SignInLock = new object();
		internal static ulong UserID;
		internal static string PersonaName;
		internal static P2PEndpoint Endpoint;

		internal static bool IsSignedIn
		{
			get
			{
				return Endpoint != null;
			}
		}

		/// <summary>
		/// Signs in the user named by STEAM_STANDIN_USER ("id:name"); a user already signed in is
		/// signed out first.
		/// </summary>
		public static bool Init()
		{
			Shutdown();
			string setting = Environment.GetEnvironmentVariable(SteamStandIn.UserSetting);
			if (string.IsNullOrEmpty(setting))
				return false;
			int colon = setting.IndexOf(':');
			ulong id;
			if (colon <= 0 || !ulong.TryParse(setting.Substring(0, colon), NumberStyles.None, CultureInfo.InvariantCulture, out id) || id == 0)
				return false;
			P2PEndpoint endpoint = P2PEndpoint.Open(id);
			if (endpoint == null)
				return false;
			lock (SignInLock)
			{
				UserID = id;
				PersonaName = setting.Substring(colon + 1);
				Endpoint = endpoint;
			}
			return true;
		}

		public static void RunCallbacks()
		{
			CallbackDispatcher.Run();
		}

		public static void Shutdown()
		{
			lock (SignInLock)
			{
				if (Endpoint != null)
					Endpoint.Close();
				Endpoint = null;
				UserID = 0;
				PersonaName = null;
				SteamFriends.Clear();
				SteamUserStats.Clear();
			}
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			return new CSteamID(SteamAPI.UserID);
		}

		/// <summary>
		/// Writes the ticket described in StandIn.cs and returns its length, or 0 when no user is
		/// signed in or the buffer is too small.
		/// </summary>
		public static int InitiateGameConnection(byte[] pAuthBlob, int cbMaxAuthBlob, CSteamID steamIDGameServer, uint unIPServer, ushort usPortServer, bool bSecure)
		{
			ulong user = SteamAPI.UserID;
			if (user == 0 || cbMaxAuthBlob < SteamStandIn.TicketLength || pAuthBlob.Length < SteamStandIn.TicketLength)
				return 0;
			Buffer.BlockCopy(SteamStandIn.TicketMagic, 0, pAuthBlob, 0, 4);
			BitConverter.TryWriteBytes(new Span<byte>(pAuthBlob, 4, 8), user);
			BitConverter.TryWriteBytes(new Span<byte>(pAuthBlob, 12, 8), steamIDGameServer.m_SteamID);
			BitConverter.TryWriteBytes(new Span<byte>(pAuthBlob, 20, 4), unIPServer);
			BitConverter.TryWriteBytes(new Span<byte>(pAuthBlob, 24, 2), usPortServer);
			BitConverter.TryWriteBytes(new Span<byte>(pAuthBlob, 26, 4), SteamStandIn.Fnv1a(pAuthBlob, 26));
			return SteamStandIn.TicketLength;
		}
	}

	public static class SteamFriends
	{
		private static readonly Dictionary<string, string> richPresence = new Dictionary<string, string>();

		public static string GetPersonaName()
		{
			return SteamAPI.PersonaName ?? string.Empty;
		}

		/// <summary>
		/// A null or empty value removes the key.
		/// </summary>
		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			lock (richPresence)
			{
				if (!SteamAPI.IsSignedIn || string.IsNullOrEmpty(pchKey))
					return false;
				if (string.IsNullOrEmpty(pchValue))
					richPresence.Remove(pchKey);
				else
					richPresence[pchKey] = pchValue;
				return true;
			}
		}

		/// <summary>
		/// The stand-in knows only the signed-in user's own presence; "" when the key is not set.
		/// </summary>
		public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey)
		{
			lock (richPresence)
			{
				string value;
				if (steamIDFriend.m_SteamID != SteamAPI.UserID || !richPresence.TryGetValue(pchKey, out value))
					return string.Empty;
				return value;
			}
		}

		internal static void Clear()
		{
			lock (richPresence)
				richPresence.Clear();
		}
	}

	/// <summary>
	/// Stats live in memory for the signed-in user.
	/// </summary>
	public static class SteamUserStats
	{
		private static readonly Dictionary<string, int> intStats = new Dictionary<string, int>();
		private static readonly Dictionary<string, float> floatStats = new Dictionary<string, float>();

		public static bool SetStat(string pchName, int nData)
		{
			lock (intStats)
			{
				if (!SteamAPI.IsSignedIn || pchName == null)
					return false;
				intStats[pchName] = nData;
				return true;
			}
		}

		public static bool SetStat(string pchName, float fData)
		{
			lock (intStats)
			{
				if (!SteamAPI.IsSignedIn || pchName == null)
					return false;
				floatStats[pchName] = fData;
				return true;
			}
		}

		public static bool GetStat(string pchName, out int pData)
		{
			lock (intStats)
				return intStats.TryGetValue(pchName, out pData);
		}

		public static bool GetStat(string pchName, out float pData)
		{
			lock (intStats)
				return floatStats.TryGetValue(pchName, out pData);
		}

		public static bool StoreStats()
		{
			return SteamAPI.IsSignedIn;
		}

		internal static void Clear()
		{
			lock (intStats)
			{
				intStats.Clear();
				floatStats.Clear();
			}
		}
	}

	/// <summary>
	/// P2P as the signed-in user; every call fails when no user is signed in.
	/// </summary>
	public static class SteamNetworking
	{
		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
		{
			return P2PEndpoint.SendFrom(SteamAPI.Endpoint, steamIDRemote, pubData, cubData, nChannel);
		}

		public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
		{
			return P2PEndpoint.IsPacketAvailableAt(SteamAPI.Endpoint, out pcubMsgSize, nChannel);
		}

		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
		{
			return P2PEndpoint.ReadPacketAt(SteamAPI.Endpoint, pubDest, cubDest, out pcubMsgSize, out psteamIDRemote, nChannel);
		}

		/// <summary>
		/// Drops the packets from that user still waiting to be read.
		/// </summary>
		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
		{
			return P2PEndpoint.CloseSessionAt(SteamAPI.Endpoint, steamIDRemote);
		}
	}
}
