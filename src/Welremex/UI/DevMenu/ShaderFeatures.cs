/*
 * Switches global shader keywords for material features from a dev menu. The on/off states live in
 * static fields, so they outlive any menu instance. SetStates sets all eight flags from code,
 * applies the keywords and raises Updated, so the next Update copies the flags into the menu
 * toggles. The per-feature instance setters change one flag and reapply the keywords without
 * raising Updated.
 */
using Welremex.Helpers;
using Welremex.UI.DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Welremex.UI.DevMenu {
	public class ShaderFeatures : MonoBehaviour {
		private static bool Height = true;
		private static bool Alpha = true;
		private static bool Normal = true;
		private static bool Albedo = true;
		private static bool Specularity = true;
		private static bool Smoothness = true;
		private static bool Ambient = true;
		private static bool Mask = true;
		/// <summary>
		/// Starts true so the first Update syncs the toggles to the defaults.
		/// </summary>
		private static bool Updated = true;

		[SerializeField]
		private Toggle HeightToggle;
		[SerializeField]
		private Toggle AlphaToggle;
		[SerializeField]
		private Toggle NormalToggle;
		[SerializeField]
		private Toggle AlbedoToggle;
		[SerializeField]
		private Toggle SpecularityToggle;
		[SerializeField]
		private Toggle SmoothnessToggle;
		[SerializeField]
		private Toggle AmbientToggle;
		[SerializeField]
		private Toggle MaskToggle;

		public static void SetStates(bool height, bool alpha, bool normal, bool albedo, bool specularity, bool smoothness, bool ambient, bool mask) {
			ShaderFeatures.Height = height;
			ShaderFeatures.Alpha = alpha;
			ShaderFeatures.Normal = normal;
			ShaderFeatures.Albedo = albedo;
			ShaderFeatures.Specularity = specularity;
			ShaderFeatures.Smoothness = smoothness;
			ShaderFeatures.Ambient = ambient;
			ShaderFeatures.Mask = mask;
			Updated = true;
			UpdateShader();
		}
		private static void UpdateShader() {
			// Every call reapplies all eight keywords, not only the one that changed.
			Helper.SetShaderKeyword("PIP_HEIGHTMAP", ShaderFeatures.Height);
			Helper.SetShaderKeyword("PIP_ALPHA", ShaderFeatures.Alpha);
			Helper.SetShaderKeyword("PIP_NORMALMAP", ShaderFeatures.Normal);
			Helper.SetShaderKeyword("PIP_ALBEDO", ShaderFeatures.Albedo);
			Helper.SetShaderKeyword("PIP_SPECULARITY", ShaderFeatures.Specularity);
			Helper.SetShaderKeyword("PIP_SMOOTHNESS", ShaderFeatures.Smoothness);
			Helper.SetShaderKeyword("PIP_AMBIENT", ShaderFeatures.Ambient);
			Helper.SetShaderKeyword("PIP_MASK", ShaderFeatures.Mask);
		}
		void Update() {
			// Copies the flags into the toggles once after SetStates, then clears the flag so
			// later frames leave the toggles alone.
			if (Updated) {
				HeightToggle.isOn = ShaderFeatures.Height;
				AlphaToggle.isOn = ShaderFeatures.Alpha;
				NormalToggle.isOn = ShaderFeatures.Normal;
				AlbedoToggle.isOn = ShaderFeatures.Albedo;
				SpecularityToggle.isOn = ShaderFeatures.Specularity;
				SmoothnessToggle.isOn = ShaderFeatures.Smoothness;
				AmbientToggle.isOn = ShaderFeatures.Ambient;
				MaskToggle.isOn = ShaderFeatures.Mask;
				Updated = false;
			}
		}
		public void SetHeight(bool state) {
			// Changes one flag, then reapplies every keyword through UpdateShader.
			ShaderFeatures.Height = state;
			UpdateShader();
		}
		public void SetAlpha(bool state) {
			ShaderFeatures.Alpha = state;
			UpdateShader();
		}
		public void SetNormal(bool state) {
			ShaderFeatures.Normal = state;
			UpdateShader();
		}
		public void SetAlbedo(bool state) {
			ShaderFeatures.Albedo = state;
			UpdateShader();
		}
		public void SetSpecularity(bool state) {
			ShaderFeatures.Specularity = state;
			UpdateShader();
		}
		public void SetSmoothness(bool state) {
			ShaderFeatures.Smoothness = state;
			UpdateShader();
		}
		public void SetAmbient(bool state) {
			ShaderFeatures.Ambient = state;
			UpdateShader();
		}
		public void SetMask(bool state) {
			ShaderFeatures.Mask = state;
			UpdateShader();
		}
	}

}
