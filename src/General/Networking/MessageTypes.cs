/*
 * Declares ushort-backed message ids for each direction of traffic, and an int-backed enum of
 * network kinds. Each id fits in two bytes. The client and server enums are numbered
 * independently, so the same number names different messages in each. Both enums give every member
 * an explicit value, so reordering their lists changes no number.
 */
namespace General.Networking
{
    /// <summary>
    /// Values run with no gaps from 0 to 35, so a new member needs 36 to keep the run unbroken.
    /// </summary>
    public enum ClientMessageType : ushort
    {
        ReceiveChunk = 0,
        ReceiveWorldData = 1,
        ReceivePosition = 2,
        ReceiveTimeData = 3,
        BlockChange = 4,
        PlayerUpdate = 5,
        ProjectileUpdate = 6,
        StockpileUpdate = 7,
        InventoryUpdate = 8,
        PlayAudio = 9,
        NPCPosition = 10,
        NPCRemoval = 11,
        NPCIndicator = 12,
        NPCRagdoll = 13,
        ReceiveAreaData = 14,
        /// <summary>
        /// Chat is 15 here but 14 in ServerMessageType, and casting 15 to ServerMessageType gives
        /// SetName. Ids from one enum must not be read as the other.
        /// </summary>
        Chat = 15,
        ConnectionAccepted = 16,
        ConnectionMade = 17,
        Dummy = 18,
        DataBedCount = 19,
        DataColonistCount = 20,
        DataLaborerCount = 21,
        DataFoodUsage = 22,
        ReceiveLimits = 23,
        SetGrabbingItems = 24,
        ReceiveBiomeData = 25,
        SetPlayerHealth = 26,
        ReceiveForce = 27,
        ReceiveTypeData = 28,
        ReceiveBannerPosition = 29,
        SetFlight = 30,
        SetNetworkedName = 31,
        OnDisconnect = 32,
        /// <summary>
        /// BufferFlush is likewise 33 here and 31 on the server side.
        /// </summary>
        BufferFlush = 33,
        ConnectionRefused = 34,
        ReceiveCraftingRecipes = 35
    }

    /// <summary>
    /// Invalid is 0, which is also the default of an unset field of this type.
    /// </summary>
    public enum NetworkType
    {
        Invalid = 0,
        SteamOnline = 1,
        Singleplayer = 2,
        LAN = 3,
        SteamLAN = 4
    }

    /// <summary>
    /// Numbered with no gaps from 0 through 37. Both enums have a Dummy member, numbered 18 in the
    /// client enum and 26 here.
    /// </summary>
    public enum ServerMessageType : ushort
    {
        RequestChunkBox = 0,
        QuitServer = 1,
        RequestWorld = 2,
        ChangeBlock = 3,
        UpdatePlayerPosition = 4,
        HitNPC = 5,
        NewProjectile = 6,
        AddLaborer = 7,
        RequestStockpile = 8,
        RequestInventory = 9,
        SelectionMade = 10,
        ClientDisconnect = 11,
        SetInventory = 12,
        RequestAreaData = 13,
        Chat = 14,
        SetName = 15,
        RequestBedCount = 16,
        RequestColonistCount = 17,
        RequestLaborerCount = 18,
        RequestFoodUsage = 19,
        StockpileAddItems = 20,
        StockpileGrabIndex = 21,
        RequestCraftingLimits = 22,
        RequestSmeltingLimits = 23,
        RequestBakingLimits = 24,
        RequestGrindingLimits = 25,
        Dummy = 26,
        RequestChunkBoxMasked = 27,
        TakePlayerDamage = 28,
        OnPlayerDeath = 29,
        OnPlayerDeathReset = 30,
        BufferFlush = 31,
        StockpileAddItemsWithCallback = 32,
        RequestMintingLimits = 33,
        RequestShoppingLimits = 34,
        SetCraftingLimit = 35,
        ResetColony = 36,
        ConnectionRequest = 37
    }
}
