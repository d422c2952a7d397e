/*
 * Drives the first-person body: input, gravity, collision, water state, fall damage, light and
 * network position updates. Start stores the component in the static instance, and most static
 * members read or act through it. Move takes one frame's inputs. It either moves the transform
 * directly, when flying or inside a block, or adds forces to velocity. Update then applies gravity
 * and drag, clips the step against voxels and moves the transform. The transform holds
 * floating-origin fake coordinates, and FloatingOrigin converts them to real world positions.
 */
using System;
using UnityEngine;
using Welremex;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.UI.Ingame;

public partial class PlayerBody : MonoBehaviour
{
	/// <summary>
	/// Returns zero when no body exists, so callers can't tell a missing body from one at the
	/// origin.
	/// </summary>
	public static Vector3Double PositionReal
	{ get { return instance == null ? Vector3Double.zero : FloatingOrigin.FakeToReal(instance.transform.position); } }

	public static Vector3 PositionFake
	{ get { return instance == null ? Vector3.zero : instance.transform.position; } }

	public static Vector3 Forward
	{ get { return instance == null ? Vector3.zero : instance.lastInputs.Forward; } }

	public static Vector3 Right
	{ get { return instance == null ? Vector3.zero : instance.lastInputs.Right; } }

	public static bool Exists
	{ get { return instance != null; } }

	public static bool IsLoaded
	{ get { return (Exists && Data.World != null) && Data.World.TryIsSolid(PositionReal.ToVector3Int, out bool _); } }

	public static float Health
	{ get { return instance == null ? 100f : instance.health; } }
	public static void SetHealth(float h) { instance.SetHealthInstance(h); }
	/// <summary>
	/// Adds straight to velocity with no deltaTime scaling, unlike the Acceleration mode of the
	/// instance AddForce. It needs the instance set by Start.
	/// </summary>
	public static void AddForce(Vector3 v) { instance.velocity += v; }

	public static void SetPosition(Vector3Double realPosition)
	{
		Log.Write("Received player position: {0}", realPosition);
		// The received y is raised by 1.3 before conversion to fake coordinates. The new position
		// is then reported to the server at once.
		realPosition.y += 1.3;
		instance.transform.position = FloatingOrigin.RealToFake(realPosition);
		instance.SendUpdate();
	}

	public static void OnShift(Vector3Int shift)
	{
		if (instance != null)
		{
			// The origin moved by shift, so the fake position moves the opposite way and the real
			// position stays the same.
			instance.transform.position -= shift.Vector;
		}
	}

	public static void TakeDamage(float dmg)
	{
		if (instance != null)
			instance.InstanceTakeDamage(dmg);
	}

	public static bool TryRaycast(VoxelPhysics.RayCastType rayType, float range, int layerMask, out VoxelPhysics.VoxelRayCastHit hit)
	{
		return VoxelPhysics.RayCast(PositionReal, Forward, range, rayType, layerMask, out hit);
	}

	public static bool TryRaycast(VoxelPhysics.RayCastType rayType, float range, out VoxelPhysics.VoxelRayCastHit hit)
	{
		return TryRaycast(rayType, range, -1, out hit);
	}

	public static bool TryRaycast(VoxelPhysics.RayCastType rayType, out VoxelPhysics.VoxelRayCastHit hit)
	{
		// The layer mask is looked up once, on first use, and cached in static fields.
		if (!setDefaultLayerMask)
		{
			defaultLayerMask = LayerMask.GetMask("NPCRoughCollider");
			setDefaultLayerMask = true;
		}
		return TryRaycast(rayType, instance.variables.BuildDistance, defaultLayerMask, out hit);
	}

	public static bool StandsIn(Vector3Int voxel)
	{
		if (instance == null)
			return false;

		return instance.StandsInInstance(voxel);
	}

	/// <summary>
	/// True if any body point, added to the real position and turned into a voxel coordinate, lands
	/// on the given voxel.
	/// </summary>
	public bool StandsInInstance(Vector3Int voxel)
	{
		Vector3Double position = PositionReal;
		for (int i = 0; i < variables.BodyPoints.Count; i++)
		{
			if (voxel == (position + variables.BodyPoints[i]).ToVector3Int)
			{
				return true;
			}
		}
		return false;
	}

	public void SetHealthInstance(float health)
	{
		this.health = health;
		HealthBar.DesiredPercentage = health;
		// Each call at or below zero sends another death message and opens the death popup
		// again.
		if (health <= 0f)
		{
			using (var builder = ByteBuilder.Get())
			{
				builder.Write((ushort)General.Networking.ServerMessageType.OnPlayerDeath);
				ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
			if ((SceneManagerWrapper.GetStateFirstPerson() & SceneStateIngame.EscapeMenu) != SceneStateIngame.None)
			{
				SceneManagerWrapper.UnloadEscapeMenu();
			}
			ManagementObject.ActivatePopup("Death");
		}
	}

	public void Jump()
	{
		// A ground jump is a one-time velocity change and is allowed only after JumpCooldown
		// seconds. The swim forces below are accelerations and are scaled by deltaTime on each
		// call.
		if (isGrounded && UnityEngine.Time.time - lastJump > variables.JumpCooldown)
		{
			lastJump = UnityEngine.Time.time;
			PlayFootStep(PositionReal);
			AddForce(Vector3.up * variables.JumpPower, ForceMode.VelocityChange);
		}

		// Update sets lastOutOfWater to 0 while the head is submerged, so that gap is always
		// large. Example: with a cooldown of 0.5, leaving the water at 10 s and dipping the feet
		// back in at 10.2 s gives 0.2, so the small SwimUpPowerOnCooldown applies.
		if(hasFeetUnderWater)
		{
			if(hasHeadUnderWater)
			{
				AddForce(Vector3.up * variables.SwimUpPowerFull, ForceMode.Acceleration);
			}
			// dont get out of the water when hitting the tip of the water at max power, but jumping can cheat it a bit
			else if (Welremex.Time.SecondsSinceStartDouble - lastOutOfWater > variables.SwimUpPowerCooldown)
			{
				AddForce(Vector3.up * variables.SwimUpPowerPartial, ForceMode.Acceleration);
			}
			else
			{
				AddForce(Vector3.up * variables.SwimUpPowerOnCooldown, ForceMode.Acceleration);
			}
		}
	}
	
	public void Move(BodyInputs inputs)
	{
		bool isFlying = inputs.IsFlying;
		// Being inside a solid block switches to the same free movement as flying, which lets the
		// body get out.
		bool moveUpDown = isFlying || IsInBlock;
		//remember this as last input for raycasting
		lastInputs = inputs;

		Vector3 motion = Vector3.zero;

		Vector3 right = inputs.Right;
		Vector3 forward = inputs.Forward;
		// Dropping y keeps walking horizontal, and the later Normalize restores full length when
		// looking up or down.
		if (!moveUpDown)
		{
			forward.y = 0f;
			right.y = 0f;
		}
		GetComponent<Light>().enabled = inputs.HasTorchLit;
		forward.Normalize();
		right.Normalize();

		if(inputs.ToJump)
		{
			Jump();
		}

		if (inputs.ToMoveForward)
		{
			motion += forward;
		}
		if (inputs.ToMoveLeft)
		{
			motion -= right;
		}
		if (inputs.ToMoveBack)
		{
			motion -= forward;
		}
		if (inputs.ToMoveRight)
		{
			motion += right;
		}
		
		// Keeps diagonals from being faster: forward plus right has length about 1.41 and becomes
		// 1. A zero vector stays zero.
		motion.Normalize();
		if(moveUpDown)
		{
			// With physics off, Update zeroes velocity and keeps isGrounded true.
			physicsEnabled = false;
			if (inputs.ToMoveUp)
			{
				motion += Vector3.up;
			}
			if(inputs.ToMoveDown)
			{
				motion -= Vector3.up;
			}
			float speedMultiplier = 1f;
			// Each speed key counts as held if pressed within the last 0.1 s of real time. If both
			// are active, the two multipliers are multiplied together.
			if (UnityEngine.Time.realtimeSinceStartup - InputManager.FlyingSpeedQuickLast < 0.1f)
			{
				speedMultiplier *= variables.FlySpeedBoost;
			}
			if (UnityEngine.Time.realtimeSinceStartup - InputManager.FlyingSpeedSlowLast < 0.1f)
			{
				speedMultiplier *= variables.FlySpeedSlower;
			}
			transform.position += motion * variables.FlySpeedBase * UnityEngine.Time.deltaTime * speedMultiplier;
		}
		else
		{
			if (!isGrounded)
			{
				// In the air the input is scaled by UngroundedControl before it becomes
				// acceleration.
				motion *= variables.UngroundedControl;
			}
			physicsEnabled = true;
			AddForce(motion * (InputManager.GetKeyState(InputManager.KeyEntries.Sprint) ? variables.MovePowerSprint : variables.MovePower), ForceMode.Acceleration);
		}
	}

	private bool IsInBlock
	{
		get
		{
			Vector3Double position = PositionReal;
			for (int i = 0; i < variables.BodyPoints.Count; i++)
			{
				// A failed TryIsSolid, as for an unloaded voxel, counts as not solid.
				if(Data.World.TryIsSolid((variables.BodyPoints[i] + position).ToVector3Int, out bool solid))
				{
					if (solid) return true;
				}
			}
			return false;
		}
	}

	private void Start()
	{
		waterFog = new WaterFog();
		instance = this;
		physicsEnabled = true;
		AudioManager.SetAmbientObject(gameObject);
	}

	void PlayFootStep(Vector3Double posReal)
	{
		AudioManager.Play(posReal + new Vector3Double(0, 0.5, 0), "footStep");
		lastFootStepWalking = posReal;
	}

	void CheckFootStepWalking()
	{
		Vector3Double playerPosition = PositionReal;

		// Footsteps are spaced by distance walked, not time: a sound plays each time the body is
		// more than FootStepCooldown from the last step.
		if ((playerPosition - lastFootStepWalking).magnitude > variables.FootStepCooldown)
		{
			PlayFootStep(playerPosition);
		}
	}

	private void Update()
	{
		// Until the voxel under the body can be queried, velocity is cleared and the body counts
		// as grounded, so nothing moves or falls.
		if (!IsLoaded)
		{
			velocity = Vector3.zero;
			isGrounded = true;
			return;
		}
		Vector3Double realPosition = FloatingOrigin.FakeToReal(transform.position);
		if (physicsEnabled)
		{
			var chunk = Data.World.GetChunk(realPosition.ToVector3Int.ToChunk());
			// Physics is skipped while the chunk is missing or not usable, and velocity keeps its
			// value until then.
			if (chunk != null && chunk.IsUsable)
			{
				AddForce(Vector3.down * variables.Gravity, ForceMode.Acceleration);
				AddDrag();
				Vector3 deltaPos = velocity * UnityEngine.Time.deltaTime;
				VoxelSide collision = CheckCollisions(realPosition, ref deltaPos);
				// OnHittingGround reads velocity.y for fall damage, so it must run before the y
				// velocity is zeroed below.
				if ((collision & VoxelSide.yMin) != 0)
				{
					if (!isGrounded)
					{
						OnHittingGround();
						isGrounded = true;
						PlayFootStep(PositionReal);
					}
				}
				else
				{
					isGrounded = false;
				}
				// Each axis that hit something loses its velocity, so the body slides along walls
				// instead of stopping.
				if ((collision & (VoxelSide.xMin | VoxelSide.xPlus)) != 0)
				{
					velocity.x = 0;
				}
				if ((collision & (VoxelSide.yMin | VoxelSide.yPlus)) != 0)
				{
					velocity.y = 0;
				}
				if ((collision & (VoxelSide.zMin | VoxelSide.zPlus)) != 0)
				{
					velocity.z = 0;
				}
				transform.position = transform.position + deltaPos;
				if (isGrounded)
				{
					CheckFootStepWalking();
				}
			}
		}
		else
		{
			isGrounded = true;
			velocity = Vector3.zero;
		}
		GetComponent<Light>().range = variables.LightRange;
		GetComponent<Light>().intensity = variables.LightIntensity;
		GetComponent<Light>().color = variables.LightColor;
		DebugStats.SetStat(DebugStats.NumberType.PositionX, realPosition.x);
        	DebugStats.SetStat(DebugStats.NumberType.PositionY, realPosition.y - 1d);
        	DebugStats.SetStat(DebugStats.NumberType.PositionZ, realPosition.z);

        	double currentTimeSeconds = Welremex.Time.SecondsSinceStartDouble;
        	// Position updates go out at most about six times per second and only while the client
        	// is alive.
        	if (ClientWrapper.IsAlive && currentTimeSeconds - lastSendUpdate > 0.16)
		{
			lastSendUpdate = currentTimeSeconds;
			SendUpdate();
		}

		if (Data.World == null)
			return;

		CheckWaterSplashing(realPosition);

		// The two checks split the states: head under gives 0, fully out gives the current time,
		// and feet-only water keeps the last value.
		if(hasHeadUnderWater)
		{
			lastOutOfWater = 0;
		}

		if (!hasHeadUnderWater && !hasFeetUnderWater)
		{
			lastOutOfWater = currentTimeSeconds;
		}

		waterFog.Check();
	}

	private void InstanceTakeDamage(float dmg)
	{
		using (var builder = ByteBuilder.Get())
		{
			builder.Write((ushort)General.Networking.ServerMessageType.TakePlayerDamage);
			builder.Write(dmg);
			ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
	}

	private void OnHittingGround()
	{
		// Example: with safe speed 10, base damage 5 and 2 per unit, a landing at 15 deals 5 + 5 ×
		// 2 = 15. The damage is sent to the server and not taken off health here.
		float fallSpeedOfPlayer = -velocity.y;
		if (fallSpeedOfPlayer < variables.FallDamageSafeSpeed)
			return;

		// Landings within 250 ms of the last damage deal nothing.
		if (Welremex.Time.MillisecondsSinceStart - lastFallDamage < 250)
			return;
		lastFallDamage = Welremex.Time.MillisecondsSinceStart;

		fallSpeedOfPlayer -= variables.FallDamageSafeSpeed;
		float damageTotal = variables.FallDamageBaseDamage + fallSpeedOfPlayer * variables.FallDamagePerUnit;
		InstanceTakeDamage(damageTotal);
		AudioManager.Play(PositionReal, "bodyFall");
	}

	private void SendUpdate()
	{
		using (var builder = ByteBuilder.Get())
		{
			builder.Write((ushort)General.Networking.ServerMessageType.UpdatePlayerPosition);
			Vector3 position = PositionReal.ToVector3;
			// The sent y is one lower than the real y, like the debug stat. The camera yaw is sent
			// alongside it. Updates repeat, so the unreliable channel is used.
			--position.y;
			builder.Write(position);
			builder.Write(Camera.main.transform.rotation.eulerAngles.y);
			ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.Unreliable);
		}
	}
}
