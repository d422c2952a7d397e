/*
 * Shows a timed marker above an NPC when the server sends an indicator packet. Process decodes the
 * packet and GetIndicatorObject picks a marker object: the one the NPC already has, then a pooled
 * one, then a new copy of the prefab. One of the Set overloads then attaches it to the NPC, sets
 * its icon and colours, and restarts its timer. Update fills the slider as the cooldown runs and,
 * once it ends, ResetToPool detaches the marker and returns it to the pool. The pool and the
 * per-NPC map are static, so every marker shares them and a new packet for an NPC reuses the
 * marker it already has.
 */
using UnityEngine;
using UnityEngine.UI;
using Welremex;
using System.Collections.Generic;
using NPC;

namespace ColonySurvival.Client.UI.Ingame
{
    public class NPCIndicator : MonoBehaviour
    {
        [SerializeField]
        Slider progress;

        [SerializeField]
        RawImage icon;

        [SerializeField]
        Image sliderFull;

        [SerializeField]
        Image sliderEmpty;

        [SerializeField]
        Image redBand;

        /// <summary>
        /// Filled colours go to sliderFull and emptied colours to sliderEmpty; the happy pair marks
        /// success states and the sad pair marks problems.
        /// </summary>
        static Color HappyColorFilled = new Color(50.0f / 255.0f, 223.0f / 255.0f, 58.0f / 255.0f);
        static Color HappyColorEmptied = new Color(37.0f / 255.0f, 124.0f / 255.0f, 37.0f / 255.0f);

        static Color SadColorFilled = new Color(225.0f / 255.0f, 30.0f / 255.0f, 30.0f / 255.0f);
        static Color SadColorEmptied = new Color(88.0f / 255.0f, 25.0f / 255.0f, 25.0f / 255.0f);

        /// <summary>
        /// Start and end of the current countdown in Welremex.Time seconds; every Set restarts
        /// both, so a repeat packet extends the marker's life.
        /// </summary>
        double timeStart;
        double timeToDiscard;

        /// <summary>
        /// NPC the marker is attached to and keyed under in activeObjects; it is the default value
        /// while the marker sits in the pool.
        /// </summary>
        NPCIdentifier parent;

        /// <summary>
        /// Inactive markers ready for reuse, and the marker currently shown for each NPC.
        /// </summary>
        static Stack<GameObject> pooledObjects = new Stack<GameObject>();
        static Dictionary<NPCIdentifier, GameObject> activeObjects = new Dictionary<NPCIdentifier, GameObject>();
        /// <summary>
        /// Loaded from Resources the first time no marker can be reused, then cached.
        /// </summary>
        static GameObject prefab;

        void Update()
        {
            double currentTime = Welremex.Time.SecondsSinceStartDouble;

            // Example: started at 100 with cooldown 5, at 102.5 the slider reads 0.5, and at 105
            // or later the marker is pooled. A cooldown of 0 pools it on the first Update.
            if (currentTime >= timeToDiscard)
            {
                ResetToPool();
            }
            else
            {
                this.progress.value = (float)Math.InverseLerp(timeStart, timeToDiscard, currentTime);
                // Follows the NPC 1.25 units up and turns so its forward axis points away from
                // PlayerBody.PositionFake; the look direction uses the marker's position from
                // before this move.
                this.transform.SetPositionAndRotation(this.transform.parent.position + (Vector3.up * 1.25f), Quaternion.LookRotation(this.transform.position - PlayerBody.PositionFake, Vector3.up));
            }
        }

        void ResetToPool()
        {
            // The map entry has to be removed under the old parent before parent is cleared.
            activeObjects.Remove(parent);
            parent = default(NPCIdentifier);
            this.transform.SetParent(null);
            pooledObjects.Push(this.gameObject);
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Item indicator that shows the item's icon. MissingItem gets the sad colours and the red
        /// band; Crafted and any other value get the happy colours.
        /// </summary>
        void Set(NPCIdentifier npc, NPCIndicatorType indicatorType, ushort itemType, float newCooldown)
        {
            if (!Set(npc, newCooldown))
                return;

            this.SetIcon(ItemTypes.IndexLookup.GetName(itemType));

            Color colorFilled;
            Color colorEmptied;
            switch (indicatorType)
            {
                case NPCIndicatorType.MissingItem:
                    colorFilled = SadColorFilled;
                    colorEmptied = SadColorEmptied;
                    this.redBand.enabled = true;
                    break;
                default:
                case NPCIndicatorType.Crafted:
                    colorFilled = HappyColorFilled;
                    colorEmptied = HappyColorEmptied;
                    this.redBand.enabled = false;
                    break;
            }

            sliderFull.color = colorFilled;
            sliderEmpty.color = colorEmptied;

            // Runs Update once now, so progress and placement are right before the next frame; a
            // zero cooldown pools the marker here.
            Update();
        }

        /// <summary>
        /// Status indicator: NoFuel and NoPath show sad colours and SuccessIdle happy ones. Any
        /// other type keeps the previous icon and shows sad colours, and the red band is off in
        /// every case.
        /// </summary>
        void Set(NPCIdentifier npc, NPCIndicatorType type, float newCooldown)
        {
            if (!Set(npc, newCooldown))
                return;

            this.redBand.enabled = false;

            bool healthy = false;

            string name = null;
            switch (type)
            {
                case NPCIndicatorType.NoFuel:
                    name = "errorNoFuel";
                    break;
                case NPCIndicatorType.SuccessIdle:
                    healthy = true;
                    name = "errorIdle";
                    break;
                case NPCIndicatorType.NoPath:
                    name = "errorNoPath";
                    break;
            }

            if (name != null)
                this.SetIcon(name);

            if (healthy)
            {
                sliderFull.color = HappyColorFilled;
                sliderEmpty.color = HappyColorEmptied;
            }
            else
            {
                sliderFull.color = SadColorFilled;
                sliderEmpty.color = SadColorEmptied;
            }

            Update();
        }

        /// <summary>
        /// Moves the marker only when the NPC changes, then restarts the countdown whether or not
        /// it moved.
        /// </summary>
        bool Set(NPCIdentifier npc, float cooldown)
        {
            if (npc != parent)
            {
                Transform npcTransform;
                // If the NPC has no transform the marker goes straight back to the pool and the
                // timer fields are left untouched; false tells the caller to stop there.
                if (!npc.TryGetTransform(out npcTransform))
                {
                    this.ResetToPool();
                    return false;
                }

                this.transform.SetParent(npcTransform);
                this.transform.position = npcTransform.position + (Vector3.up * 1.25f);

                // Registers the marker so later packets for the same NPC reuse it instead of
                // taking another.
                activeObjects[npc] = this.gameObject;
                parent = npc;
            }

            timeStart = Welremex.Time.SecondsSinceStartDouble;
            timeToDiscard = timeStart + cooldown;
            return true;
        }

        void SetIcon(string name)
        {
            Texture2D tex = null;
            // A name with no icon leaves tex null, so the icon shows blank.
            ItemTypesClient.IconData.TryGetValue(name, out tex);
            this.icon.texture = tex;        
        }

        public static void Process(ByteReader data)
        {
            // Packet layout: indicator type byte, NPC id, then for Crafted and MissingItem an item
            // type, and finally the cooldown float.
            NPCIndicatorType npcIndicatorType = (NPCIndicatorType)data.ReadU8();
            int npcID = data.ReadS32();

            // Packets for unknown NPCs, and types not listed below, are dropped without reading
            // the rest.
            if (!NPC.NPCManager.Exists(npcID))
                return;

            switch (npcIndicatorType)
            {
                case NPCIndicatorType.Crafted:
                case NPCIndicatorType.MissingItem:
                    // C# evaluates arguments left to right, so ReadU16 runs before ReadF32, which
                    // matches the packet layout.
                    GetIndicatorObject(npcID).GetComponent<NPCIndicator>().Set(npcID, npcIndicatorType, data.ReadU16(), data.ReadF32());
                    break;

                case NPCIndicatorType.NoFuel:
                case NPCIndicatorType.NoPath:
                case NPCIndicatorType.SuccessIdle:
                    GetIndicatorObject(npcID).GetComponent<NPCIndicator>().Set(npcID, npcIndicatorType, data.ReadF32());
                    break;
            }
        }

        static GameObject GetIndicatorObject(NPCIdentifier npc)
        {
            GameObject indicator;

            // Unity's null check skips a marker whose object has been destroyed; destroyed pool
            // entries are discarded the same way below.
            if (activeObjects.TryGetValue(npc, out indicator) && indicator != null)
            {
                indicator.SetActive(true);
                return indicator;
            }

            while (pooledObjects.Count > 0)
            {
                indicator = pooledObjects.Pop();

                if (indicator != null)
                {
                    indicator.SetActive(true);
                    return indicator;
                }
            }

            if (prefab == null)
                prefab = Resources.Load<GameObject>("NPCIndicator");
            // New copy; the Set call that follows parents and positions it.
            return UnityEngine.GameObject.Instantiate(prefab);
        }

        public static void New(NPCIdentifier npc, ushort type, float cooldown)
        {

        }
    }
}
