/*
 * Keeps the table of live NPCs keyed by identifier and applies network and frame events to it.
 * Position packets create an NPC the first time its ID is seen and feed later samples to it.
 * UpdateVisualPositions runs once per frame to apply deferred removals and move every body.
 * Remove, Ragdoll and Release take entries out of the table.
 */
using System.Collections.Generic;
using UnityEngine;
using Welremex;

namespace NPC
{
    internal static class NPCManagerInternal
    {
        private static Dictionary<NPCIdentifier, NPCBase> collection = new Dictionary<NPCIdentifier, NPCBase>(20);

        /// <summary>
        /// IDs queued by RemoveNextFrame, applied at the start of the next UpdateVisualPositions
        /// before the dictionary is enumerated.
        /// </summary>
        private static List<NPCIdentifier> removeNextFrame = new List<NPCIdentifier>();

        public static void Release()
        {
            // Discards each NPC before both containers are replaced with fresh empty ones.
            foreach(var kvp in collection)
            {
                kvp.Value.OnDiscard();
            }
            collection = new Dictionary<NPCIdentifier, NPCBase>(20);
            removeNextFrame = new List<NPCIdentifier>();
        }

        public static bool Exists(NPCIdentifier id)
        {
            return collection.ContainsKey(id);
        }

        public static void UpdatePosition(ByteReader data)
        {
            // Reads the type (16-bit), the ID (32-bit) and the position. An unknown ID creates the
            // NPC at that position before the same packet updates it.
            NPCType type = (NPCType)data.ReadU16();
            NPCIdentifier id = data.ReadS32();
            Vector3 position = data.ReadVector3Single();

            NPCBase npc;
            if (!collection.TryGetValue(id, out npc))
            {
                npc = new NPCBase(type, id, position);
                collection.Add(id, npc);
            }

            // The total buffer length picks the orientation format: 32 bytes means a direction
            // vector follows and 36 means a quaternion. Any other length leaves the NPC without an
            // update.
            if (data.GetBuffer().Length == 32)
            {
                npc.Update(type, position, data.ReadVector3Single());
            }
            else if (data.GetBuffer().Length == 36)
            {
                npc.Update(type, position, data.ReadQuaternion());
            }
        }

        public static void UpdateVisualPositions()
		{
            // Walks backwards so RemoveAt never shifts entries not yet visited. Remove ignores IDs
            // that are already gone, so duplicate or stale IDs cause no change.
            for (int i = removeNextFrame.Count - 1; i >= 0; i--)
            {
                Remove(removeNextFrame[i]);
                removeNextFrame.RemoveAt(i);
            }

            double timeNow = Welremex.Time.SecondsSinceStartDouble;
			foreach (var kvp in collection)
            {
                if (kvp.Value != null)
				{
                    kvp.Value.UpdateVisualPosition(timeNow);
				}
            }
		}

        public static void Remove(NPCIdentifier ID)
        {
            NPCBase npc;
            if (collection.TryGetValue(ID, out npc))
            {
                npc.OnDiscard();
                collection.Remove(ID);
            }
        }

        /// <summary>
        /// Calls OnRagdoll instead of OnDiscard, then drops the entry, so the ID stops resolving.
        /// </summary>
        public static void Ragdoll(NPCIdentifier ID)
        {
            NPCBase npc;
            if (collection.TryGetValue(ID, out npc))
            {
                npc.OnRagdoll();
                collection.Remove(ID);
            }
        }

        public static NPCBase GetNPCBase(NPCIdentifier id)
        {
            NPCBase npcBase;
            // Returns null when the ID is unknown, which IsValid and the other lookups test for.
            collection.TryGetValue(id, out npcBase);
            return npcBase;
        }

        public static void RemoveNextFrame(NPCIdentifier identifier)
        {
            removeNextFrame.Add(identifier);
        }
    }
}
