/*
 * Smooths networked motion by keeping the last three received positions and rotations with their
 * arrival times, then blending between them relative to a fixed expected update period. Callers
 * push samples with AddUpdate as packets arrive and call ApplyInterpolation every frame with the
 * current time. That call writes the blended pose to a transform and returns how many update
 * periods have passed since the newest sample.
 */
using Welremex;
using UnityEngine;

public struct BodyInterpolator
{
    private Vector3Double position0;
    private Vector3Double position1;
    private Vector3Double position2;

    private Quaternion rotation0;
    private Quaternion rotation1;
    private Quaternion rotation2;

    private float updateTime;

    private double time1;
    private double time2;

    /// <summary>
    /// The chained this() zeroes every field, so positions and times start at zero; rotations are
    /// set to identity because a zeroed quaternion is not a valid rotation.
    /// </summary>
    public BodyInterpolator(float updateTime) : this()
    {
        this.updateTime = updateTime;
        this.rotation0 = rotation1 = rotation2 = Quaternion.identity;
    }

    public float LastDifferenceMagnitude
    {
        get
        {
            return (float)(position2 - position1).magnitude;
        }
    }

    public double TimeSinceUpdate
    {
        get
        {
            return Welremex.Time.SecondsSinceStartDouble - time2;
        }
    }

    public void AddUpdate(Vector3Double position, Quaternion rotation)
    {
        position0 = position1;
        position1 = position2;
        position2 = position;

        rotation0 = rotation1;
        rotation1 = rotation2;
        rotation2 = rotation;

        time1 = time2;
        time2 = Welremex.Time.SecondsSinceStartDouble;
    }

    /// <summary>
    /// Shifts positions and times like the other overload but leaves rotation2 untouched, so the
    /// newest rotation ends up repeated in two slots.
    /// </summary>
    public void AddUpdate (Vector3Double position)
    {
        position0 = position1;
        position1 = position2;
        position2 = position;

        rotation0 = rotation1;
        rotation1 = rotation2;

        time1 = time2;
        time2 = Welremex.Time.SecondsSinceStartDouble;
    }

    public float ApplyInterpolation(double timeNow, Transform transform)
    {
        // Both factors count elapsed update periods: with updateTime 0.16, time1 1.0, time2 1.16
        // and timeNow 1.24, offsetT1 is 0.5 and offsetT0 is 1.5.
        float offsetT1 = (float)(timeNow - time2) / updateTime;
        float offsetT0 = (float)(timeNow - time1) / updateTime;

        Vector3Double offsetFrom21 = Math.Lerp(position1, position2, offsetT1);
        Vector3Double offsetFrom10 = Math.Lerp(position0, position1, offsetT0);

        transform.localPosition = FloatingOrigin.RealToFake(Math.Lerp(offsetFrom10, offsetFrom21, offsetT1));

        Quaternion quaternion1 = Math.Lerp(rotation1, rotation2, offsetT1);
        Quaternion quaternion0 = Math.Lerp(rotation0, rotation1, offsetT0);

        transform.localRotation = Math.Lerp(quaternion0, quaternion1, offsetT1);

        // NetworkBody and Projectile treat this value as staleness and drop their object once it
        // passes 5.
        return offsetT1;
    }
}
