/// <summary>
/// Collects top-level enums for areas, chunk stages, refusal reasons, NPC indicators, message
/// reliability, selections, voxel sides and weapons, mostly with explicit values and byte or ushort
/// backing.
/// </summary>
public enum AreaType : byte
{
    None = 0,
    Forestry = 1,
    WheatFarm = 2,
    FlaxFarm = 3,
    Mine = 4,
    BuildArea = 5,
    DestroyArea = 6,
    BerryFarm = 7
}

public enum ChunkType
{
    Empty = 0,
    RequestedData = 1,
    RawData = 2,
    Data = 3,
    MakingMesh = 4,
    Full = 5
}

public enum ConnectionRefusalReason : ushort
{
    Invalid = 0,
    MaxPlayerCount = 1,
    NotOnWhiteList = 2,
    BlackListed = 3
}

public enum NPCIndicatorType : byte
{
    None = 0,
    Crafted = 1,
    /// <summary>
    /// No member has the value 2, so NoFuel is 3 rather than the next integer after Crafted.
    /// </summary>
    NoFuel = 3,
    MissingItem = 4,
    SuccessIdle = 5,
    NoPath = 6
}

public enum NetworkMessageReliability
{
    Unreliable = 0,
    UnreliableNoDelay = 1,
    Reliable = 2,
    ReliableWithBuffering = 3
}

/// <summary>
/// This enum shares its name with the byte-backed Welremex.Selecting.SelectionType, which has
/// different members. Each reference must resolve to the intended one.
/// </summary>
public enum SelectionType : ushort
{
    Invalid = 0,
    WheatFarmer = 1,
    WheatFarmerDeletion = 2,
    Forester = 3,
    ForesterDeletion = 4,
    Miner = 5,
    MinerDeletion = 6,
    FlaxFarmer = 7,
    FlaxFarmerDeletion = 8,
    BerryFarmer = 9,
    BerryFarmerDeletion = 10,
    BuildArea = 11,
    DestroyArea = 12
}

/// <summary>
/// Each side is one bit, and All is 63, the six bits 1+2+4+8+16+32 combined. For example, xPlus |
/// yMin is 9.
/// </summary>
[System.Flags]
public enum VoxelSide : byte
{
    None = 0,
    xPlus = 1,
    xMin = 2,
    yPlus = 4,
    yMin = 8,
    zPlus = 16,
    zMin = 32,
    All = 63
}

public enum WeaponType : byte
{
    Invalid = 0,
    Arrow = 1
}

public enum WeaponUpdateType : byte
{
    Invalid = 0,
    Position = 1,
    Destroy = 2,
    Hit = 3
}
