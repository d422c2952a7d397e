/*
 * Switches underwater visuals on or off as the main camera's block changes to or from water. Check
 * is polled and uses the enabled flag so the effects are applied once when entering water and
 * undone once when leaving. On entry it turns on the UnderwaterFog component and RenderSettings
 * fog and multiplies the TOD_Sky day and night light. On exit it divides by the same factors.
 * Values come from the WaterFog section of gamedata/settings/client.json.
 */
using BlockTypes;
using BlockTypes.Builtin;
using General.Settings;
using Welremex;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class WaterFog
{
	[AutoVariable]
	public class Variables : VariablesHelper
	{
		public float StartDistance;

		public float FogDensity;

		public float FogStart;

		public float FogEnd;

		public float UnderwaterSunMultiplier;

		public float UnderwaterAmbientMultiplier;

		public FogMode FogMode;

		/// <summary>
		/// FogColor is not loaded automatically. ReloadSettingsExtension builds it from four float
		/// keys, one per channel.
		/// </summary>
		[NonAutoVariable]
		public Color FogColor;

		public Variables() : base("gamedata/settings/client.json", "WaterFog")
		{
		}

		public override void ReloadSettingsExtension()
		{
			this.FogColor = new Color(this.GetAs<float>("FogColorR"), this.GetAs<float>("FogColorG"), this.GetAs<float>("FogColorB"), this.GetAs<float>("FogColorA"));
		}
	}

	private bool enabled;

	private readonly WaterFog.Variables variables = new WaterFog.Variables();

	public void Check()
	{
		// The camera's Unity position is converted to real world coordinates before the block
		// lookup.
		Vector3Int cameraPosition = FloatingOrigin.FakeToReal(new Vector3Int(Camera.main.transform.position));
		ushort blockType;
		if (!Data.World.TryGetTypeAt(cameraPosition, out blockType))
		{
			// If no block type is found, the current state stays as it is.
			return;
		}
		bool isUnderwater = blockType == BuiltinBlocks.Water;
		if (this.enabled && !isUnderwater)
		{
			Camera.main.GetComponent<UnderwaterFog>().enabled = false;
			RenderSettings.fog = false;
			this.enabled = false;
			// Dividing restores the lighting exactly only if the multipliers are nonzero and
			// unchanged since entering the water.
			TOD_Sky.Instance.Day.LightIntensity /= this.variables.UnderwaterSunMultiplier;
			TOD_Sky.Instance.Day.AmbientMultiplier /= this.variables.UnderwaterAmbientMultiplier;
            TOD_Sky.Instance.Night.LightIntensity /= this.variables.UnderwaterSunMultiplier;
			TOD_Sky.Instance.Night.AmbientMultiplier /= this.variables.UnderwaterAmbientMultiplier;
		}
		// enabled is cleared only when the camera is out of water, so the two branches never both
		// run in one call.
		if (!this.enabled && isUnderwater)
		{
			UnderwaterFog underwaterFog = Camera.main.GetComponent<UnderwaterFog>();
			underwaterFog.enabled = true;
			underwaterFog.startDistance = this.variables.StartDistance;
			RenderSettings.fog = true;
			RenderSettings.fogColor = this.variables.FogColor;
			RenderSettings.fogDensity = this.variables.FogDensity;
			RenderSettings.fogStartDistance = this.variables.FogStart;
			RenderSettings.fogEndDistance = this.variables.FogEnd;
			RenderSettings.fogMode = this.variables.FogMode;
			TOD_Sky.Instance.Day.LightIntensity *= this.variables.UnderwaterSunMultiplier;
			TOD_Sky.Instance.Day.AmbientMultiplier *= this.variables.UnderwaterAmbientMultiplier;
            TOD_Sky.Instance.Night.LightIntensity *= this.variables.UnderwaterSunMultiplier;
            TOD_Sky.Instance.Night.AmbientMultiplier *= this.variables.UnderwaterAmbientMultiplier;
            this.enabled = true;
		}
	}
}
