/*
 * Marks a field with a float upper bound, kept in max for a Unity property drawer to read.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class TOD_MaxAttribute : PropertyAttribute
{
    // fields
    public float max;

    // constructor
    public TOD_MaxAttribute(float max)
    {
        this.max = max;
    }
}
