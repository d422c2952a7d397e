/*
 * Caches one Material per shader name, created on first request with Shader.Find, and destroys
 * every cached material on Dispose.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    // Simple cache system for materials to avoid runtime allocations
    public sealed class MaterialFactory : IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        /// <summary>
        /// Throws ArgumentException when no shader has the name. The material is named from the
        /// part after the last slash, so "A/B/Bloom" gives "PostFX - Bloom"; a name with no slash
        /// gives index -1 + 1 = 0 and the whole name.
        /// </summary>
        public Material Get(string shaderName)
        {
            Material material;

            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            // Clean up shader materials
            foreach (var material in m_Materials.Values)
                GraphicsUtils.Destroy(material);

            // Clearing the cache lets a later Get build fresh materials instead of returning
            // destroyed ones.
            m_Materials.Clear();
        }
    }
}
