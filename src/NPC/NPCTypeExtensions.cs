/*
 * Extension that gives each NPCType a fixed inventory capacity; wheat and flax farmers share 0.05,
 * and any type not listed gets 0.4.
 */
namespace NPC
{
    public static class NPCTypeExtensions
    {
        public static float GetInventoryCapacity(this NPCType type)
        {
            switch (type)
            {
            case NPCType.Miner:
                return 0.1f;
            case NPCType.Laborer:
                return 1f;
            case NPCType.WheatFarmer:
            case NPCType.FlaxFarmer:
                return 0.05f;
            case NPCType.BerryFarmer:
                return 0.015f;
            case NPCType.Merchant:
                return 1500f;
            default:
                return 0.4f;
            }
        }
    }
}
