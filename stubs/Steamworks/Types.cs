using System;

namespace Steamworks
{
	public struct CSteamID : IEquatable<CSteamID>
	{
		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID)
		{
			m_SteamID = ulSteamID;
		}

		public bool Equals(CSteamID other)
		{
			return m_SteamID == other.m_SteamID;
		}

		public override bool Equals(object obj)
		{
			return obj is CSteamID && Equals((CSteamID)obj);
		}

		public override int GetHashCode()
		{
			return m_SteamID.GetHashCode();
		}

		public override string ToString()
		{
			return m_SteamID.ToString();
		}

		public static bool operator ==(CSteamID a, CSteamID b)
		{
			return a.m_SteamID == b.m_SteamID;
		}

		public static bool operator !=(CSteamID a, CSteamID b)
		{
			return a.m_SteamID != b.m_SteamID;
		}
	}

	public enum EP2PSend
	{
		k_EP2PSendUnreliable = 0,
		k_EP2PSendUnreliableNoDelay = 1,
		k_EP2PSendReliable = 2,
		k_EP2PSendReliableWithBuffering = 3
	}

	public enum EMatchMakingServerResponse
	{
		eServerResponded = 0,
		eServerFailedToRespond = 1,
		eNoServersListedOnMasterServer = 2
	}

	public enum EBeginAuthSessionResult
	{
		k_EBeginAuthSessionResultOK = 0,
		k_EBeginAuthSessionResultInvalidTicket = 1,
		/// <summary>
		/// Only three results exist in this stub; the Steamworks enum has more, such as a result
		/// for an expired ticket.
		/// </summary>
		k_EBeginAuthSessionResultDuplicateRequest = 2
	}

	public struct HServerQuery : IEquatable<HServerQuery>
	{
		public static readonly HServerQuery Invalid = new HServerQuery(-1);

		public int m_HServerQuery;

		public HServerQuery(int value)
		{
			m_HServerQuery = value;
		}

		public bool Equals(HServerQuery other)
		{
			return m_HServerQuery == other.m_HServerQuery;
		}

		public override bool Equals(object obj)
		{
			return obj is HServerQuery && Equals((HServerQuery)obj);
		}

		public override int GetHashCode()
		{
			return m_HServerQuery.GetHashCode();
		}

		public static bool operator ==(HServerQuery a, HServerQuery b)
		{
			return a.m_HServerQuery == b.m_HServerQuery;
		}

		public static bool operator !=(HServerQuery a, HServerQuery b)
		{
			return a.m_HServerQuery != b.m_HServerQuery;
		}
	}

	public struct HServerListRequest : IEquatable<HServerListRequest>
	{
		public static readonly HServerListRequest Invalid = new HServerListRequest(0);

		public int m_HServerListRequest;

		public HServerListRequest(int value)
		{
			m_HServerListRequest = value;
		}

		public bool Equals(HServerListRequest other)
		{
			return m_HServerListRequest == other.m_HServerListRequest;
		}

		public override bool Equals(object obj)
		{
			return obj is HServerListRequest && Equals((HServerListRequest)obj);
		}

		public override int GetHashCode()
		{
			return m_HServerListRequest.GetHashCode();
		}

		public static bool operator ==(HServerListRequest a, HServerListRequest b)
		{
			return a.m_HServerListRequest == b.m_HServerListRequest;
		}

		public static bool operator !=(HServerListRequest a, HServerListRequest b)
		{
			return a.m_HServerListRequest != b.m_HServerListRequest;
		}
	}

	/// <summary>
	/// One server's answer to a query.
	/// </summary>
	public class gameserveritem_t
	{
		public CSteamID m_steamID;
		public int m_nPing;
		public int m_nPlayers;
		public int m_nMaxPlayers;

		private string m_szServerName = string.Empty;

		public string GetServerName()
		{
			return m_szServerName;
		}

		public void SetServerName(string name)
		{
			m_szServerName = name;
		}
	}
}
