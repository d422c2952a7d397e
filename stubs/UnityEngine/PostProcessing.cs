// Stand-in for the post-processing stack's behaviour, profile and effect models, which draw nothing.
using System;

namespace UnityEngine.PostProcessing
{
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}

	public class PostProcessingProfile : ScriptableObject
	{
		public AntialiasingModel antialiasing = new AntialiasingModel();
		public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
		public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
		public EyeAdaptationModel eyeAdaptation = new EyeAdaptationModel();
		public BloomModel bloom = new BloomModel();
	}

	[Serializable]
	public abstract class PostProcessingModel
	{
		[SerializeField]
		bool m_Enabled;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
	}

	[Serializable]
	public class AntialiasingModel : PostProcessingModel
	{
		public enum Method
		{
			Fxaa,
			Taa
		}

		public enum FxaaPreset
		{
			ExtremePerformance,
			Performance,
			Default,
			Quality,
			ExtremeQuality
		}

		[Serializable]
		public struct FxaaSettings
		{
			public FxaaPreset preset;
		}

		[Serializable]
		public struct Settings
		{
			public Method method;
			public FxaaSettings fxaaSettings;
		}

		[SerializeField]
		Settings m_Settings;

		public Settings settings
		{
			get { return m_Settings; }
			set { m_Settings = value; }
		}
	}

	[Serializable]
	public class AmbientOcclusionModel : PostProcessingModel
	{
		[Serializable]
		public struct Settings
		{
			public float intensity;
		}

		[SerializeField]
		Settings m_Settings;

		public Settings settings
		{
			get { return m_Settings; }
			set { m_Settings = value; }
		}
	}

	[Serializable]
	public class BloomModel : PostProcessingModel
	{
		[Serializable]
		public struct BloomSettings
		{
			public float intensity;
		}

		[Serializable]
		public struct Settings
		{
			public BloomSettings bloom;
		}

		[SerializeField]
		Settings m_Settings;

		public Settings settings
		{
			get { return m_Settings; }
			set { m_Settings = value; }
		}
	}

	[Serializable]
	public class DepthOfFieldModel : PostProcessingModel
	{
		[Serializable]
		public struct Settings
		{
			public float focusDistance;
		}

		[SerializeField]
		Settings m_Settings;

		public Settings settings
		{
			get { return m_Settings; }
			set { m_Settings = value; }
		}
	}

	[Serializable]
	public class EyeAdaptationModel : PostProcessingModel
	{
	}

	public static class GraphicsUtils
	{
		/// <summary>
		/// This stub always calls Object.Destroy, while the stack's own helper uses
		/// DestroyImmediate in the editor outside play mode.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj != null)
			{
				Object.Destroy(obj);
			}
		}
	}
}
