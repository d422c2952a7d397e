/*
 * Pools GameObjects that each carry a MeshFilter and MeshRenderer. GetRenderer reuses a released
 * renderer or creates one under a shared parent, Set uploads mesh buffers to it, and the
 * instance's Release resets it and pushes it back on the stack. The static Release drops the pool
 * and the parent reference.
 */
using System.Collections.Generic;
using Welremex;
using UnityEngine;

public static class WorldRenderer
{
	private static readonly Stack<CachedRenderer> UnusedRenderers = new Stack<CachedRenderer>();
	private static Transform ParentObject;

	public static void Release()
	{
		UnusedRenderers.Clear();
		ParentObject = null;
	}

	public static CachedRenderer GetRenderer()
	{
		if (UnusedRenderers.Count > 0)
		{
			return UnusedRenderers.Pop();
		}

		// The parent is created before the constructor runs, because the constructor parents the
		// new object to it.
		if (ParentObject == null)
		{
			ParentObject = new GameObject("WorldRenderer Cached renderers").transform;
		}

		return new CachedRenderer();
	}

	public class CachedRenderer
	{
		private readonly GameObject RootObject;
		private readonly MeshFilter meshFilter;
		private readonly MeshRenderer meshRenderer;
		private Welremex.Vector3Int position;

		public CachedRenderer()
		{
			RootObject = new GameObject();
			RootObject.transform.SetParent(ParentObject);

			meshFilter = RootObject.AddComponent<MeshFilter>();
			meshRenderer = RootObject.AddComponent<MeshRenderer>();
			meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			meshRenderer.receiveShadows = true;
			meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
			meshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
			// Layer 8 stays until Set or SetLayer changes it.
			RootObject.layer = 8;
			Reset();
		}

		public void SetLayer(int layer)
		{
			RootObject.layer = layer;
		}

		public void Release()
		{
			Reset();
			UnusedRenderers.Push(this);
		}

		/// <summary>
		/// Builds a new Mesh on every call. UploadMeshData(true) frees the mesh's CPU copy, and
		/// castShadows switches between TwoSided and Off, replacing the constructor's On.
		/// </summary>
		public void Set(MeshBuffers buffers, Material material, Welremex.Vector3Int realPosition, bool useUV2,
			bool castShadows, int layer)
		{
			RootObject.layer = layer;
			position = realPosition;

			UpdatePosition();

			var mesh = new Mesh();
			buffers.SetTo(mesh, useUV2);

			mesh.UploadMeshData(true);
			meshFilter.sharedMesh = mesh;
			meshRenderer.sharedMaterial = material;
			meshRenderer.shadowCastingMode = castShadows
				? UnityEngine.Rendering.ShadowCastingMode.TwoSided
				: UnityEngine.Rendering.ShadowCastingMode.Off;

			RootObject.SetActive(true);
		}

		public void UpdatePosition()
		{
			// Converts the stored real position through FloatingOrigin, so calling it again
			// recomputes the placement.
			RootObject.transform.position = FloatingOrigin.RealToFake(position).Vector;
		}

		/// <summary>
		/// Hides the object, destroys the mesh it holds and clears the material.
		/// </summary>
		private void Reset()
		{
			RootObject.SetActive(false);
			if (meshFilter.sharedMesh != null)
			{
				UnityEngine.Object.Destroy(meshFilter.sharedMesh);
			}
			meshRenderer.sharedMaterial = null;
		}
	}
}
