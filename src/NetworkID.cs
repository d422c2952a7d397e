/*
 * Identifies a network peer either as a Steam account or as one of the fixed kinds Invalid,
 * LocalHost and Server. The wire form is a type value followed by one 64-bit value, the Steam ID
 * or zero. The reading constructor consumes that 64-bit value for every type, so the stream stays
 * aligned. Equality, hashing and ordering use the Steam ID only for Steam entries; values of the
 * same non-Steam kind are equal.
 */
using System;
using Welremex;
using Steamworks;

public struct NetworkID : IComparable<NetworkID>, IEquatable<NetworkID>
{
	public enum IDType : byte
	{
		Invalid,
		Steam,
		LocalHost,
		Server
	}

	public readonly NetworkID.IDType type;

	public readonly CSteamID steamID;

	public static readonly NetworkID LocalHost = new NetworkID(NetworkID.IDType.LocalHost);

	public static readonly NetworkID Invalid = new NetworkID(NetworkID.IDType.Invalid);

	public static readonly NetworkID Server = new NetworkID(NetworkID.IDType.Server);

	public NetworkID(CSteamID id)
	{
		this.type = NetworkID.IDType.Steam;
		this.steamID = id;
	}

	public NetworkID(NetworkID.IDType type)
	{
		this.type = type;
		this.steamID = default(CSteamID);
	}

	/// <summary>
	/// An unknown type value still consumes the 64-bit field and is kept as read, with an empty
	/// Steam ID.
	/// </summary>
	public NetworkID(ByteReader data)
	{
		this.type = (NetworkID.IDType)data.ReadU8();
		this.steamID = default(CSteamID);
		switch (this.type)
		{
		case NetworkID.IDType.Invalid:
		case NetworkID.IDType.LocalHost:
		case NetworkID.IDType.Server:
			data.ReadU64();
			break;
		case NetworkID.IDType.Steam:
			this.steamID = new CSteamID(data.ReadU64());
			break;
		default:
			data.ReadU64();
			break;
		}
	}

	public void GetBytes(ByteBuilder b)
	{
		b.Write((byte)this.type);
		switch (this.type)
		{
		case NetworkID.IDType.Invalid:
		case NetworkID.IDType.LocalHost:
		case NetworkID.IDType.Server:
			b.Write(0uL);
			break;
		case NetworkID.IDType.Steam:
			b.Write(this.steamID.m_SteamID);
			break;
		default:
			b.Write(0uL);
			break;
		}
	}

	public bool IsInvalid
	{
		get
		{
			return this.type == NetworkID.IDType.Invalid;
		}
	}

	public override bool Equals(object obj)
	{
		return obj is NetworkID && this.Equals((NetworkID)obj);
	}

	public bool Equals(NetworkID other)
	{
		return this == other;
	}

	/// <summary>
	/// Consistent with ==: each non-Steam kind hashes to a constant (Invalid and unknown values
	/// give 0), and Steam IDs hash by their 64-bit value.
	/// </summary>
	public override int GetHashCode()
	{
		switch (this.type)
		{
		case NetworkID.IDType.Steam:
			return this.steamID.m_SteamID.GetHashCode();
		case NetworkID.IDType.LocalHost:
			return 1;
		case NetworkID.IDType.Server:
			return 3;
		default:
			return 0;
		}
	}

	/// <summary>
	/// Orders first by enum value (Invalid, Steam, LocalHost, Server), then Steam IDs numerically;
	/// two values of the same fixed kind compare as 0.
	/// </summary>
	public int CompareTo(NetworkID other)
	{
		if (this.type < other.type)
		{
			return -1;
		}
		if (this.type > other.type)
		{
			return 1;
		}
		NetworkID.IDType type = this.type;
		if (type != NetworkID.IDType.Invalid && type != NetworkID.IDType.LocalHost && type != NetworkID.IDType.Server)
		{
			if (this.steamID.m_SteamID < other.steamID.m_SteamID)
			{
				return -1;
			}
			if (this.steamID.m_SteamID > other.steamID.m_SteamID)
			{
				return 1;
			}
		}
		return 0;
	}

	public static bool operator !=(NetworkID a, NetworkID b)
	{
		if (a.type != b.type)
		{
			return true;
		}
		NetworkID.IDType type = a.type;
		if (type == NetworkID.IDType.Invalid || type == NetworkID.IDType.LocalHost || type == NetworkID.IDType.Server)
		{
			return false;
		}
		if (type != NetworkID.IDType.Steam)
		{
			return true;
		}
		return a.steamID.m_SteamID != b.steamID.m_SteamID;
	}

	public static bool operator ==(NetworkID a, NetworkID b)
	{
		if (a.type != b.type)
		{
			return false;
		}
		NetworkID.IDType type = a.type;
		if (type == NetworkID.IDType.Invalid || type == NetworkID.IDType.LocalHost || type == NetworkID.IDType.Server)
		{
			return true;
		}
		return type == NetworkID.IDType.Steam && a.steamID.m_SteamID == b.steamID.m_SteamID;
	}

	public override string ToString()
	{
		switch (this.type)
		{
		case NetworkID.IDType.Invalid:
			return "Invalid";
		case NetworkID.IDType.LocalHost:
			return "Localhost";
		case NetworkID.IDType.Server:
			return "Server";
		case NetworkID.IDType.Steam:
			return string.Format("Steam: {0}", this.steamID.m_SteamID);
		default:
			return "Invalid";
		}
	}

	public string ToStringReadable()
	{
		switch (this.type)
		{
		case NetworkID.IDType.Invalid:
			return "Invalid";
		case NetworkID.IDType.LocalHost:
			return "Localhost";
		case NetworkID.IDType.Server:
			return "Server";
		case NetworkID.IDType.Steam:
			return string.Format("Steam: {0}", this.steamID.m_SteamID);
		default:
			return "Invalid";
		}
	}
}
