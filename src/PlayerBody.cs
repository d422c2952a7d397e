using System.Collections.Generic;
using Welremex;
using UnityEngine;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.UI.Ingame;
using General.Settings;

public partial class PlayerBody : MonoBehaviour
{
	/// <summary>
	/// The single live body; the static accessors read it, and some of them throw if it was never
	/// set by Start.
	/// </summary>
	private static PlayerBody instance;
	private WaterFog waterFog;
	private Vector3 velocity;
	private BodyInputs lastInputs;
	/// <summary>
	/// Game time of the last jump, compared against JumpCooldown.
	/// </summary>
	private float lastJump;
	/// <summary>
	/// Set to the current time while fully out of water and to zero while the head is under, so the
	/// swim cooldown only runs after surfacing.
	/// </summary>
	private double lastOutOfWater;
	private bool isGrounded;
	private bool physicsEnabled;
	private bool hasFeetUnderWater;
	private bool hasHeadUnderWater;
	private float health;
	/// <summary>
	/// Position of the last footstep sound; a new step sounds once the body has moved
	/// FootStepCooldown units from it.
	/// </summary>
	private Vector3Double lastFootStepWalking;
	private static int defaultLayerMask;
	private static bool setDefaultLayerMask;
	private long lastFallDamage;
	private Variables variables = new Variables();
	/// <summary>
	/// Starts at construction time, so the first periodic update is sent at least 0.16 s later.
	/// </summary>
	private double lastSendUpdate = Welremex.Time.SecondsSinceStartDouble;

	/// <summary>
	/// Registered once per type, not per instance; OnShift checks for a missing instance.
	/// </summary>
	static PlayerBody()
	{
		FloatingOrigin.OnOriginShift += OnShift;
	}

	public struct BodyInputs
	{
		public bool IsFlying;
		public bool HasTorchLit;
		public bool ToJump;
		public bool ToMoveLeft;
		public bool ToMoveRight;
		public bool ToMoveForward;
		public bool ToMoveBack;
		public bool ToMoveUp;
		public bool ToMoveDown;
		public Vector3 Forward;
		public Vector3 Right;

		/// <summary>
		/// Always false while flying, so flying never picks the grounded moving drag.
		/// </summary>
		public bool ToMoveAny
		{ get { return !IsFlying && (ToMoveLeft | ToMoveRight | ToMoveForward | ToMoveBack); } }

		/// <summary>
		/// IsFlying and HasTorchLit are kept, since they are states rather than per-frame presses.
		/// </summary>
		public void Clear()
		{
			ToJump = false;
			ToMoveLeft = false;
			ToMoveRight = false;
			ToMoveForward = false;
			ToMoveBack = false;
			ToMoveUp = false;
			ToMoveDown = false;
			Forward = Vector3.zero;
			Right = Vector3.zero;
		}
	}

	/// <summary>
	/// Fields without NonAutoVariable are read from the PlayerBody section of the client settings
	/// file; the others are computed in ReloadSettingsExtension.
	/// </summary>
	[AutoVariable]
	public class Variables : VariablesHelper
	{
		[NonAutoVariable] public float LengthTotal; //derived from eye to head and feet to eye
		public float BodyDepth;                     //half of horizontal length
		public float BodyWidth;
		public float LengthEyesToTop;               //length from eyes to top
		public float LengthFeetToEyes;              //length from feet to eyes
		public float LengthFeetToGround;            //distance between feet and ground, no telescopes or tall horses for now
		public float JumpCooldown;                  //time between jump
		public float JumpPower;                     //how much you jump
		public float Gravity;                       //how much gravity
		public float FlySpeedBase;                  //base fly speed when noclipping
		public float FlySpeedBoost;                 //multiplier which is added to flyspeedbase when pressing increase speed button
		public float FlySpeedSlower;                //multiplier which is added to flyspeedbase when pressing reduce speed button
		public float MovePower;                     //power to move horizontally
		public float MovePowerSprint;               //power to move horizontally when sprinting
		public float DragPowerUngrounded;           //power of air resistance horizontally
		public float DragPowerGrounded;             //friction when moving on the ground, not add since we can always move, even while not grounded
		public float DragPowerGroundedNotMoving;    //friction when moving on the ground, not add since we can always move, even while not grounded
		public float DragPowerVertical;             //power of drag vertically
		public float DragPowerFeetWater;            //power of drag vertically + horizontally in water at the feet level
		public float DragPowerHeadWater;            //power of drag vertically + horizontally in water at the upper body level
		public float DragPowerWaterVertical;        //drag only vertically, horizontally it uses either head or feet water drag
		public float SwimUpPowerFull;               //how much power to applft when submerged to the head under water
		public float SwimUpPowerPartial;            //how much power to applft when submerged to the feet under water
		public float SwimUpPowerOnCooldown;         //small upward force which occurs when jumping out of water and we still have the jumping key pressed, sadly, unity gets the key press correctly when focused app 
		public float SwimUpPowerCooldown;           //time to wait after leaving the water to not bounce around above waterlevel when still having the jump input pressed
		public float BuildDistance;                 //best name ever
		public float UngroundedControl;             //how much control we have while not being grounded
		public float LightRange;
		public float LightIntensity;
		[NonAutoVariable] public Color LightColor;
		public float FallDamageSafeSpeed;
		public float FallDamageBaseDamage;
		public float FallDamagePerUnit;
		public float FootStepCooldown;
		[NonAutoVariable] public List<Vector3Double> BodyPoints; //collision test point list

		public Variables() : base("gamedata/settings/client.json", "PlayerBody")
		{
		}

		/// <summary>
		/// Derived values must be rebuilt here after each reload, or collision keeps using the old
		/// body size.
		/// </summary>
		public override void ReloadSettingsExtension()
		{
			LightColor = new Color(GetAs<float>("LightColorR"), GetAs<float>("LightColorG"), GetAs<float>("LightColorB"));
			// The body origin is the eye point, so LengthTotal spans eyes to top plus feet to
			// eyes.
			LengthTotal = LengthEyesToTop + LengthFeetToEyes;

			float xRad = BodyWidth;
			float yTop = LengthEyesToTop;
			float zRad = BodyDepth;
			float yBottom = LengthFeetToEyes;
			// The middle ring sits halfway between the eyes and the feet; no ring is placed
			// between the eyes and the top.
			float yBottomSide = yBottom * 0.5f;
			// Twelve corner points relative to the eyes; collision, IsInBlock and StandsIn test
			// only these points, so a block can pass between them if the body is wider than one
			// voxel.
			BodyPoints = new List<Vector3Double>()
			{
				//upper plane
				new Vector3Double(xRad, yTop, zRad),
				new Vector3Double(xRad, yTop, -zRad),
				new Vector3Double(-xRad, yTop, zRad),
				new Vector3Double(-xRad, yTop, -zRad),

				//middle plane
				new Vector3Double(xRad, -yBottomSide, -zRad),
				new Vector3Double(-xRad, -yBottomSide, zRad),
				new Vector3Double(-xRad, -yBottomSide, -zRad),
				new Vector3Double(xRad, -yBottomSide, zRad),

				//feet plane
				new Vector3Double(xRad, -yBottom, zRad),
				new Vector3Double(xRad, -yBottom, -zRad),
				new Vector3Double(-xRad, -yBottom, zRad),
				new Vector3Double(-xRad, -yBottom, -zRad),
			};
		}
	}
}
