/*
 * Holds a billboard's angles, distance and size, and can find the nearest component of a type
 * upward through its parents.
 */
using UnityEngine;

public class TOD_Billboard : MonoBehaviour
{
    // fields
    public float Altitude;
    public float Azimuth;

    public float Distance = 1f;
    public float Size = 1f;

    T GetComponentInParents<T>() where T : Component
    {
        Transform test = transform;
        T obj = test.GetComponent<T>();

        // Climbs one parent per step until a match or the root; null if none.
        while (obj == null && test.parent != null)
        {
            test = test.parent;
            obj = test.GetComponent<T>();
        }

        return obj;
    }
}
