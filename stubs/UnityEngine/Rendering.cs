// Stand-in for the engine's rendering objects: they keep what is set on them and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		DXT1 = 10
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2
	}

	public enum MotionVectorGenerationMode
	{
		Camera = 0,
		Object = 1,
		ForceNoMotion = 2
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> propertyIDs = new Dictionary<string, int>();
		static readonly HashSet<string> globalKeywords = new HashSet<string>();

		/// <summary>
		/// Always returns a new shader carrying the given name, even for a name no shader has;
		/// Unity returns null when no shader by that name is found.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}

		public static int PropertyToID(string name)
		{
			lock (propertyIDs)
			{
				int id;
				if (!propertyIDs.TryGetValue(name, out id))
				{
					id = propertyIDs.Count + 1;
					propertyIDs.Add(name, id);
				}
				return id;
			}
		}

		public static void EnableKeyword(string keyword)
		{
			lock (globalKeywords)
			{
				globalKeywords.Add(keyword);
			}
		}

		public static void DisableKeyword(string keyword)
		{
			lock (globalKeywords)
			{
				globalKeywords.Remove(keyword);
			}
		}
	}

	public class Material : Object
	{
		readonly Dictionary<int, object> properties;

		public Shader shader { get; set; }
		public bool enableInstancing { get; set; }

		public Material(Shader shader)
		{
			this.shader = shader;
			properties = new Dictionary<int, object>();
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			enableInstancing = source.enableInstancing;
			properties = new Dictionary<int, object>(source.properties);
		}

		public void SetColor(string name, Color value)
		{
			properties[Shader.PropertyToID(name)] = value;
		}

		public void SetFloat(int nameID, float value)
		{
			properties[nameID] = value;
		}

		public void SetTexture(string name, Texture value)
		{
			properties[Shader.PropertyToID(name)] = value;
		}
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<int, object> properties = new Dictionary<int, object>();

		public void Clear()
		{
			properties.Clear();
		}

		public void SetColor(string name, Color value)
		{
			properties[Shader.PropertyToID(name)] = value;
		}

		public void SetVector(int nameID, Vector4 value)
		{
			properties[nameID] = value;
		}

		public void SetTexture(int nameID, Texture value)
		{
			properties[nameID] = value;
		}

		internal void CopyFrom(MaterialPropertyBlock source)
		{
			properties.Clear();
			foreach (KeyValuePair<int, object> pair in source.properties)
			{
				properties[pair.Key] = pair.Value;
			}
		}
	}

	public class Mesh : Object
	{
		Vector3[] meshVertices = new Vector3[0];
		readonly List<int[]> submeshTriangles = new List<int[]> { new int[0] };
		readonly Dictionary<int, Vector4[]> uvChannels = new Dictionary<int, Vector4[]>();

		public Vector3[] vertices
		{
			get { return (Vector3[])meshVertices.Clone(); }
			set { meshVertices = (Vector3[])value.Clone(); }
		}

		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] submesh in submeshTriangles)
				{
					all.AddRange(submesh);
				}
				return all.ToArray();
			}
			set
			{
				submeshTriangles.Clear();
				submeshTriangles.Add((int[])value.Clone());
			}
		}

		public void SetVertices(List<Vector3> inVertices)
		{
			meshVertices = inVertices.ToArray();
		}

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			Vector4[] values = new Vector4[uvs.Count];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new Vector4(uvs[i].x, uvs[i].y, 0f, 0f);
			}
			uvChannels[channel] = values;
		}

		public void SetUVs(int channel, List<Vector4> uvs)
		{
			uvChannels[channel] = uvs.ToArray();
		}

		/// <summary>
		/// Adds empty submeshes until the index exists, where Unity logs an error and sets nothing
		/// when the index is not below subMeshCount.
		/// </summary>
		public void SetTriangles(List<int> triangles, int submesh)
		{
			while (submeshTriangles.Count <= submesh)
			{
				submeshTriangles.Add(new int[0]);
			}
			submeshTriangles[submesh] = triangles.ToArray();
		}

		/// <summary>
		/// Leaves the mesh without normals; Unity computes them from the triangles and vertices.
		/// </summary>
		public void RecalculateNormals()
		{
		}

		public void UploadMeshData(bool markNoLongerReadable)
		{
		}

		internal Mesh Copy()
		{
			Mesh copy = new Mesh();
			copy.name = name;
			copy.meshVertices = meshVertices;
			copy.submeshTriangles.Clear();
			copy.submeshTriangles.AddRange(submeshTriangles);
			foreach (KeyValuePair<int, Vector4[]> pair in uvChannels)
			{
				copy.uvChannels[pair.Key] = pair.Value;
			}
			return copy;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh instanceMesh;

		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			get
			{
				if (instanceMesh == null || !ReferenceEquals(instanceMesh, sharedMesh))
				{
					instanceMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
					sharedMesh = instanceMesh;
				}
				return instanceMesh;
			}
			set
			{
				sharedMesh = value;
				instanceMesh = value;
			}
		}
	}

	public class Renderer : Component
	{
		Material instanceMaterial;
		readonly MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
		public bool receiveShadows { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;

		public Material material
		{
			get
			{
				if (sharedMaterial != null && !ReferenceEquals(instanceMaterial, sharedMaterial))
				{
					instanceMaterial = new Material(sharedMaterial);
					instanceMaterial.name = sharedMaterial.name + " (Instance)";
					sharedMaterial = instanceMaterial;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				instanceMaterial = value;
			}
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			propertyBlock.CopyFrom(properties);
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public int anisoLevel { get; set; } = 1;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
	}

	public class Texture2D : Texture
	{
		TextureFormat textureFormat;
		readonly bool mipChain;
		byte[] data;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			this.width = width;
			this.height = height;
			this.textureFormat = textureFormat;
			this.mipChain = mipChain;
			data = new byte[DataSize()];
		}

		public TextureFormat format
		{
			get { return textureFormat; }
		}

		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
		}

		/// <summary>
		/// Keeps the format and bytes as they are, whereas Unity converts the texture to a DXT
		/// format.
		/// </summary>
		public void Compress(bool highQuality)
		{
		}

		public byte[] GetRawTextureData()
		{
			return (byte[])data.Clone();
		}

		public void LoadRawTextureData(byte[] data)
		{
			// As the engine does: less data than the texture's size and mip chain hold is refused.
			if (data.Length < this.data.Length)
			{
				throw new InvalidOperationException("LoadRawTextureData: not enough data provided (will result in overread).");
			}
			Array.Copy(data, this.data, Math.Min(data.Length, this.data.Length));
		}

		/// <summary>
		/// Pixels of a DXT1 texture come back as all-zero colours here, where Unity decodes the
		/// compressed blocks.
		/// </summary>
		public Color32[] GetPixels32()
		{
			Color32[] colors = new Color32[width * height];
			for (int i = 0; i < colors.Length; i++)
			{
				switch (textureFormat)
				{
					case TextureFormat.Alpha8:
						colors[i] = new Color32(255, 255, 255, data[i]);
						break;
					case TextureFormat.RGB24:
						colors[i] = new Color32(data[i * 3], data[i * 3 + 1], data[i * 3 + 2], 255);
						break;
					case TextureFormat.RGBA32:
						colors[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
						break;
					case TextureFormat.ARGB32:
						colors[i] = new Color32(data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3], data[i * 4]);
						break;
				}
			}
			return colors;
		}

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < width * height; i++)
			{
				Color32 c = colors[i];
				switch (textureFormat)
				{
					case TextureFormat.Alpha8:
						data[i] = c.a;
						break;
					case TextureFormat.RGB24:
						data[i * 3] = c.r;
						data[i * 3 + 1] = c.g;
						data[i * 3 + 2] = c.b;
						break;
					case TextureFormat.RGBA32:
						data[i * 4] = c.r;
						data[i * 4 + 1] = c.g;
						data[i * 4 + 2] = c.b;
						data[i * 4 + 3] = c.a;
						break;
					case TextureFormat.ARGB32:
						data[i * 4] = c.a;
						data[i * 4 + 1] = c.r;
						data[i * 4 + 2] = c.g;
						data[i * 4 + 3] = c.b;
						break;
				}
			}
		}

		/// <summary>
		/// Fills the region with opaque black and ignores the source position, while Unity copies
		/// those pixels from the active render target. Example: destX 2 with a source 3 wide on a
		/// texture 4 wide sets columns 2 and 3 only.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			Color32[] colors = GetPixels32();
			int xEnd = Math.Min(width, destX + (int)source.width);
			int yEnd = Math.Min(height, destY + (int)source.height);
			for (int y = destY; y < yEnd; y++)
			{
				for (int x = destX; x < xEnd; x++)
				{
					colors[y * width + x] = new Color32(0, 0, 0, 255);
				}
			}
			SetPixels32(colors);
		}

		/// <summary>
		/// Every decoded image, JPG included, becomes ARGB32 here; Unity loads a JPG as RGB24.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			width = image.Width;
			height = image.Height;
			textureFormat = TextureFormat.ARGB32;
			this.data = new byte[DataSize()];
			Color32[] colors = new Color32[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int s = ((height - 1 - y) * width + x) * 4;
					colors[y * width + x] = new Color32(image.Data[s], image.Data[s + 1], image.Data[s + 2], image.Data[s + 3]);
				}
			}
			SetPixels32(colors);
			return true;
		}

		public byte[] EncodeToPNG()
		{
			return Encode(true, 0);
		}

		public byte[] EncodeToJPG(int quality)
		{
			return Encode(false, quality);
		}

		byte[] Encode(bool png, int quality)
		{
			Color32[] colors = GetPixels32();
			bool alpha = png && textureFormat != TextureFormat.RGB24;
			int channels = alpha ? 4 : 3;
			byte[] bytes = new byte[width * height * channels];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 c = colors[(height - 1 - y) * width + x];
					int d = (y * width + x) * channels;
					bytes[d] = c.r;
					bytes[d + 1] = c.g;
					bytes[d + 2] = c.b;
					if (alpha)
					{
						bytes[d + 3] = c.a;
					}
				}
			}
			StbImageWriteSharp.ColorComponents components = alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue;
			using (MemoryStream stream = new MemoryStream())
			{
				ImageWriter writer = new ImageWriter();
				if (png)
				{
					writer.WritePng(bytes, width, height, components, stream);
				}
				else
				{
					writer.WriteJpg(bytes, width, height, components, stream, quality);
				}
				return stream.ToArray();
			}
		}

		int DataSize()
		{
			int levels = mipChain ? (int)Math.Log2(Math.Max(width, height)) + 1 : 1;
			int size = 0;
			int w = width;
			int h = height;
			for (int i = 0; i < levels; i++)
			{
				switch (textureFormat)
				{
					case TextureFormat.Alpha8:
						size += w * h;
						break;
					case TextureFormat.RGB24:
						size += w * h * 3;
						break;
					case TextureFormat.DXT1:
						size += (w + 3) / 4 * ((h + 3) / 4) * 8;
						break;
					default:
						size += w * h * 4;
						break;
				}
				w = Math.Max(1, w / 2);
				h = Math.Max(1, h / 2);
			}
			return size;
		}
	}

	public class Texture3D : Texture
	{
		readonly Color32[] pixels;

		public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height * depth];
		}

		public void Apply()
		{
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])pixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			Array.Copy(colors, pixels, pixels.Length);
		}
	}

	public class Texture2DArray : Texture
	{
		public Texture2DArray(int width, int height, int depth, TextureFormat format, bool mipChain, bool linear)
		{
			this.width = width;
			this.height = height;
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary does nothing, whereas Unity hands
		/// back pooled textures and returns released ones to the pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height)
		{
			return new RenderTexture(width, height, 0);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
		}
	}

	public class Camera : Behaviour
	{
		readonly List<KeyValuePair<CameraEvent, CommandBuffer>> commandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

		public float fieldOfView { get; set; } = 60f;
		public RenderTexture targetTexture { get; set; }

		/// <summary>
		/// Returns whatever camera FindObjectOfType finds, with no check of its tag; Unity returns
		/// the first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main
		{
			get { return FindObjectOfType<Camera>(); }
		}

		public void Render()
		{
		}

		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			commandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
		}

		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			commandBuffers.Remove(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
		}
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float shadowBias { get; set; } = 0.05f;
		public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
		public LightShadows shadows { get; set; } = LightShadows.None;
	}

	public class Font : Object
	{
		public static Font CreateDynamicFontFromOSFont(string fontname, int size)
		{
			Font font = new Font();
			font.name = fontname;
			return font;
		}
	}

	public class Sprite : Object
	{
	}
}

namespace UnityEngine.Rendering
{
	public enum CameraEvent
	{
		AfterGBuffer = 5
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1
	}

	public enum LightShadowResolution
	{
		FromQualitySettings = -1,
		Low = 0,
		Medium = 1,
		High = 2,
		VeryHigh = 3
	}

	public enum ReflectionProbeTimeSlicingMode
	{
		AllFacesAtOnce = 0,
		IndividualFaces = 1,
		NoTimeSlicing = 2
	}

	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		BlendProbesAndSkybox = 2
	}

	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2
	}

	public class CommandBuffer
	{
		public string name { get; set; }

		public void Clear()
		{
		}

		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties)
		{
		}
	}
}
