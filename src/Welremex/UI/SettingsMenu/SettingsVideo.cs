/*
 * Keeps the pending video settings in static fields that the per-setting controls read and write,
 * and moves them between the saved settings object and the engine. Reload refreshes the saved
 * object and copies it into the fields. Apply copies the fields back and serializes them, then
 * pushes them into screen mode, quality settings, shaders, shadows, the main camera, its
 * scattering and post-processing components, and the sky's reflection probe. Turning the page off
 * runs Reload, so edits made without Apply are dropped. Three intensity values come from a
 * separate advanced-variables object and are only read here.
 */
using System;
using Welremex.UI.DevMenu;
using UnityEngine;
using General.Settings;
using UnityEngine.PostProcessing;
using ColonySurvival.Client.Scenes;

namespace Welremex.UI.SettingsMenu
{
    public class SettingsVideo : MonoBehaviour
    {
        /// <summary>
        /// Pending values shared by every control on the page and by Apply. Controls write them on
        /// each change, but the engine sees them only when Apply runs. Until the first Reload they
        /// hold C# defaults (false, zero, first enum member).
        /// </summary>
        public static bool AnisotropicFiltering;
        public static bool FullScreen;
        /// <summary>
        /// Used only when FullScreen is true. In windowed mode ApplyResolution keeps the current
        /// window size and this value is only saved.
        /// </summary>
        public static Vector2Int ScreenResolution;
        /// <summary>
        /// Level 0 to 2, high to low as listed by VideoShaderQuality. Any other value makes
        /// SetShaderQuality log an error and change nothing.
        /// </summary>
        public static int ShaderQuality;
        /// <summary>
        /// Level 0 to 6, from 445 (farthest) down to 32. Other values leave the shadow distance as
        /// it was.
        /// </summary>
        public static int SunShadowDistance;
        /// <summary>
        /// Level 0 to 6, from four-cascade soft VeryHigh shadows down to no shadows. Other values
        /// change nothing.
        /// </summary>
        public static int SunShadowQuality;
        /// <summary>
        /// Passed to QualitySettings.vSyncCount, except that in the main menu it is raised to at
        /// least 1.
        /// </summary>
        public static int VSync;
        /// <summary>
        /// Whole number that the slider control rounds to, written straight to the main camera's
        /// fieldOfView.
        /// </summary>
        public static int FieldOfView;
        public static bool LightScattering;
        public static bool DepthOfField;
        public static bool AmbientOcclusion;
        public static bool EyeAdaptation;
        public static bool Bloom;
        public static AmbientReflectionType AmbientReflections;
        public static AntiAliasingType AntiAliasing;

        /// <summary>
        /// Members are dropdown positions, because VideoAmbientReflections casts the selected index
        /// to this type. Reordering them changes which entry picks which mode. Skybox members
        /// capture only the SkyDome layer, and Terrain members add StaticClose.
        /// </summary>
        public enum AmbientReflectionType : int
        {
            None,
            SkyboxVerySlow,
            SkyboxSlow,
            SkyboxFrequent,
            SkyboxVeryFrequent,
            SkyboxConstant,
            TerrainFrequent,
            TerrainVeryFrequent,
            TerrainConstant,
        }

        /// <summary>
        /// Also cast directly from a dropdown index in VideoAntiAliasing, so the order must match
        /// that list. The FXAA members pick presets ExtremePerformance, Default and ExtremeQuality.
        /// TAA switches the method and uses no preset.
        /// </summary>
        public enum AntiAliasingType : int
        {
            None,
            FXAALow,
            FXAAMedium,
            FXAAHigh,
            TAA,
        }

        /// <summary>
        /// Built when the class is first used. Apply reads its three intensities on every call and
        /// never changes them.
        /// </summary>
        private static ClientAdvancedVariables variablesClient = new ClientAdvancedVariables();

        /// <summary>
        /// The profile copy the last Apply made, destroyed once the next Apply replaces it.
        /// </summary>
        private static PostProcessingProfile appliedProfile;

        /// <summary>
        /// Intensity values kept apart from the toggles. Reload and Apply do not copy them; Apply
        /// only reads them when configuring scattering, ambient occlusion and bloom.
        /// </summary>
        [AutoVariable()]
        public class ClientAdvancedVariables : VariablesHelper
        {
            public float LightScatteringFactor;
            public float AmbientOcclusionIntensity;
            public float BloomIntensity;

            public ClientAdvancedVariables() : base("gamedata/settings/client.json", "AdvancedVideo")
            {
            }
        }

        /// <summary>
        /// Hiding the page or leaving the menu discards unapplied edits by reloading the saved
        /// values, so controls show them on the next show and the game never reads unapplied ones.
        /// </summary>
        void OnDisable()
        {
            Reload();
        }

        /// <summary>
        /// Calls SetActive only on a real change of state. Switching off runs OnDisable and so
        /// discards unapplied edits.
        /// </summary>
        public void SetActive(bool state)
        {
            if (gameObject.activeSelf != state)
            {
                gameObject.SetActive(state);
            }
        }

        /// <summary>
        /// Destroying an active page also runs OnDisable, so a Reload happens here too.
        /// </summary>
        public void Clear()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Instance method that forwards to the static Apply, for callers that need a component
        /// method, such as a button handler.
        /// </summary>
        public void InstanceApply()
        {
            Apply();
        }
        /// <summary>
        /// Controls pick up the reloaded values on their next Update, since each one polls these
        /// fields every frame.
        /// </summary>
        public static void Reload()
        {
            SavedVariables.Variables savedVariables = SavedVariables.Get;

            // Refreshes the saved object first, so the copies below take reloaded values rather
            // than what the object held before.
            savedVariables.ReloadSettings();

            AmbientOcclusion = savedVariables.AmbientOcclusion;
            EyeAdaptation = savedVariables.EyeAdaptation;
            Bloom = savedVariables.Bloom;
            AnisotropicFiltering = savedVariables.AnisotropicFiltering;
            FullScreen = savedVariables.FullScreen;
            // Assigning the components works because ScreenResolution is a static field; through a
            // property it would only change a returned copy.
            ScreenResolution.x = savedVariables.ResolutionX;
            ScreenResolution.y = savedVariables.ResolutionY;
            ShaderQuality = savedVariables.ShaderQuality;
            SunShadowDistance = savedVariables.SunShadowDistance;
            SunShadowQuality = savedVariables.SunShadowQuality;
            VSync = savedVariables.VSync;
            FieldOfView = savedVariables.FieldOfView;
            LightScattering = savedVariables.LightScattering;
            AmbientReflections = savedVariables.AmbientReflections;
            AntiAliasing = savedVariables.AntiAliasing;
            DepthOfField = savedVariables.DepthOfField;
        }

        /// <summary>
        /// Windowed mode ignores ScreenResolution. With FullScreen false, a 1600x900 window and
        /// ScreenResolution 1920x1080, the call is SetResolution(1600, 900, false, rate), which
        /// only changes the mode. The refresh rate comes from the saved settings, which Apply does
        /// not set.
        /// </summary>
        public static void ApplyResolution()
        {
            if (FullScreen)
            {
                Screen.SetResolution(ScreenResolution.x, ScreenResolution.y, FullScreen, SavedVariables.Get.RefreshRate);
            }
            else
            {
                Screen.SetResolution(Screen.width, Screen.height, FullScreen, SavedVariables.Get.RefreshRate);
            }
        }

        /// <summary>
        /// Copies every pending field into the saved object and serializes it, then applies the
        /// values to the engine. Camera.main must exist when this is called. The scattering
        /// component, the post-processing behaviour and the sky are each optional and are skipped
        /// when absent.
        /// </summary>
        public static void Apply()
        {
            SavedVariables.Variables savedVariables = SavedVariables.Get;

            savedVariables.AmbientOcclusion = AmbientOcclusion;
            savedVariables.EyeAdaptation = EyeAdaptation;
            savedVariables.Bloom = Bloom;
            savedVariables.AnisotropicFiltering = AnisotropicFiltering;
            savedVariables.FullScreen = FullScreen;
            savedVariables.ResolutionX = ScreenResolution.x;
            savedVariables.ResolutionY = ScreenResolution.y;
            savedVariables.ShaderQuality = ShaderQuality;
            savedVariables.SunShadowDistance = SunShadowDistance;
            savedVariables.SunShadowQuality = SunShadowQuality;
            savedVariables.VSync = VSync;
            savedVariables.FieldOfView = FieldOfView;
            savedVariables.LightScattering = LightScattering;
            savedVariables.AmbientReflections = AmbientReflections;
            savedVariables.AntiAliasing = AntiAliasing;
            savedVariables.DepthOfField = DepthOfField;

            // Saving happens before any engine setting is touched, and the steps below only read
            // the static fields.
            savedVariables.Serialize();

            QualitySettings.anisotropicFiltering = AnisotropicFiltering ? UnityEngine.AnisotropicFiltering.Enable : UnityEngine.AnisotropicFiltering.Disable;

            ApplyResolution();
            SetShaderQuality(ShaderQuality);
            SetShadowDistance(SunShadowDistance);
            SetShadowQuality(SunShadowQuality);

            // The main menu forces synced frames: VSync 0 becomes 1 there, while 2 stays 2. In
            // other scene states the value is used as is.
            QualitySettings.vSyncCount = SceneManagerWrapper.GetStateGeneral() == SceneManagerWrapper.SceneStateGeneral.MainMenu ? Math.Max(1, VSync) : VSync;
            Camera.main.fieldOfView = FieldOfView;

            // Scattering is optional. When present, its on/off state follows LightScattering, and
            // its density is set from the advanced variables even when it is being disabled.
            TOD_Scattering scattering = Camera.main.GetComponent<TOD_Scattering>();

            if (scattering != null)
            {
                scattering.enabled = LightScattering;
                scattering.GlobalDensity = variablesClient.LightScatteringFactor;
            }

            PostProcessingBehaviour postBehaviour = Camera.main.GetComponent<PostProcessingBehaviour>();
            if (postBehaviour != null) 
            {
                // Edits a copy of the profile, so the shared profile asset is not modified; each
                // Apply creates a new copy and destroys the one it replaces, if an Apply made it.
                PostProcessingProfile postProfile = Instantiate(postBehaviour.profile);

                // The copy above is made from the behaviour's current profile, which after the
                // first Apply is the previous copy. Any field not set here therefore carries over
                // from it.
                postProfile.ambientOcclusion.enabled = AmbientOcclusion;
                // Model settings are read as a copy, edited and assigned back; without the final
                // assignment the intensity change would be lost.
                var aoSettings = postProfile.ambientOcclusion.settings;
                aoSettings.intensity = variablesClient.AmbientOcclusionIntensity;
                postProfile.ambientOcclusion.settings = aoSettings;

                postProfile.eyeAdaptation.enabled = EyeAdaptation;

                postProfile.bloom.enabled = Bloom;
                var bloomSettings = postProfile.bloom.settings;
                // Bloom settings nest a second copied value, so the inner one is written into the
                // outer one before the outer one goes back to the model.
                var bloomSettingsBloom = bloomSettings.bloom;
                bloomSettingsBloom.intensity = variablesClient.BloomIntensity;
                bloomSettings.bloom = bloomSettingsBloom;
                postProfile.bloom.settings = bloomSettings;

                postProfile.depthOfField.enabled = DepthOfField;

                // None only disables the effect and leaves the method and preset as the previous
                // profile had them.
                if (AntiAliasing == AntiAliasingType.None)
                {
                    postProfile.antialiasing.enabled = false;
                }
                else
                {
                    postProfile.antialiasing.enabled = true;
                    var antialiasingSettings = postProfile.antialiasing.settings;
                    if (AntiAliasing == AntiAliasingType.TAA)
                    {
                        antialiasingSettings.method = AntialiasingModel.Method.Taa;
                    }
                    else
                    {
                        antialiasingSettings.method = AntialiasingModel.Method.Fxaa;
                        var fxaaSettings = antialiasingSettings.fxaaSettings;
                        switch (AntiAliasing)
                        {
                            case AntiAliasingType.FXAALow:
                                fxaaSettings.preset = AntialiasingModel.FxaaPreset.ExtremePerformance;
                                break;
                            case AntiAliasingType.FXAAMedium:
                                fxaaSettings.preset = AntialiasingModel.FxaaPreset.Default;
                                break;
                            case AntiAliasingType.FXAAHigh:
                                fxaaSettings.preset = AntialiasingModel.FxaaPreset.ExtremeQuality;
                                break;
                        }
                        antialiasingSettings.fxaaSettings = fxaaSettings;
                    }
                    postProfile.antialiasing.settings = antialiasingSettings;
                }
                // Destroys only a copy this code created and leaves the profile first assigned in
                // the scene alone. The new copy already exists, so copying from the old one was
                // still valid.
                if (postBehaviour.profile == appliedProfile)
                {
                    Destroy(appliedProfile);
                }
                postBehaviour.profile = postProfile;
                appliedProfile = postProfile;
            }

            // Reflection settings need the sky instance. Without one this step is skipped and the
            // enum value is only saved.
            TOD_Sky sky = TOD_Sky.Instance;
            if (sky != null)
            {
                // Every case except None uses a cubemap, with Skybox cases culling to SkyDome and
                // Terrain cases to SkyDome and StaticClose. Refresh grows more frequent down the
                // list: interval 5, then 1, then 0 one face at a time, then all faces at once,
                // then no time slicing. A value outside the enum leaves the sky as it was.
                switch (AmbientReflections)
                {
                    case AmbientReflectionType.None:
                        sky.Reflection.Mode = TOD_ReflectionType.None;
                        break;
                    case AmbientReflectionType.SkyboxVerySlow:
                        sky.Reflection.Mode = TOD_ReflectionType.Cubemap;
                        sky.Reflection.CullingMask = LayerMask.GetMask("SkyDome");
                        sky.Reflection.TimeSlicing = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.IndividualFaces;
                        sky.Reflection.UpdateInterval = 5f;
                        break;
                    case AmbientReflectionType.SkyboxSlow:
                        sky.Reflection.Mode = TOD_ReflectionType.Cubemap;
                        sky.Reflection.CullingMask = LayerMask.GetMask("SkyDome");
                        sky.Reflection.TimeSlicing = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.IndividualFaces;
                        sky.Reflection.UpdateInterval = 1f;
                        break;
                    case AmbientReflectionType.SkyboxFrequent:
                        sky.Reflection.Mode = TOD_ReflectionType.Cubemap;
                        sky.Reflection.CullingMask = LayerMask.GetMask("SkyDome");
                        sky.Reflection.TimeSlicing = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.IndividualFaces;
                        sky.Reflection.UpdateInterval = 0f;
                        break;
                    case AmbientReflectionType.SkyboxVeryFrequent:
                        sky.Reflection.Mode = TOD_ReflectionType.Cubemap;
                        sky.Reflection.CullingMask = LayerMask.GetMask("SkyDome");
                        sky.Reflection.TimeSlicing = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
                        sky.Reflection.UpdateInterval = 0f;
                        break;
                    case AmbientReflectionType.SkyboxConstant:
                        sky.Reflection.Mode = TOD_ReflectionType.Cubemap;
                        sky.Reflection.CullingMask = LayerMask.GetMask("SkyDome");
                        sky.Reflection.TimeSlicing = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.NoTimeSlicing;
                        sky.Reflection.UpdateInterval = 0f;
                        break;
                    case AmbientReflectionType.TerrainFrequent:
                        sky.Reflection.Mode = TOD_ReflectionType.Cubemap;
                        sky.Reflection.CullingMask = LayerMask.GetMask("SkyDome","StaticClose");
                        sky.Reflection.TimeSlicing = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.IndividualFaces;
                        sky.Reflection.UpdateInterval = 0f;
                        break;
                    case AmbientReflectionType.TerrainVeryFrequent:
                        sky.Reflection.Mode = TOD_ReflectionType.Cubemap;
                        sky.Reflection.CullingMask = LayerMask.GetMask("SkyDome", "StaticClose");
                        sky.Reflection.TimeSlicing = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
                        sky.Reflection.UpdateInterval = 0f;
                        break;
                    case AmbientReflectionType.TerrainConstant:
                        sky.Reflection.Mode = TOD_ReflectionType.Cubemap;
                        sky.Reflection.CullingMask = LayerMask.GetMask("SkyDome", "StaticClose");
                        sky.Reflection.TimeSlicing = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.NoTimeSlicing;
                        sky.Reflection.UpdateInterval = 0f;
                        break;
                }
            }
        }

        /// <summary>
        /// Turns a level into a distance from a fixed table, with level 0 farthest; for example,
        /// level 2 gives 220 and level 6 gives 32. Any other level returns without changing
        /// QualitySettings.shadowDistance.
        /// </summary>
        private static void SetShadowDistance(int level)
        {
            switch (level)
            {
                case 0:
                    {
                        QualitySettings.shadowDistance = 445f;
                        return;
                    }
                case 1:
                    {
                        QualitySettings.shadowDistance = 356f;
                        return;
                    }
                case 2:
                    {
                        QualitySettings.shadowDistance = 220f;
                        return;
                    }
                case 3:
                    {
                        QualitySettings.shadowDistance = 136f;
                        return;
                    }
                case 4:
                    {
                        QualitySettings.shadowDistance = 84f;
                        return;
                    }
                case 5:
                    {
                        QualitySettings.shadowDistance = 52f;
                        return;
                    }
                case 6:
                    {
                        QualitySettings.shadowDistance = 32f;
                        return;
                    }
                default:
                    return;
            }
        }

        /// <summary>
        /// Chooses one of three presets for ShaderFeatures.SetStates. Going from level 0 to 2, the
        /// first flag and then the third are switched off; the second is always off and the last
        /// five are always on. Level 0 is the first, high entry in VideoShaderQuality's list.
        /// </summary>
        private static void SetShaderQuality(int level)
        {
            switch (level)
            {
                case 0:
                    {
                        ShaderFeatures.SetStates(true, false, true, true, true, true, true, true);
                        return;
                    }
                case 1:
                    {
                        ShaderFeatures.SetStates(false, false, true, true, true, true, true, true);
                        return;
                    }
                case 2:
                    {
                        ShaderFeatures.SetStates(false, false, false, true, true, true, true, true);
                        return;
                    }
                default:
                    {
                        Log.WriteError("Unexpected shader quality: {0}", level);
                        return;
                    }
            }
        }

        /// <summary>
        /// Levels 0 to 2 keep four cascades and soft shadows, lowering resolution from VeryHigh to
        /// Medium while raising bias from 0.1 to 0.2. Levels 3 and 4 use two cascades and hard
        /// shadows at Medium, then Low. Level 5 has no cascades and level 6 turns shadows off.
        /// Other levels return without changes.
        /// </summary>
        private static void SetShadowQuality(int level)
        {
            switch (level)
            {
                case 0:
                    {
                        SetBias(0.1f);
                        SetCascades(0.056f, 0.1459f, 0.38f);
                        TimeCycle.SetShadowResolution(UnityEngine.Rendering.LightShadowResolution.VeryHigh);
                        TimeCycle.SetShadows(UnityEngine.LightShadows.Soft);
                        return;
                    }
                case 1:
                    {
                        SetBias(0.15f);
                        SetCascades(0.056f, 0.1459f, 0.38f);
                        TimeCycle.SetShadowResolution(UnityEngine.Rendering.LightShadowResolution.High);
                        TimeCycle.SetShadows(UnityEngine.LightShadows.Soft);
                        return;
                    }
                case 2:
                    {
                        SetBias(0.2f);
                        SetCascades(0.056f, 0.1459f, 0.38f);
                        TimeCycle.SetShadowResolution(UnityEngine.Rendering.LightShadowResolution.Medium);
                        TimeCycle.SetShadows(UnityEngine.LightShadows.Soft);
                        return;
                    }
                case 3:
                    {
                        SetBias(0.1f);
                        SetCascades(0.38f);
                        TimeCycle.SetShadowResolution(UnityEngine.Rendering.LightShadowResolution.Medium);
                        TimeCycle.SetShadows(UnityEngine.LightShadows.Hard);
                        return;
                    }
                case 4:
                    {
                        SetBias(0.1f);
                        SetCascades(0.38f);
                        TimeCycle.SetShadowResolution(UnityEngine.Rendering.LightShadowResolution.Low);
                        TimeCycle.SetShadows(UnityEngine.LightShadows.Hard);
                        return;
                    }
                case 5:
                    {
                        SetBias(0.1f);
                        SetCascades();
                        TimeCycle.SetShadowResolution(UnityEngine.Rendering.LightShadowResolution.Low);
                        TimeCycle.SetShadows(UnityEngine.LightShadows.Hard);
                        return;
                    }
                case 6:
                    {
                        SetBias(0.1f);
                        SetCascades();
                        TimeCycle.SetShadowResolution(UnityEngine.Rendering.LightShadowResolution.Low);
                        TimeCycle.SetShadows(UnityEngine.LightShadows.None);
                        return;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        private static void SetBias(float bias)
        {
            TimeCycle.SetShadowBias(bias);
        }

        /// <summary>
        /// The overloads choose the cascade count by argument count: none gives 0, one split gives
        /// 2 and three splits give 4.
        /// </summary>
        private static void SetCascades()
        {
            QualitySettings.shadowCascades = 0;
        }

        /// <summary>
        /// The split is a fraction of the shadow distance: at a distance of 220, 0.38 puts the
        /// cascade boundary at 83.6.
        /// </summary>
        private static void SetCascades(float split)
        {
            QualitySettings.shadowCascades = 2;
            QualitySettings.shadowCascade2Split = split;
        }

        /// <summary>
        /// The splits are fractions of the shadow distance: at 445, the values 0.056, 0.1459 and
        /// 0.38 put the boundaries at about 24.9, 64.9 and 169.1.
        /// </summary>
        private static void SetCascades(float split1, float split2, float split3)
        {
            QualitySettings.shadowCascades = 4;
            QualitySettings.shadowCascade4Split = new Vector3(split1, split2, split3);
        }
    }
}
