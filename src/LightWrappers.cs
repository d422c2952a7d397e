/*
 * Keeps one flat list of light wrappers, at most one per block position, each owning up to two
 * CustomLight objects for a torch, furnace or oven. The public Add methods pass to the Torch,
 * Furnace and Oven nested classes. These read their settings from item custom data on first use,
 * create lights with a looping torch sound, parent them under one shared object and store their
 * real world positions in double precision. After a FloatingOrigin shift, every light's transform
 * is recomputed from those stored positions. Remove and Release destroy the light objects and drop
 * their wrappers.
 */
using Welremex;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using Vector3Int = Welremex.Vector3Int;
using BuiltinBlocks = BlockTypes.Builtin.BuiltinBlocks;

/// <summary>
/// lightWrappers handles placing lights in the game world
/// For each light a child gameObject is created and moved around.
/// </summary>
public static class LightWrappers
{
    /// <summary>
    /// Only the three nested Add methods append here, and each first checks for a wrapper at the
    /// same position, so a position has at most one entry and Remove can delete just the first
    /// match.
    /// </summary>
    private static List<LightWrapper> wrapperList = new List<LightWrapper>();

    /// <summary>
    /// Pairs a block position with up to two lights. Torches and ovens fill only light A and
    /// furnaces fill both, so every method on a light checks it for null first.
    /// </summary>
    private class LightWrapper
    {
        /// <summary>
        /// Real world position in double precision; the transform holds the origin-relative
        /// position, which is rebuilt from this value after each origin shift.
        /// </summary>
        private Vector3Double worldPositionA;
        private CustomLight lightA;
        private Vector3Double worldPositionB;
        private CustomLight lightB;

        public Vector3Int position;

        public LightWrapper(Vector3Int position)
        {
            this.position = position;
        }

        public void SetLightA(CustomLight light, Vector3Double position)
        {
            this.worldPositionA = position;
            this.lightA = light;
            // Setting the transform after the light is created overrides any position the light
            // was created at, so the offset given here decides where it sits.
            this.lightA.gameObject.transform.position = FloatingOrigin.RealToFake(worldPositionA);
        }

        public void CheckLightA(Bounds bounds)
        {
            if (this.lightA != null)
            {
                // Passes the region, already in origin-relative coordinates, to the light's own
                // update check.
                this.lightA.CheckUpdate(bounds);
            }
        }

        public void SetLightB(CustomLight light, Vector3Double position)
        {
            this.worldPositionB = position;
            this.lightB = light;
            this.lightB.gameObject.transform.position = FloatingOrigin.RealToFake(worldPositionB);
        }

        public void CheckLightB(Bounds bounds)
        {
            if (this.lightB != null)
            {
                this.lightB.CheckUpdate(bounds);
            }
        }

        /// <summary>
        /// Recomputes the transforms from the stored real positions rather than moving them by the
        /// shift amount, so repeated shifts do not build up error.
        /// </summary>
        public void UpdatePos()
        {
            if (this.lightA != null)
            {
                this.lightA.gameObject.transform.position = FloatingOrigin.RealToFake(worldPositionA);
            }
            if (this.lightB != null)
            {
                this.lightB.gameObject.transform.position = FloatingOrigin.RealToFake(worldPositionB);
            }
        }

        public void Destroy()
        {
            if (this.lightA != null)
            {
                GameObject.Destroy(this.lightA.gameObject);
                // Nulling the reference turns a second Destroy, and later UpdatePos or Check
                // calls, into no-ops for this light.
                this.lightA = null;
            }

            if (this.lightB != null)
            {
                GameObject.Destroy(this.lightB.gameObject);
                this.lightB = null;
            }
        }
    }

    private static Action<LightWrapper> LightShift = (LightWrapper light) =>
    {
        light.UpdatePos();
    };

    private static GameObject wrapperParent;

    static LightWrappers()
    {
        // The static constructor runs on first use of the class, and from then on every origin
        // shift re-places all lights.
        FloatingOrigin.OnOriginShift += OnShift;
    }

    /// <summary>
    /// Clearing wrapperParent makes the next SetParent create a new parent object.
    /// </summary>
    public static void Release()
    {
        wrapperList.ForEach((LightWrapper light) =>
        {
            light.Destroy();
        });
        wrapperList = new List<LightWrapper>();
        wrapperParent = null;
    }

    public static void UpdateNearChunk(Vector3Int chunkPos)
    {
        Bounds bounds = new Bounds();
        // A 16-unit cube starting at chunkPos: for chunkPos (32, 0, 16) it spans (32, 0, 16) to
        // (48, 16, 32), with center (40, 8, 24).
        bounds.SetMinMax(chunkPos.Vector, chunkPos.Vector + new Vector3(16f, 16f, 16f));
        // Only the center is converted to origin-relative space. The size stays 16 on each axis,
        // so the box keeps its extent while matching the lights' transform space.
        bounds.center = FloatingOrigin.RealToFake(bounds.center);
        UpdateLightsCovering(bounds);
    }

    public static void UpdateLightsCovering(Vector3Int posInt)
    {
        Bounds bounds = new Bounds();
        // A one-block box from posInt to posInt + (1, 1, 1), converted to origin-relative space
        // the same way.
        bounds.SetMinMax(posInt.Vector, posInt.Add(1, 1, 1).Vector);
        bounds.center = FloatingOrigin.RealToFake(bounds.center);
        UpdateLightsCovering(bounds);
    }

    /// <summary>
    /// The bounds must already be origin-relative; both lights of every wrapper are checked.
    /// </summary>
    public static void UpdateLightsCovering(Bounds bounds)
    {
        for (int i = 0; i < wrapperList.Count; i++)
        {
            LightWrapper lightW = wrapperList[i];
            lightW.CheckLightA(bounds);
            lightW.CheckLightB(bounds);
        }
    }

    private static void AddTorchLoop(GameObject obj, float volume)
    {
        var audioVar = AudioManager.Loop("torch", obj, volume);
        // With linear rolloff the loop plays at full volume within 2 units and fades to silence at
        // 8 units.
        audioVar.rolloffMode = AudioRolloffMode.Linear;
        audioVar.maxDistance = 8.0f;
        audioVar.minDistance = 2.0f;
    }

    public static void AddTorch(Welremex.Vector3Int position, ushort type)
    {
        Torch.Add(position, type);
    }

    public static void AddFurnace(Welremex.Vector3Int position, ushort type)
    {
        Furnace.Add(position, type);
    }

    public static void AddOven(Welremex.Vector3Int position, ushort type)
    {
        Oven.Add(position, type);
    }

    public static void Remove(Welremex.Vector3Int position, ushort type)
    {
        // Matches by position only; nothing happens when no light is registered there.
        int index = wrapperList.FindIndexWhere<LightWrapper, Vector3Int>(LightPositionEquals, position);
        if (index >= 0)
        {
            LightWrapper lightW = wrapperList[index];
            lightW.Destroy();
            wrapperList.RemoveAt(index);
        }
    }

    /// <summary>
    /// Creates the shared parent lazily for the first light, and again after Release has cleared
    /// it.
    /// </summary>
    private static void SetParent(Component light)
    {
        if (wrapperParent == null)
        {
            wrapperParent = new GameObject("LightWrapperParent");
        }
        light.gameObject.transform.parent = wrapperParent.transform;
    }

    /// <summary>
    /// The shift amount is not needed, because UpdatePos converts each stored real position afresh.
    /// </summary>
    private static void OnShift(Vector3Int shift)
    {
        wrapperList.ForEach(LightShift);
    }

    private static Func<LightWrapper, Vector3Int, bool> LightPositionEquals = (LightWrapper light, Vector3Int pos) =>
    {
        return light.position == pos;
    };

    private static class Torch
    {
        private static readonly float intensity;
        private static readonly float volume;
        private static readonly float range;
        private static Color color;
        /// <summary>
        /// Runs on first use of Torch, that is on the first AddTorch call. Colour channels are
        /// stored as 0 to 255 and divided by 255, so 255 gives 1.0 and 128 about 0.502; alpha is
        /// always 1.
        /// </summary>
        static Torch()
        {
            Welremex.JSON.JSONNode torch = ItemTypes.GetCustomData("torch");
            volume = torch["volume"].GetAs<float>();
            intensity = torch["intensity"].GetAs<float>();
            range = torch["range"].GetAs<float>();
            color = new Color()
            {
                r = torch["red"].GetAs<float>() / 255.0f,
                g = torch["green"].GetAs<float>() / 255.0f,
                b = torch["blue"].GetAs<float>() / 255.0f,
                a = 1.0f
            };
            Log.Write("Initialized torch class");
        }

        public static void Add(Vector3Int position, ushort type)
        {
            // A second Add at an occupied position is ignored, whatever the block type.
            int index = wrapperList.FindIndexWhere<LightWrapper, Vector3Int>(LightPositionEquals, position);
            if (index < 0)
            {
                // TorchYP puts the light 0.16 above the block position, every other torch type 0.3
                // above.
                Vector3 offset = type == BuiltinBlocks.TorchYP ? Vector3.up * 0.16f : Vector3.up * 0.3f;
                CustomLight light = CustomLight.Create(position, color, intensity, range);
                AddTorchLoop(light.gameObject, volume);
                SetParent(light);

                LightWrapper lightW = new LightWrapper(position);
                lightW.SetLightA(light, position.VectorD + offset);

                wrapperList.Add(lightW);
            }
        }
    }

    private static class Furnace
    {
        private static readonly float upVolume;
        private static readonly float upIntensity;
        private static readonly float upRange;
        private static Color upColor;
        private static readonly float sideVolume;
        private static readonly float sideIntensity;
        private static readonly float sideRange;
        private static Color sideColor;

        /// <summary>
        /// Reads the "up" and "side" groups from the furnace custom data and converts their colours
        /// from 0 to 255 into 0 to 1, as Torch does.
        /// </summary>
        static Furnace()
        {
            Welremex.JSON.JSONNode furnace = ItemTypes.GetCustomData("furnace");
            Welremex.JSON.JSONNode localInfo = furnace["up"];

            upVolume = localInfo["volume"].GetAs<float>();
            upIntensity = localInfo["intensity"].GetAs<float>();
            upRange = localInfo["range"].GetAs<float>();
            upColor = new Color()
            {
                r = localInfo["red"].GetAs<float>() / 255.0f,
                g = localInfo["green"].GetAs<float>() / 255.0f,
                b = localInfo["blue"].GetAs<float>() / 255.0f,
                a = 1.0f
            };

            localInfo = furnace["side"];
            sideVolume = localInfo["volume"].GetAs<float>();
            sideIntensity = localInfo["intensity"].GetAs<float>();
            sideRange = localInfo["range"].GetAs<float>();
            sideColor = new Color()
            {
                r = localInfo["red"].GetAs<float>() / 255.0f,
                g = localInfo["green"].GetAs<float>() / 255.0f,
                b = localInfo["blue"].GetAs<float>() / 255.0f,
                a = 1.0f
            };
        }

        public static void Add(Vector3Int position, ushort type)
        {
            int index = wrapperList.FindIndexWhere<LightWrapper, Vector3Int>(LightPositionEquals, position);
            if (index < 0)
            {
                //create up position
                CustomLight upLight = CustomLight.Create(position, upColor, upIntensity, upRange);
                AddTorchLoop(upLight.gameObject, upVolume);
                SetParent(upLight);

                //create side position
                Vector3 faceOffset = Vector3.zero;

                // The lit type picks the face for the side light: 0.55 outward along that axis and
                // 0.25 down. For FurnaceLitXP at (10, 5, 3) the side light sits at (10.55, 4.75,
                // 3). Any other type keeps the offset at zero, so the side light sits at the block
                // position.
                if (type == BuiltinBlocks.FurnaceLitXP)
                {
                    faceOffset = new Vector3(0.55f, -0.25f, 0.0f);
                }
                else if (type == BuiltinBlocks.FurnaceLitXN)
                {
                    faceOffset = new Vector3(-0.55f, -0.25f, 0.0f);
                }
                else if (type == BuiltinBlocks.FurnaceLitZP)
                {
                    faceOffset = new Vector3(0.00f, -0.25f, 0.55f);
                }
                else if (type == BuiltinBlocks.FurnaceLitZN)
                {
                    faceOffset = new Vector3(0.00f, -0.25f, -0.55f);
                }

                //create side position
                CustomLight sideLight = CustomLight.Create(position, sideColor, sideIntensity, sideRange);
                AddTorchLoop(sideLight.gameObject, sideVolume);
                // SetParent on the up light has already created wrapperParent if it was missing,
                // so it is not null here.
                sideLight.gameObject.transform.parent = wrapperParent.transform;

                //create wrapper
                LightWrapper lightW = new LightWrapper(position);
                // The up light sits 0.55 above the block position. Both lights share one wrapper,
                // so Remove destroys them together.
                lightW.SetLightA(upLight, position.VectorD + (Vector3.up * 0.55f));
                lightW.SetLightB(sideLight, position.VectorD + faceOffset);

                wrapperList.Add(lightW);
            }
        }
    }

    private static class Oven
    {
        private static readonly float volume;
        private static readonly float intensity;
        private static readonly float range;
        private static Color color;

        static Oven()
        {
            var oven = ItemTypes.GetCustomData("oven");
            volume = oven["volume"].GetAs<float>();
            intensity = oven["intensity"].GetAs<float>();
            range = oven["range"].GetAs<float>();
            color = new Color()
            {
                r = oven["red"].GetAs<float>() / 255.0f,
                g = oven["green"].GetAs<float>() / 255.0f,
                b = oven["blue"].GetAs<float>() / 255.0f,
                a = 1.0f
            };
        }

        public static void Add(Vector3Int position, ushort type)
        {
            int index = wrapperList.FindIndexWhere<LightWrapper, Vector3Int>(LightPositionEquals, position);
            if (index < 0)
            {
                Vector3 faceOffset = Vector3.zero;

                // Uses the same face offsets as the furnace side light; any other type keeps the
                // light at the block position.
                if (type == BuiltinBlocks.OvenLitXP)
                {
                    faceOffset = new Vector3(0.55f, -0.25f, 0.0f);
                }
                else if (type == BuiltinBlocks.OvenLitXN)
                {
                    faceOffset = new Vector3(-0.55f, -0.25f, 0.0f);
                }
                else if (type == BuiltinBlocks.OvenLitZP)
                {
                    faceOffset = new Vector3(0.00f, -0.25f, 0.55f);
                }
                else if (type == BuiltinBlocks.OvenLitZN)
                {
                    faceOffset = new Vector3(0.00f, -0.25f, -0.55f);
                }

                CustomLight light = CustomLight.Create(position, color, intensity, range);
                AddTorchLoop(light.gameObject, volume);
                SetParent(light);

                LightWrapper lightW = new LightWrapper(position);
                lightW.SetLightA(light, position.VectorD + faceOffset);

                wrapperList.Add(lightW);
            }
        }
    }
}
