/*
 * Holds the lazily created set of live lights; CustomLight adds itself in Create and removes
 * itself on destroy, and the renderer walks the set every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomLightSystem
{
    static CustomLightSystem m_Instance = null;
    internal HashSet<CustomLight> m_Lights = new HashSet<CustomLight>();

    public static CustomLightSystem instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new CustomLightSystem();
            }
            return m_Instance;
        }
    }

    public void Add(CustomLight o)
    {
        Remove(o); // Ensure uniqueness
        this.m_Lights.Add(o);
    }

    public void Remove(CustomLight o)
    {
        this.m_Lights.Remove(o);
    }
}
