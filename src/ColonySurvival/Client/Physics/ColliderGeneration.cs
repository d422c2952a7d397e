/*
 * Keeps short-lived box colliders around solid voxels near a set of tracked transforms, so those
 * objects have physics contact with the voxel world. Callers register a transform and a range with
 * StartTracking. Update is called repeatedly and does real work at most once per 0.05 s. On each
 * run it fills a cube of colliders around any source that entered a new voxel, refreshes the
 * timestamps of blocks already present, and destroys blocks not refreshed within
 * RagdollTracker.RagdollTimeoutTime. Block positions are keyed by real voxel coordinates and moved
 * along whenever the floating origin shifts.
 */
using System;
using Welremex;
using Welremex.Threading;
using UnityEngine;
using Time = Welremex.Time;
using Vector3Int = Welremex.Vector3Int;

namespace ColonySurvival.Client.Physics {
    public static class ColliderGeneration {
        /// <summary>
        /// A registered transform plus the half-width of the voxel cube built around it.
        /// </summary>
        struct ColliderSource {
            public Transform transform;
            public int range;
            public Vector3Int lastVoxel;


            public ColliderSource(Transform transform, int range) {
                this.transform = transform;
                this.range = range;
                // Starting from invalidPos means the first pass always sees a changed voxel and
                // builds colliders immediately.
                this.lastVoxel = Vector3Int.invalidPos;
            }
        }
        /// <summary>
        /// One collider object per voxel, stamped with the pass that last needed it.
        /// </summary>
        struct ColliderBlock {
            public double lastUpdate;
            public GameObject gameObject;

            public ColliderBlock(Vector3Int location) {
                gameObject = new GameObject();
                gameObject.AddComponent<BoxCollider>();
                // The collider sits at the origin-relative position, while the dictionary key
                // stays in real coordinates.
                gameObject.transform.position = FloatingOrigin.RealToFake(location).Vector;
                // The shared parent is created lazily by the first block and reused afterwards.
                if (colliderParent == null) {
                    colliderParent = new GameObject("ColliderParent").transform;
                }
                gameObject.transform.parent = colliderParent;
                gameObject.layer = (int)LayerWelremex.VoxelColliderOnly;
                // Reads the static pass time, so blocks must only be built inside UpdateInternal.
                lastUpdate = currentUpdate;
            }
        }

        static Transform colliderParent;
        static System.Collections.Generic.List<ColliderSource> trackedColliders = new System.Collections.Generic.List<ColliderSource>(10);
        static readonly System.Collections.Generic.Dictionary<Vector3Int, ColliderBlock> madeBlocks = new System.Collections.Generic.Dictionary<Vector3Int, ColliderBlock>(128);

        static System.Collections.Generic.Stack<Vector3Int> blockDeletionBuffer = new System.Collections.Generic.Stack<Vector3Int>(16);

        const double updateInterval = 1d / 20d;
        static double lastUpdate = 0;

        static double currentUpdate;

        /// <summary>
        /// Each origin shift must move existing colliders, or they drift away from the voxels they
        /// stand for.
        /// </summary>
        static ColliderGeneration() {
            // subscribe to global
            FloatingOrigin.OnOriginShift += OnShift;
        }

        public static void StartTracking(Transform transform, int range) {
            trackedColliders.Add(new ColliderSource(transform, range));
        }

        static void OnShift(Vector3Int shift) {
            UnityEngine.Vector3 offset = shift.Vector;
            foreach (var item in madeBlocks.Values) {
                // Subtracting the shift keeps every block over the same real voxel.
                item.gameObject.transform.position -= offset;
            }
        }

        public static void Update() {
            double now = Time.SecondsSinceStartDouble;
            // With an interval of 0.05 s and FixedUpdate at 0.02 s, this runs about every third
            // call.
            if (now - lastUpdate > updateInterval) {
                lastUpdate = now;
                UpdateInternal();
            }
        }

        static void UpdateInternal() {
            currentUpdate = Time.SecondsSinceStartDouble;

            for (int i = 0; i < trackedColliders.Count;) {
                var item = trackedColliders[i];
                // A destroyed Unity object compares equal to null, so sources whose transform was
                // destroyed are dropped here.
                if (item.transform == null) {
                    trackedColliders.RemoveAt(i);
                    continue;
                }
                var realPos = FloatingOrigin.FakeToReal(item.transform.position);
                var current = new Vector3Int(realPos);
                if (item.lastVoxel != current) {
                    item.lastVoxel = current;
                    // ColliderSource is a struct, so the updated lastVoxel must be written back
                    // into the list.
                    trackedColliders[i] = item;
                    // Covers (2·range+1)³ voxels; for range 2 that is 5×5×5 = 125 lookups. This
                    // happens only when the source changes voxel, so a source that stays still
                    // refreshes nothing.
                    for (int x = -item.range; x <= item.range; x++) {
                        for (int y = -item.range; y <= item.range; y++) {
                            for (int z = -item.range; z <= item.range; z++) {
                                var pos = current.Add(x, y, z);
                                // Voxels whose solidity cannot be read are skipped, just like
                                // empty ones.
                                if (Data.World.TryIsSolid(pos, out bool isSolid) && isSolid) {
                                    CreateOrMarkBlock(pos);
                                }
                            }
                        }
                    }
                }
                i++; // only if not removed
            }

            // Keys are collected first because a dictionary cannot be modified while it is being
            // enumerated.
            foreach (var item in madeBlocks) {
                if (currentUpdate - item.Value.lastUpdate > RagdollTracker.RagdollTimeoutTime) {
                    blockDeletionBuffer.Push(item.Key);
                }
            }

            while (blockDeletionBuffer.Count > 0) {
                var position = blockDeletionBuffer.Pop();
                if (madeBlocks.TryGetValue(position, out var block)) {
                    UnityEngine.Object.Destroy(block.gameObject);
                    madeBlocks.Remove(position);
                }
            }
        }

        /// <summary>
        /// ColliderBlock is a struct, so the refreshed or new copy is always stored back under its
        /// position.
        /// </summary>
        static void CreateOrMarkBlock(Vector3Int position) {
            if (madeBlocks.TryGetValue(position, out var lastBlock)) {
                lastBlock.lastUpdate = currentUpdate;
            } else {
                lastBlock = new ColliderBlock(position);
            }
            madeBlocks[position] = lastBlock;
        }
    }
}
