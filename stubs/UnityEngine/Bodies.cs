// Stand-in for the engine's physics bodies, colliders and animators: they keep what is set on them and simulate nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 angularVelocity { get; set; }
		public float maxAngularVelocity { get; set; } = 7f;
		public bool freezeRotation { get; set; }
		public bool isKinematic { get; set; }

		/// <summary>
		/// Empty in this stub: the body gets no torque and angularVelocity stays as set, while
		/// Unity applies the torque in its physics step.
		/// </summary>
		public void AddRelativeTorque(Vector3 torque, ForceMode mode)
		{
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
	}

	public class RuntimeAnimatorController : Object
	{
	}

	public struct AnimatorStateInfo
	{
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, int> integers = new Dictionary<int, int>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public static int StringToHash(string name)
		{
			uint hash = 2166136261u;
			foreach (char c in name)
			{
				hash = (hash ^ c) * 16777619u;
			}
			return (int)hash;
		}

		public int GetInteger(string name)
		{
			int value;
			integers.TryGetValue(StringToHash(name), out value);
			return value;
		}

		public void SetInteger(string name, int value)
		{
			integers[StringToHash(name)] = value;
		}

		public void SetInteger(int id, int value)
		{
			integers[id] = value;
		}
	}
}
