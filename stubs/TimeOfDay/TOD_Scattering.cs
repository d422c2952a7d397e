// Stand-in for the sky asset's light scattering image effect, which draws nothing.
using UnityEngine;

public class TOD_Scattering : MonoBehaviour
{
	public float GlobalDensity = 1f;
}
