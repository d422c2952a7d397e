// Stand-in for the engine's immediate drawing calls (which draw nothing) and its frustum geometry helpers.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		/// <summary>
		/// Copies nothing in this stub, unlike Unity, which copies the texel data of the given
		/// source element and mip into the destination.
		/// </summary>
		public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
		{
		}

		// As the engine, a mesh drawn without a material is refused with an exception.
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
		{
			if (material == null)
			{
				throw new ArgumentNullException("material");
			}
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
			if (material == null)
			{
				throw new ArgumentNullException("material");
			}
		}

		/// <summary>
		/// Draws nothing in this stub, unlike Unity, which draws one instance of the mesh for each
		/// matrix in the list.
		/// </summary>
		public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer)
		{
		}
	}

	public static class GeometryUtility
	{
		/// <summary>
		/// These clip distances are fixed, unlike Unity, which builds the near and far planes from
		/// the camera's own clip distances.
		/// </summary>
		const float nearClipPlane = 0.3f;
		const float farClipPlane = 1000f;

		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Texture target = camera.targetTexture;
			float aspect = target != null ? (float)target.width / target.height : (float)Screen.width / Screen.height;
			float f = 1f / (float)Math.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f);
			Matrix4x4 projection = new Matrix4x4();
			projection.m00 = f / aspect;
			projection.m11 = f;
			projection.m22 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
			projection.m23 = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
			projection.m32 = -1f;

			Vector3 position = camera.transform.position;
			Quaternion rotation = camera.transform.rotation;
			Vector3 right = rotation * Vector3.right;
			Vector3 up = rotation * Vector3.up;
			Vector3 back = -(rotation * Vector3.forward);
			Matrix4x4 worldToCamera = Matrix4x4.identity;
			worldToCamera.m00 = right.x; worldToCamera.m01 = right.y; worldToCamera.m02 = right.z; worldToCamera.m03 = -Vector3.Dot(right, position);
			worldToCamera.m10 = up.x; worldToCamera.m11 = up.y; worldToCamera.m12 = up.z; worldToCamera.m13 = -Vector3.Dot(up, position);
			worldToCamera.m20 = back.x; worldToCamera.m21 = back.y; worldToCamera.m22 = back.z; worldToCamera.m23 = -Vector3.Dot(back, position);

			Matrix4x4 m = projection * worldToCamera;
			return new Plane[]
			{
				RowPlane(m.m30 + m.m00, m.m31 + m.m01, m.m32 + m.m02, m.m33 + m.m03),
				RowPlane(m.m30 - m.m00, m.m31 - m.m01, m.m32 - m.m02, m.m33 - m.m03),
				RowPlane(m.m30 + m.m10, m.m31 + m.m11, m.m32 + m.m12, m.m33 + m.m13),
				RowPlane(m.m30 - m.m10, m.m31 - m.m11, m.m32 - m.m12, m.m33 - m.m13),
				RowPlane(m.m30 + m.m20, m.m31 + m.m21, m.m32 + m.m22, m.m33 + m.m23),
				RowPlane(m.m30 - m.m20, m.m31 - m.m21, m.m32 - m.m22, m.m33 - m.m23)
			};
		}

		static Plane RowPlane(float a, float b, float c, float d)
		{
			float length = (float)Math.Sqrt(a * a + b * b + c * c);
			return new Plane(new Vector3(a, b, c), d / length);
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 center = bounds.center;
			Vector3 extents = bounds.extents;
			foreach (Plane plane in planes)
			{
				Vector3 n = plane.normal;
				float radius = extents.x * Math.Abs(n.x) + extents.y * Math.Abs(n.y) + extents.z * Math.Abs(n.z);
				if (Vector3.Dot(n, center) + plane.distance + radius < 0f)
				{
					return false;
				}
			}
			return true;
		}
	}
}
