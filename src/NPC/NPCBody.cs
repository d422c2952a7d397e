/*
 * Creates and drives the visible body of one NPC. Each instance clones a shared prefab under a
 * common parent, picks an animator controller and material from the NPC type, and smooths incoming
 * position updates through a BodyInterpolator. AddUpdate feeds network samples and switches the
 * walk/stand animation state, and UpdateVisualPosition must be called each frame to move the body.
 * A body ends either through OnDiscard, which destroys it, or through OnRagdoll, which hands its
 * physics skeleton to ragdoll tracking. ParentToClosest lets attachments such as projectiles stick
 * to the nearest bone.
 */
using Welremex;
using System.Collections.Generic;
using UnityEngine;

namespace NPC
{
    internal class NPCBody
    {
        private readonly GameObject body;

        private readonly SkinnedMeshRenderer bodyRenderer;
        private readonly Animator bodyAnimator;
        private NPCType type;

        /// <summary>
        /// Expects an update about every 0.16 seconds, and the interpolation factors are measured
        /// in this period.
        /// </summary>
        private BodyInterpolator extraPolator = new BodyInterpolator(0.16f);

        private const float BodyHeightOffset = -0.25f;

        /// <summary>
        /// Hashes the animator parameter name once per type, so every AddUpdate can set it by its
        /// integer ID.
        /// </summary>
        static NPCBody()
        {
            Statics.BodyAnimatorAnimationStateID = Animator.StringToHash("AnimationState");
        }

        /// <summary>
        /// Statics.Check must run before GetNewBody because it loads the prefab and creates the
        /// shared parent that the clone is instantiated into.
        /// </summary>
        public NPCBody(NPCType type)
        {
            Statics.Check();
            this.type = type;
            this.body = Statics.GetNewBody();
            this.bodyAnimator = this.body.GetComponentInChildren<Animator>();
            this.bodyRenderer = this.body.GetComponentInChildren<SkinnedMeshRenderer>();
            // Zombies get their own controller, and every other type shares the generic one.
            if (type == NPCType.Zombie)
            {
                this.bodyAnimator.runtimeAnimatorController = ZombieController;
            }
            else
            {
                this.bodyAnimator.runtimeAnimatorController = GenericController;
            }
            RefreshMaterial();
        }

        private static RuntimeAnimatorController _genericController;
        /// <summary>
        /// Loaded on first use and then cached; NetworkBody also reuses this controller. The null
        /// test reloads it if Unity has destroyed the cached asset.
        /// </summary>
        public static RuntimeAnimatorController GenericController
        {
            get
            {
                if (_genericController == null)
                {
                    _genericController = Resources.Load<RuntimeAnimatorController>("GenericController");
                }
                return _genericController;
            }
        }
        
        private static RuntimeAnimatorController _zombieController;
        public static RuntimeAnimatorController ZombieController
        {
            get
            {
                if (_zombieController == null)
                {
                    _zombieController = Resources.Load<RuntimeAnimatorController>("ZombieController");
                }
                return _zombieController;
            }
        }

        public void AddUpdate(Vector3Double pos, Quaternion rot)
        {
            // Lifts the received position by 0.4 before it is stored, so the interpolated body
            // sits that far above the reported point.
            pos.y += 0.4;
            this.extraPolator.AddUpdate(pos, rot);

            // Plays the walking state (1) when the last two samples are more than 0.1 apart, and
            // otherwise the standing state (0); a 0.05 step between updates counts as standing.
            if (this.extraPolator.LastDifferenceMagnitude > 0.1f)
            {
                this.bodyAnimator.SetInteger(Statics.BodyAnimatorAnimationStateID, 1);
            }
            else
            {
                this.bodyAnimator.SetInteger(Statics.BodyAnimatorAnimationStateID, 0);
            }
        }

        public void AddUpdate(Vector3Double pos, Vector3 dir)
        {
            pos.y += 0.4;
            // A zero direction has no facing, so the one-argument overload is used and the
            // previous rotation is kept.
            if (dir != Vector3.zero)
            {
                this.extraPolator.AddUpdate(pos, Quaternion.LookRotation(dir, Vector3.up));
            }
            else
            {
                this.extraPolator.AddUpdate(pos);
            }

            if (this.extraPolator.LastDifferenceMagnitude > 0.1f)
            {
                this.bodyAnimator.SetInteger(Statics.BodyAnimatorAnimationStateID, 1);
            }
            else
            {
                this.bodyAnimator.SetInteger(Statics.BodyAnimatorAnimationStateID, 0);
            }
        }

        public void OnDiscard()
        {
            GameObject.Destroy(body);
        }

        public void OnRagdoll()
        {
            // Removing the animator stops it from posing the bones, so physics can move them.
            GameObject.Destroy(bodyAnimator);

            // Switches off the body's own box collider and activates the ragdoll root (child 0)
            // with its first three children, so the order of children in the prefab matters here.
            body.GetComponent<BoxCollider>().enabled = false;
            GameObject ragdoll = body.transform.GetChild(0).gameObject;
            ragdoll.SetActive(true);
            ragdoll.transform.GetChild(0).gameObject.SetActive(true);
            ragdoll.transform.GetChild(1).gameObject.SetActive(true);
            ragdoll.transform.GetChild(2).gameObject.SetActive(true);

            // Making the rigidbody non-kinematic lets physics take over the ragdoll root.
            ragdoll.GetComponent<Rigidbody>().isKinematic = false;
            ragdoll.GetComponent<BoxCollider>().enabled = true;

            // Collider generation starts only when the ragdoll tracker accepts the transform.
            if (ColonySurvival.Client.RagdollTracker.StartTracking(ragdoll.transform))
            {
                ColonySurvival.Client.Physics.ColliderGeneration.StartTracking(ragdoll.transform, 2);
            }
        }

        public void SetType(NPCType type)
        {
            // Skips the material swap when the type is unchanged.
            if (type != this.type)
            {
                this.type = type;
                RefreshMaterial();
            }
        }

        public float UpdateVisualPosition(double timeNow)
        {
            // Returns the interpolator's factor, which is the number of update periods elapsed
            // since the newest sample.
            return this.extraPolator.ApplyInterpolation(timeNow, this.body.transform);
        }

        public Transform GetTransform()
        {
            return body.transform;
        }

        public void ParentToClosest(Transform attached, Vector3 localPosition)
        {
            // Converts the hit point from body-local space to world space, then searches the
            // skeleton under child 0 for the nearest transform.
            Vector3 worldPos = this.body.transform.TransformPoint(localPosition);
            float closestDistance;
            Transform closestPart = GetClosestPart(this.body.transform.GetChild(0), worldPos, out closestDistance);

            // Reparents first, then sets localPosition in the new parent's space, so the
            // attachment lands exactly on the given world point.
            attached.SetParent(closestPart);
            attached.localPosition = closestPart.InverseTransformPoint(worldPos);
        }

        /// <summary>
        /// Depth-first search over root and all its descendants, comparing pivot distances. The
        /// strict &lt; keeps the transform visited first on ties, so a parent wins over an equally
        /// close child.
        /// </summary>
        private Transform GetClosestPart(Transform root, Vector3 worldPosition, out float closestDistance)
        {
            Transform closestTransf = root;

            closestDistance = Vector3.Distance(root.transform.position, worldPosition);

            int count = root.childCount;
            for (int i = 0; i < count; i++)
            {
                float newDistance;
                Transform newTransform = GetClosestPart(root.GetChild(i), worldPosition, out newDistance);

                if (newDistance < closestDistance)
                {
                    closestTransf = newTransform;
                    closestDistance = newDistance;
                }
            }

            return closestTransf;
        }

        private void RefreshMaterial()
        {
            // The dictionary indexer throws KeyNotFoundException for any NPCType that is absent
            // from MaterialNameLookup.
            this.bodyRenderer.sharedMaterial = Materials.Get(Statics.MaterialNameLookup[this.type]);
        }

        /// <summary>
        /// Shared, lazily created resources used by all NPC bodies.
        /// </summary>
        private static class Statics
        {
            private static Transform BodyParent;
            private static GameObject BodyPrefab;

            public static int BodyAnimatorAnimationStateID;

            /// <summary>
            /// Maps each NPC type to the material name passed to Materials.Get; a name need not
            /// match its enum member.
            /// </summary>
            public static readonly Dictionary<NPCType, string> MaterialNameLookup = new Dictionary<NPCType, string>()
            {
                { NPCType.Laborer, "Laborer" },
                { NPCType.Miner, "Miner" },
                { NPCType.Smelter, "Smelter" },
                { NPCType.Crafter, "Artisan" },
                { NPCType.WheatFarmer, "Farmer" },
                { NPCType.Baker, "Baker" },
                { NPCType.Forester, "Forester" },
                { NPCType.GuardBow, "Guard" },
                { NPCType.Zombie, "Zombie" },
                { NPCType.Minter, "Minter" },
                { NPCType.Merchant, "Merchant" },
                { NPCType.FlaxFarmer, "FlaxFarmer" },
                { NPCType.Grinder, "Grinder" },
                { NPCType.BerryFarmer, "BerryFarmer" },
            };


            /// <summary>
            /// Loads the prefab and creates the parent object only when they are missing, so
            /// calling this on every construction costs little.
            /// </summary>
            public static void Check()
            {
                if (BodyPrefab == null)
                {
                    BodyPrefab = Resources.Load<GameObject>("GenericBody");
                }

                if (BodyParent == null)
                {
                    BodyParent = new GameObject("NPCBody Parent").transform;
                }
            }

            /// <summary>
            /// Requires Check to have run first; every body becomes a child of the shared parent.
            /// </summary>
            public static GameObject GetNewBody()
            {
                return UnityEngine.GameObject.Instantiate(BodyPrefab, BodyParent);
            }
        }
    }
}
