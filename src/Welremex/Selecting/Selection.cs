/*
 * Shows selection markers over world regions and tracks them by SelectionType. New creates each
 * marker on layer 9 under a shared parent. A TwoD marker owns a mesh renderer; its frame mesh is
 * rebuilt in SetBounds and placed through FloatingOrigin. A ThreeD marker draws instanced block
 * meshes each frame in Update, one per non-air block inside its bounds. SelectionTracker lists the
 * markers per type, so origin shifts can move the TwoD ones and Clear can destroy them all.
 */
using System.Collections.Generic;
using General;
using Welremex.Meshing;
using UnityEngine;
using UnityEngine.Rendering;
using BlockTypes;
namespace Welremex.Selecting
{
    public class Selection : MonoBehaviour
    {
        /// <summary>
        /// One property block is shared by every selection and cleared before each use. New creates
        /// it, so SetColor and DrawInstanceList depend on New having been called first.
        /// </summary>
        static MaterialPropertyBlock selectionPropertyBlock = null;
        static GameObject objectParent;

        [SerializeField]
        Bounds bounds;
        /// <summary>
        /// Stores the chunk-aligned real anchor of the 2D frame. UpdatePosition uses it to
        /// recompute the transform position after the origin shifts.
        /// </summary>
        Vector3 realPosition;
        [SerializeField]
        SelectionType selectionType;
        [SerializeField]
        Color color;
        List<Matrix4x4> instances;

        public bool Is2D
        {
            // This test looks only at the height of the bounds, whatever the selectionType is.
            get { return bounds.size.y < 0.1f; }
        }

        /// <summary>
        /// Removes the selection from the tracker before destroying its object, so the tracker
        /// never holds a destroyed entry. SelectionTracker.Clear calls this method directly.
        /// </summary>
        public void OnDestroy()
        {
            SelectionTracker.Remove(selectionType, this);
            Destroy(this.gameObject);
        }

        public void UpdatePosition()
        {
            // Only a TwoD marker has a transform tied to world position. A ThreeD marker
            // recomputes its positions in every Update.
            if (selectionType == SelectionType.TwoD)
                this.gameObject.transform.position = FloatingOrigin.RealToFake(realPosition);
        }

        public void SetColor(Color color)
        {
            this.color = color;
            if (selectionType == SelectionType.TwoD)
            {
                selectionPropertyBlock.Clear();
                selectionPropertyBlock.SetColor("_SelectionAlbedo", color);
                this.gameObject.GetComponent<Renderer>().SetPropertyBlock(selectionPropertyBlock);
            }
        }

        public void SetActive(bool state)
        {
            if (this.gameObject.activeSelf != state)
                this.gameObject.SetActive(state);
        }

        /// <summary>
        /// Returns true only when the bounds actually changed.
        /// </summary>
        public bool SetBounds(Bounds newBounds)
        {
            if (bounds != newBounds)
            {
                this.bounds = newBounds;
                if (selectionType == SelectionType.TwoD)
                {
                    // The frame is anchored at the chunk that contains bounds.min, and the mesh is
                    // built with bounds shifted by that anchor. This keeps vertex coordinates
                    // small, while the transform carries the offset.
                    Vector3Int realPos = new Vector3Int(bounds.min).ToChunk();
                    this.gameObject.transform.position = FloatingOrigin.RealToFake(realPos).Vector;
                    this.realPosition = realPos.Vector;
                    this.gameObject.SetActive(true);
                    this.gameObject.GetComponent<MeshFilter>().sharedMesh = MeshGenerator.Make2DFrame(bounds.Shift(-realPos.Vector), 0.1f, -0.03f);
                }
                return true;
            }
            return false;
        }

        void Update()
        {
            if (selectionType == SelectionType.ThreeD)
            {
                if (instances == null)
                    instances = new List<Matrix4x4>();
                else
                    instances.Clear();

                Vector3Int iMin = new Vector3Int(bounds.min);
                Vector3Int iMax = new Vector3Int(bounds.max);
                bool hasData = true;
                // As soon as one block lookup fails, hasData stops the x, y and z loops. Markers
                // already gathered are still drawn afterwards.
                for (int x = iMin.x; x <= iMax.x && hasData; x++)
                {
                    for (int y = iMin.y; y <= iMax.y && hasData; y++)
                    {
                        for (int z = iMin.z; z <= iMax.z; z++)
                        {
                            Vector3Int p = new Vector3Int(x, y, z);
                            ushort type;
                            if (Data.World.TryGetTypeAt(p, out type))
                            {
                                // Air blocks get no marker.
                                if (type != BlockTypes.Builtin.BuiltinBlocks.Air)
                                {
                                    this.instances.Add(Matrix4x4.Translate(FloatingOrigin.RealToFake(p).Vector));
                                    // Unity's DrawMeshInstanced accepts at most 1023 matrices per
                                    // call, so the list is flushed each time it reaches that
                                    // count.
                                    if (instances.Count == 1023)
                                        DrawInstanceList();
                                }
                            }
                            else
                            {
                                hasData = false;
                                break;
                            }
                        }
                    }
                }
                if (instances.Count > 0)
                    DrawInstanceList();
            }
            else
            {
                // Selections that are not ThreeD draw nothing here, so their list is released.
                instances = null;
            }
        }

        private void DrawInstanceList()
        {
            // The colour is set again before every draw because other selections reuse the same
            // property block. Layer 9 matches the layer that New assigns.
            selectionPropertyBlock.Clear();
            selectionPropertyBlock.SetColor("_SelectionAlbedo", color);
            Graphics.DrawMeshInstanced(GameManager.Instance.VoxelSelectionMesh, 0, GameManager.Instance.VoxelSelectionMaterial, instances, selectionPropertyBlock, ShadowCastingMode.Off, true, 9);
            instances.Clear();
        }

        public static Selection New(SelectionType selectionType)
        {
            if (selectionPropertyBlock == null) selectionPropertyBlock = new MaterialPropertyBlock();
            if (objectParent == null) objectParent = new GameObject("SelectionParent");
            GameObject gameObject = new GameObject();
            gameObject.transform.SetParent(objectParent.transform);
            gameObject.layer = 9;
            if (selectionType == SelectionType.TwoD)
            {
                gameObject.AddComponent<MeshFilter>();
                MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
                meshRenderer.sharedMaterial = GameManager.Instance.VoxelSelectionMaterial;
                selectionPropertyBlock.Clear();
                selectionPropertyBlock.SetColor("_SelectionAlbedo", Color.green);
                meshRenderer.SetPropertyBlock(selectionPropertyBlock);
                meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.BlendProbesAndSkybox;
                meshRenderer.lightProbeUsage = LightProbeUsage.Off;
            }

            Selection selection = gameObject.AddComponent<Selection>();
            selection.selectionType = selectionType;
            // Each new selection starts green. The TwoD renderer gets the same colour through the
            // property block above.
            selection.color = Color.green;
            SelectionTracker.Add(selectionType, selection);
            return selection;
        }
    }

    public static class SelectionTracker
    {
        static Dictionary<SelectionType, List<Selection>> collection;

        /// <summary>
        /// Runs once, so origin-shift handling is subscribed a single time for all selections.
        /// </summary>
        static SelectionTracker()
        {
            collection = new Dictionary<SelectionType, List<Selection>>();
            FloatingOrigin.OnOriginShift += OnOriginShift;
        }

        static void OnOriginShift(Vector3Int shift)
        {
            foreach (KeyValuePair<SelectionType, List<Selection>> kvp in collection)
            {
                kvp.Value.ForEach(s => s.UpdatePosition());
            }
        }

        public static void Clear()
        {
            foreach (KeyValuePair<SelectionType, List<Selection>> kvp in collection)
            {
                // The list is copied first because each OnDestroy removes its entry from the live
                // list while the loop runs. The dictionary is then replaced with an empty one.
                new List<Selection>(kvp.Value).ForEach(arg => { arg.OnDestroy(); });
            }
            collection = new Dictionary<SelectionType, List<Selection>>();
        }

        public static void Add(SelectionType type, Selection selection)
        {
            // A type's list is created on first use with room for 3 entries.
            if (!collection.TryGetValue(type, out var selected))
                collection[type] = selected = new List<Selection>(3);
            selected.Add(selection);
        }

        public static void Remove(SelectionType type, Selection selection)
        {
            // Removing a selection whose type has no list, or one that is not in its list, changes
            // nothing.
            if (collection.TryGetValue(type, out var selected))
            {
                selected.Remove(selection);
            }
        }
    }

}
