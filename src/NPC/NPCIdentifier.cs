/*
 * Wraps an integer NPC ID as a value type that compares and hashes by that integer alone, so it
 * can key the manager's dictionary. Its helpers look the NPC up in NPCManagerInternal on every
 * call instead of holding a reference. They therefore reflect whether the NPC exists at that
 * moment.
 */
using Welremex;
using System;
using UnityEngine;

namespace NPC
{
    public struct NPCIdentifier : IEquatable<NPCIdentifier>
    {
        public readonly int ID;
        private const int INVALID = 0;

        public NPCIdentifier (int ID)
        {
            this.ID = ID;
        }

        /// <summary>
        /// True only while the manager still holds an entry for this ID, so it turns false after
        /// Remove or Ragdoll.
        /// </summary>
        public bool IsValid
        {
            get { return NPCManagerInternal.GetNPCBase(this) != null; }
        }

        /// <summary>
        /// Fails, and sets transform to null, when the NPC is gone or has no body.
        /// </summary>
        public bool TryGetTransform(out Transform transform)
        {
            NPCBase npc = NPCManagerInternal.GetNPCBase(this);
            if (npc != null)
            {
                NPCBody body = npc.GetBody();
                if (body != null)
                {
                    transform = body.GetTransform();
                    return true;
                }
            }
            transform = null;
            return false;
        }

        /// <summary>
        /// Does nothing when the NPC or its body is missing.
        /// </summary>
        public void ParentToClosestPart(Transform tf, Vector3 localPosition)
        {
            NPCBase npc = NPCManagerInternal.GetNPCBase(this);
            if (npc == null)
            {
                return;
            }
            NPCBody body = npc.GetBody();
            if (body == null)
            {
                return;
            }
            body.ParentToClosest(tf, localPosition);
        }

        public override bool Equals(object obj)
        {
            return obj is NPCIdentifier && this.Equals((NPCIdentifier)obj);
        }

        public bool Equals(NPCIdentifier other)
        {
            return this.ID == other.ID;
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[NPCID:{0}]", ID);
        }

        public static bool operator !=(NPCIdentifier a, NPCIdentifier b)
        {
            return a.ID != b.ID;
        }

        public static bool operator ==(NPCIdentifier a, NPCIdentifier b)
        {
            return a.ID == b.ID;
        }

        /// <summary>
        /// Lets a raw int read from a packet be assigned or cast directly, as with data.ReadS32().
        /// </summary>
        public static implicit operator NPCIdentifier (int i)
        {
            return new NPCIdentifier(i);
        }
    }
}
