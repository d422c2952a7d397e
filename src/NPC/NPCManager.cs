/*
 * Public entry point for NPC handling. Every method forwards unchanged to NPCManagerInternal,
 * which owns the table of NPCs.
 */
using Welremex;
using System.Collections.Generic;

namespace NPC
{
    public static class NPCManager
    {
        public static void Release()
        {
            NPCManagerInternal.Release();
        }

        public static void UpdatePosition(ByteReader data)
        {
            NPCManagerInternal.UpdatePosition(data);
        }

        public static void UpdateVisualPositions()
        {
            NPCManagerInternal.UpdateVisualPositions();
        }

        public static void Remove(NPCIdentifier ID)
        {
            NPCManagerInternal.Remove(ID);
        }

        /// <summary>
        /// Drops the entry like Remove, but first calls OnRagdoll instead of OnDiscard.
        /// </summary>
        public static void Ragdoll(NPCIdentifier ID)
        {
            NPCManagerInternal.Ragdoll(ID);
        }

        public static bool Exists(NPCIdentifier ID)
        {
            return NPCManagerInternal.Exists(ID);
        }
    }
}
