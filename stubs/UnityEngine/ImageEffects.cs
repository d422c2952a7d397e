// Stand-in for the project's underwater fog image effect, which draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class UnderwaterFog : MonoBehaviour
	{
		public float startDistance;
	}
}
