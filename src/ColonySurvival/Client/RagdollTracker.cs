/*
 * Caps the number of live ragdolls at 25, keeping the ones whose spawn point lies closest to the
 * player. It also destroys each ragdoll after a fixed lifetime. StartTracking admits or rejects a
 * new ragdoll. Update expires old ones and prunes destroyed ones. Origin shifts move every tracked
 * transform. Each tracked transform is a child, and removal destroys its parent object.
 */
using System;
using System.Collections.Generic;
using ColonySurvival.Client;
using UnityEngine;
using Welremex;
using Time = Welremex.Time;
using Vector3Int = Welremex.Vector3Int;

namespace ColonySurvival.Client {
    public static class RagdollTracker {
        struct RagdollItem {
            public Transform transform;
            public double creationTime;
            /// <summary>
            /// Real voxel position at creation; distance ranking uses this, not the current
            /// position.
            /// </summary>
            public Vector3Int startPosition;

            public RagdollItem(Transform transform, double creationTime) {
                startPosition = FloatingOrigin.FakeToReal(transform.position).ToVector3Int;
                this.transform = transform;
                this.creationTime = creationTime;
            }
        }
        static List<RagdollItem> trackedTransforms = new List<RagdollItem>();

        static int maxRagdolls = 25;
        static RagdollSorter ragdollSorter = new RagdollSorter();

        /// <summary>
        /// Set by StartTracking just before sorting, because the comparer reads it.
        /// </summary>
        static Vector3Int playerLocation;

        class RagdollSorter : IComparer<RagdollItem> {
            public int Compare(RagdollItem x, RagdollItem y) {
                var left = (x.startPosition - playerLocation).SqrMagnitude;
                var right = (y.startPosition - playerLocation).SqrMagnitude;
                // The result is the difference of squared distances, so an ascending sort puts the
                // farthest ragdoll last.
                return left - right;
            }
        }

        /// <summary>
        /// The same lifetime also limits how long ColliderGeneration keeps unrefreshed blocks.
        /// </summary>
        public static double RagdollTimeoutTime = 15;

        static RagdollTracker() {
            // subscribe to global
            FloatingOrigin.OnOriginShift += OnShift;
        }

        public static bool StartTracking(Transform transform) {
            playerLocation = PlayerBody.PositionReal.ToVector3Int;
            var newItem = new RagdollItem(transform, Time.SecondsSinceStartDouble);
            if (trackedTransforms.Count < maxRagdolls) {
                trackedTransforms.Add(newItem);
                return true;
            } else {
                trackedTransforms.Sort(ragdollSorter);
                var farthest = trackedTransforms[trackedTransforms.Count - 1];
                // A newcomer at the same distance as the farthest is rejected, because a zero
                // result does not count as closer.
                if (ragdollSorter.Compare(farthest, newItem) > 0) {
                    // put closer in
                    UnityEngine.Object.Destroy(farthest.transform.parent.gameObject);

                    trackedTransforms[trackedTransforms.Count - 1] = newItem;

                    return true;
                } else {
                    // would be outside, so not needed
                    UnityEngine.Object.Destroy(newItem.transform.parent.gameObject);
                    return false;
                }
            }
        }

        public static void Update() {
            double now = Time.SecondsSinceStartDouble;
            for (int i = 0; i < trackedTransforms.Count;) {
                var item = trackedTransforms[i];
                if (item.transform == null) {
                    trackedTransforms.RemoveAt(i);
                    continue;
                }
                // Lifetime counts from creation, e.g. created at 100 s and expired on the first
                // Update after 115 s.
                if (now - item.creationTime > RagdollTimeoutTime) {
                    UnityEngine.Object.Destroy(item.transform.parent.gameObject);
                    trackedTransforms.RemoveAt(i);
                    continue;
                }
                i++; // only if not removed
            }
        }

        static void OnShift(Vector3Int shift) {
            UnityEngine.Vector3 offset = shift.Vector;
            for (int i = 0; i < trackedTransforms.Count;) {
                var item = trackedTransforms[i];
                if (item.transform == null) {
                    trackedTransforms.RemoveAt(i);
                    continue;
                }
                // Prunes destroyed entries while shifting, so Update and StartTracking find fewer
                // stale ones.
                item.transform.position -= offset;
                i++; // only if not removed
            }
        }
    }
}
