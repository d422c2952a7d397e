/*
 * Holds one job area as a type plus bounds. It can be built from a network record or from a
 * Bounds, and both paths finish in Initialize, which creates a 2D Selection to draw the area
 * unless the type is None. SetActive, SetColor and OnDestroy forward to that selection. Contains
 * and Intersects test the stored bounds for AreaTracker's lookups.
 */
using System;
using UnityEngine;

using Welremex.Selecting;

namespace Welremex.AI.Areas
{
    /// <summary>
    /// An area for jobs, such as <see cref="AreaType.Forestry"/> or <see cref="AreaType.WheatFarm"/>
    /// </summary>
    public struct Area
    {
        private AreaType areaType;
        private Bounds bounds;
        private Selection selection;

        public Area(AreaType type, ByteReader data)
        {
            areaType = type;
            // A struct constructor must assign every field before calling an instance method such
            // as Initialize, so bounds gets a default here before it is read.
            bounds = new Bounds();
            selection = null;

            // Reads exactly one area's bounds, which moves the reader on;
            // AreaTracker.ProcessUpdate builds areas one after another from the same reader.
            bounds = data.ReadBounds();
            Initialize(type);
        }

        public Area(AreaType type, Bounds box)
        {
            areaType = type;
            bounds = box;
            selection = null;
            Initialize(type);
        }

        public AreaType AreaType
        {
            get
            {
                return areaType;
            }
        }

        /// <summary>
        /// Built from the bounds' minimum corner; AreaTracker.RemoveArea sends this value to name
        /// the area to the server.
        /// </summary>
        public Vector3Int PositionKey
        {
            get
            {
                return new Vector3Int(bounds.min);
            }
        }

        public void OnDestroy()
        {
            if (selection != null)
            {
                selection.OnDestroy();
            }
        }

        public void SetActive(bool state)
        {
            if (selection != null)
            {
                selection.SetActive(state);
            }
        }

        public void SetColor(Color color)
        {
            if (selection != null)
            {
                selection.SetColor(color);
            }
        }

        void Initialize(AreaType type)
        {
            // None areas get no selection, so SetActive, SetColor and OnDestroy do nothing for them.
            if (type == AreaType.None)
                return;
            areaType = type;

            selection = Selection.New(Welremex.Selecting.SelectionType.TwoD);
            selection.SetBounds(bounds);
            selection.SetColor(new Color(23.0f / 255, 23.0f / 255, 144.0f / 255));
            // A new area starts visible only when the tracker is showing job areas.
            selection.SetActive(AreaTracker.GetActiveAreas() == ActiveAreas.Jobs);
        }


        public bool Contains(Vector3Int position)
        {
            return bounds.Contains(position.Vector);
        }

        public bool Intersects(Bounds box)
        {
            return bounds.Intersects(box);
        }
    }
}
