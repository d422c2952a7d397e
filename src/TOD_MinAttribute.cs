/*
 * Marks a field with a float lower bound, kept in min for a Unity property drawer to read.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class TOD_MinAttribute : PropertyAttribute
{
    // fields
    public float min;

    // constructor
    public TOD_MinAttribute(float min)
    {
        this.min = min;
    }
}
