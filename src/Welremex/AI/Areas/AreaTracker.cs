/*
 * Static client-side registry of job areas, grouped by AreaType. ProcessUpdate replaces the whole
 * registry with server data, which RequestUpdate asks for. Add appends one area, and RemoveArea
 * deletes matching areas and reports each deletion to the server. SetActiveJobs and SetActiveNone
 * switch the highlight of five job types and record the mode in activeAreas; Area.Initialize and
 * ResetHighlightArea read that mode. TryHighlightArea, ResetHighlightArea, IsArea and Intersects
 * scan every list and stop at the first match.
 */
using System;
using System.Collections.Generic;
using Welremex;
using UnityEngine;

namespace Welremex.AI.Areas
{
    public static class AreaTracker
    {
        /// <summary>
        /// Read when new areas are built, so areas created after SetActiveJobs start visible.
        /// </summary>
        static ActiveAreas activeAreas = ActiveAreas.None;
        /// <summary>
        /// The entire collection of areas. Enumerate all areas that exist for all <see cref="AreaType"/>s.
        /// </summary>
        static Dictionary<AreaType, List<Area>> collection = new Dictionary<AreaType, List<Area>>();
        /// <summary>
        /// These delegates are stored once, so each ForEach and ExistsWhere call reuses them
        /// instead of building new ones.
        /// </summary>
        static readonly Action<Area> SetActiveAction = (area) => { area.SetActive(true); };
        static readonly Action<Area> SetInactiveAction = (area) => { area.SetActive(false); };
        static readonly Func<Area, Vector3Int, bool> IsAreaAt = (area, v) => { return area.Contains(v); };
        static readonly Func<Area, Bounds, bool> DoesAreaIntersectWith = (area, bounds) => { return area.Intersects(bounds); };

        /// <summary>
        /// Reset all static data in this instance
        /// </summary>
        public static void Release()
        {
            activeAreas = ActiveAreas.None;
            // A new dictionary replaces the old one, and OnDestroy is not called on the areas it
            // held.
            collection = new Dictionary<AreaType, List<Area>>();
        }

        /// <summary>
        /// Send out a request for state synchronization.
        /// </summary>
        public static void RequestUpdate()
        {
            using (var builder = ByteBuilder.Get()) {
                builder.Write((ushort)General.Networking.ServerMessageType.RequestAreaData);
                ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
            }
        }

        public static ActiveAreas GetActiveAreas()
        {
            return activeAreas;
        }

        /// <summary>
        /// Only Forestry, Mine, FlaxFarm, WheatFarm and BerryFarm areas are shown; areas of any
        /// other type keep their state. A call while already in Jobs mode does nothing.
        /// </summary>
        public static void SetActiveJobs()
        {
            if(activeAreas != ActiveAreas.Jobs)
            {
                List<Area> l;
                if (collection.TryGetValue(AreaType.Forestry, out l))
                    l.ForEach(SetActiveAction);
                if (collection.TryGetValue(AreaType.Mine, out l))
                    l.ForEach(SetActiveAction);
                if (collection.TryGetValue(AreaType.FlaxFarm, out l))
                    l.ForEach(SetActiveAction);
                if (collection.TryGetValue(AreaType.WheatFarm, out l))
                    l.ForEach(SetActiveAction);
                if (collection.TryGetValue(AreaType.BerryFarm, out l))
                    l.ForEach(SetActiveAction);

                activeAreas = ActiveAreas.Jobs;
            }
        }

        /// <summary>
        /// Hides the same five types and does nothing when the mode is already None.
        /// </summary>
        public static void SetActiveNone()
        {
            if(activeAreas != ActiveAreas.None)
            {
                List<Area> l;
                if (collection.TryGetValue(AreaType.Forestry, out l))
                    l.ForEach(SetInactiveAction);
                if (collection.TryGetValue(AreaType.Mine, out l))
                    l.ForEach(SetInactiveAction);
                if (collection.TryGetValue(AreaType.FlaxFarm, out l))
                    l.ForEach(SetInactiveAction);
                if (collection.TryGetValue(AreaType.WheatFarm, out l))
                    l.ForEach(SetInactiveAction);
                if (collection.TryGetValue(AreaType.BerryFarm, out l))
                    l.ForEach(SetInactiveAction);

                activeAreas = ActiveAreas.None;
            }
        }

        /// <summary>
        /// Process a request for state synchronization.
        /// </summary>
        public static void ProcessUpdate(ByteReader data)
        {
            // Every earlier area is dropped, its highlight destroyed, before reading. Records repeat
            // as a u8 type, then an s32 count, then that many bounds, until the data ends.
            foreach (var pair in collection)
                pair.Value.ForEach(area => area.OnDestroy());
            collection.Clear();
            // Trace: a record of type Mine, count 2 and two bounds leaves collection[Mine] holding
            // two areas. If the data ends before count is reached, the list keeps what was read. A
            // type that appears twice keeps only its later list.
            while (!data.AtEnd)
            {
                AreaType type = (AreaType)data.ReadU8();
                int count = data.ReadS32();
                Log.Write("Received {0} areas of type {1}", count, type);
                var list = new List<Area>();
                for (int i = 0; i < count && !data.AtEnd; i++)
                {
                    // Each area reads its own bounds from data and takes its visibility from the
                    // current mode.
                    list.Add(new Area(type, data));
                }
                collection[type] = list;
            }
        }

        /// <summary>
        /// Add a new area to the collection of areas.
        /// </summary>
        public static void Add(AreaType type, Area area)
        {
            // Duplicates are not checked, so the same area can be added twice.
            List<Area> areas;
            if (!collection.TryGetValue(type, out areas))
            {
                areas = new List<Area>(3);
                collection[type] = areas;
            }
            
            areas.Add(area);
        }

        /// <summary>
        /// Shows the first area containing location in green, even in None mode, and reports
        /// whether one was found; later matches are left untouched.
        /// </summary>
        public static bool TryHighlightArea(Vector3Int location)
        {
            foreach (var pair in collection)
            {
                var areaList = pair.Value;
                for (int i = 0; i < areaList.Count; i++)
                {
                    if (areaList[i].Contains(location))
                    {
                        areaList[i].SetActive(true);
                        areaList[i].SetColor(Color.green);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the first area containing location back to the visibility of the current mode and
        /// gives it the colour set here.
        /// </summary>
        public static void ResetHighlightArea(Vector3Int location)
        {
            foreach (var pair in collection)
            {
                var areaList = pair.Value;
                for (int i = 0; i < areaList.Count; i++)
                {
                    if (areaList[i].Contains(location))
                    {
                        areaList[i].SetActive(activeAreas == ActiveAreas.Jobs);
                        areaList[i].SetColor(new Color(93.0f / 255, 158.0f / 255, 1.0f));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Test if this location is a valid area.
        /// </summary>
        public static bool IsArea(Vector3Int location)
        {
            // IsAreaAt receives each area together with location.
            foreach (var pair in collection)
            {
                if (pair.Value.ExistsWhere(IsAreaAt, location))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Test if an area is located in this reigon in the world.
        /// </summary>
        public static bool Intersects(Bounds box)
        {
            foreach (var pair in collection)
            {
                if(pair.Value.ExistsWhere(DoesAreaIntersectWith, box))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Remove an area from the collection
        /// </summary>
        public static void RemoveArea(Vector3Int location)
        {
            foreach (var pair in collection)
            {
                var areaList = pair.Value;
                for (int i = 0; i < areaList.Count; i++)
                {
                    if (areaList[i].Contains(location))
                    {
                        Area area = areaList[i];
                        // Stepping i back makes the loop recheck the element that shifts into this
                        // slot: with [A, B, C], where A and B match, A is removed, i goes from -1
                        // to 0, and B is found and removed next.
                        areaList.RemoveAt(i--);

                        SelectionType deletionType;
                        var areaType = area.AreaType;
                        // Only Forestry, Mine, FlaxFarm and BerryFarm have their own deletion
                        // types; WheatFarm and any other type map to WheatFarmerDeletion.
                        if (areaType == AreaType.Forestry)
                            deletionType = SelectionType.ForesterDeletion;
                        else if (areaType == AreaType.Mine)
                            deletionType = SelectionType.MinerDeletion;
                        else if (areaType == AreaType.FlaxFarm)
                            deletionType = SelectionType.FlaxFarmerDeletion;
                        else if (areaType == AreaType.BerryFarm)
                            deletionType = SelectionType.BerryFarmerDeletion;
                        else
                            deletionType = SelectionType.WheatFarmerDeletion;

                        using (var builder = ByteBuilder.Get())
                        {
                            // Layout is the ushort SelectionMade, then the ushort deletion type, then the area's
                            // minimum corner. The server must read it in this order.
                            builder.Write((ushort)General.Networking.ServerMessageType.SelectionMade);
                            builder.Write((ushort)deletionType);
                            builder.Write(area.PositionKey);
                            ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
                        }

                        // The selection is destroyed only after the message is sent, and only for
                        // this removed copy of the area.
                        area.OnDestroy();
                    }
                }
            }
        }
    }
}
