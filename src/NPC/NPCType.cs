/*
 * Numbers NPC kinds 1 through 14 in a ushort, leaving 0 as Invalid. Zero is the default for an
 * unset field, so an uninitialized value reads as Invalid.
 */
namespace NPC
{
    public enum NPCType : ushort
    {
        Invalid = 0,
        Laborer = 1,
        Miner = 2,
        Smelter = 3,
        Crafter = 4,
        WheatFarmer = 5,
        Baker = 6,
        Forester = 7,
        GuardBow = 8,
        Zombie = 9,
        Minter = 10,
        Merchant = 11,
        FlaxFarmer = 12,
        Grinder = 13,
        BerryFarmer = 14
    }
}
