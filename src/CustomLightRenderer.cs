/*
 * Draws every registered CustomLight into the camera's deferred pipeline right after the G-buffer
 * pass. Each LateUpdate clears the lights' renderedThisFrame flags and rebuilds this object's
 * camera command buffer. In that buffer each light gets UpdateIfNeeded, lights whose bounds fall
 * outside the frustum are skipped, and the rest get a mesh draw with their transform and property
 * block. Buffers are kept per camera, attached once, and detached when no lights remain or the
 * component is disabled.
 */
using NPC;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CustomLightRenderer : MonoBehaviour
{
    #region Private fields
    private static Camera[] SceneViewCameras;
    [SerializeField]
    private Shader lightShader = null;
    private Material lightMaterial;
    [SerializeField]
    private Mesh lightMesh = null;

    private Camera thisCamera = null;
    /// <summary>
    /// One buffer per camera, attached at AfterGBuffer when it is created and only cleared on later
    /// frames.
    /// </summary>
    private readonly Dictionary<Camera, CommandBuffer> buffers = new Dictionary<Camera, CommandBuffer>();
    #endregion

    #region Unity calls
    public void OnDisable()
    {
        foreach (var t in buffers)
        {
            // A destroyed camera compares equal to null in Unity, so its buffer is not detached.
            if (t.Key != null)
            {
                t.Key.RemoveCommandBuffer(CameraEvent.AfterGBuffer, t.Value);
            }
        }
        // The detached buffers are forgotten, so LateUpdate makes and attaches new ones after
        // OnEnable.
        buffers.Clear();
        DestroyImmediate(lightMaterial);
    }
    public void OnEnable()
    {
        thisCamera = GetComponent<Camera>();
        lightMaterial = new Material(lightShader);
        lightMaterial.hideFlags = HideFlags.HideAndDontSave;
    }

    private void ReconstructLightBuffers(Camera usedCamera, bool toCull)
    {
        CommandBuffer buff;
        buffers.TryGetValue(usedCamera, out buff);
        if (buff != null)
        {
            buff.Clear();
        }
        else
        {
            buff = new CommandBuffer();
            buff.name = "Deferred custom lights";
            usedCamera.AddCommandBuffer(CameraEvent.AfterGBuffer, buff);
            buffers.Add(usedCamera, buff);
        }

        var lights = CustomLightSystem.instance;
        Plane[] planes = null;
        if (toCull)
            planes = GeometryUtility.CalculateFrustumPlanes(usedCamera);
        foreach (var light in lights.m_Lights)
        {
            // Updated before culling, so off-screen lights keep their masks current too.
            light.UpdateIfNeeded();
            if (toCull && !GeometryUtility.TestPlanesAABB(planes, light.GetBounds()))
                continue;

            buff.DrawMesh(lightMesh, light.GetTRS(), lightMaterial, 0, 0, light.GetPropertyBlock());
        }
    }
    public void LateUpdate()
    {
        if (CustomLightSystem.instance.m_Lights.Count == 0)
        {
            if(buffers.Count > 0)
            {
                foreach(var t in buffers)
                {
                    t.Key.RemoveCommandBuffer(CameraEvent.AfterGBuffer, t.Value);
                    t.Value.Clear();
                }
                buffers.Clear();
            }
            return;
        }
        foreach (var light in CustomLightSystem.instance.m_Lights)
        {
            // Lets each light attempt one rebuild in the coming frame.
            light.renderedThisFrame = false;
        }
        if(thisCamera != null) // Main camera isn't accurate enough, since it retards the positions.
            ReconstructLightBuffers(thisCamera, true);
    }
    #endregion
}
