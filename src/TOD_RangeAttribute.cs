/*
 * Marks a field with a float lower and upper bound, kept in min and max for a Unity property
 * drawer.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class TOD_RangeAttribute : PropertyAttribute
{
    // fields
    public float min;
    public float max;

    // constructor
    public TOD_RangeAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
