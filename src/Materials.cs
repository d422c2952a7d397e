/*
 * Loads material definitions from JSON files under the game's materials folder and builds shader
 * materials from them on demand. LoadMaterials finds every matching JSON file below that folder,
 * and each parsed file becomes a MaterialDescription that registers itself by name in the shared
 * database and queues four texture loads on the loading screen. Those loads turn each map into a
 * texture: flat colors and grayscale values become shared 1x1 textures, image files go through
 * MaterialCache, and three single-channel maps can be packed into one RGB texture. Get looks a
 * name up and builds the Material once, so it should run after the queued loads have finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ColonySurvival.Client.Scenes;
using Welremex;
using Welremex.JSON;
using UnityEngine;

public static class Materials
{
    /// <summary>
    /// Resolved against the current working directory in LoadMaterials. The trailing slash makes
    /// the root URI a folder, so GetRelativePath yields paths inside it rather than paths that
    /// start with the folder's own name.
    /// </summary>
    private const string MaterialFolder = "gamedata/textures/materials/";
    /// <summary>
    /// Matched in every subfolder, so any file whose name starts with "material" and ends in
    /// ".json" is read.
    /// </summary>
    private const string MaterialFileName = "material*.json";

    /// <summary>
    /// Filled only by the MaterialDescription constructor and keyed by the material's Name. A
    /// second file with the same name makes Dictionary.Add throw, and that description is dropped.
    /// </summary>
    private static readonly Dictionary<string, MaterialDescription> database =
        new Dictionary<string, MaterialDescription>();
    /// <summary>
    /// Shared by all materials, so every map that resolves to the same color reuses one 1x1
    /// texture.
    /// </summary>
    private static readonly Dictionary<Color32, Texture2D> SolidColorMaps = new Dictionary<Color32, Texture2D>();

    /// <summary>
    /// Both are set by LoadMaterials and are used to turn texture paths into cache-key paths
    /// relative to the material folder.
    /// </summary>
    private static Uri MaterialFolderRootURI;
    private static string MaterialFolderRootString;

    /// <summary>
    /// Returns the material registered under the name and builds it on the first request. An
    /// unknown name is logged and gives null.
    /// </summary>
    public static Material Get(string name)
    {
        MaterialDescription description;
        if (database.TryGetValue(name, out description))
        {
            return description.Get();
        }

        Log.Write("[Error] Material {0} does not exist.", name);
        return null;
    }

    /// <summary>
    /// Each file is passed together with its own directory, so texture names in a JSON file resolve
    /// relative to the file that names them.
    /// </summary>
    public static void LoadMaterials()
    {
        MaterialFolderRootString = Path.Combine(Environment.CurrentDirectory, MaterialFolder);
        MaterialFolderRootURI = new Uri(MaterialFolderRootString);
        Welremex.Log.Write("Game launched from: " + Environment.CurrentDirectory);

        string[] files = Directory.GetFiles(MaterialFolderRootString, MaterialFileName, SearchOption.AllDirectories);
        for (int i = 0; i < files.Length; i++)
        {
            JSONNode node;
            // The new description is not kept here, because its constructor registers it in
            // database and queues its texture loads. A file that fails to deserialize is skipped.
            if (JSON.Deserialize(files[i], out node, true))
                new MaterialDescription(Path.GetDirectoryName(files[i]), node);
        }
    }

    /// <summary>
    /// The default value is Grayscale with a value of 0. A map absent from the JSON is therefore
    /// treated as grayscale zero, which gives a solid black texture or a zero channel when packed.
    /// </summary>
    private enum TexturePropertyType : byte
    {
        Grayscale = 0,
        Color = 1,
        Texture = 2
    }
    /// <summary>
    /// Only the field that matches Type is meaningful. Texture holds a file name relative to the
    /// material's folder, Grayscale holds a single byte, and FlatColor holds a parsed color.
    /// </summary>
    private struct TextureProperty
    {
        public string Texture;
        public byte Grayscale;
        public Color FlatColor;
        public TexturePropertyType Type;
    }
    /// <summary>
    /// Holds one material definition: its parsed properties, the four textures filled by the queued
    /// loaders, and the Material built from them on the first Get.
    /// </summary>
    private class MaterialDescription
    {
        private readonly MaterialProperties Properties;

        private Material mat;
        private Texture2D AlbedoTexture;
        private Texture2D NormalTexture;
        private Texture2D SpecialTexture1;
        private Texture2D SpecialTexture2;


        /// <summary>
        /// If parsing or registration throws, the error is logged with the material's name if it
        /// was read, or else with the folder. The texture loads are then not queued, so the
        /// material never becomes available.
        /// </summary>
        public MaterialDescription(string textureFolder, JSONNode jsonDescription)
        {
            try
            {
                Properties = new MaterialProperties(textureFolder, jsonDescription);
                Log.Write("Queueing up material {0} to be loaded.", Properties.Name);
                database.Add(Properties.Name, this);
                // Each queued loader fills only one texture field, so Get must run after all four
                // have run for the material to see every texture.
                ColonySurvival.Client.Scenes.LoadingScreen.ManagementObject.AddToLoading(LoadAlbedo);
                ColonySurvival.Client.Scenes.LoadingScreen.ManagementObject.AddToLoading(LoadNormal);
                ColonySurvival.Client.Scenes.LoadingScreen.ManagementObject.AddToLoading(LoadSpecial1);
                ColonySurvival.Client.Scenes.LoadingScreen.ManagementObject.AddToLoading(LoadSpecial2);
            }
            catch (Exception ex)
            {
                Log.WriteException("Error parsing material config named [{0}]:", ex, Properties != null ? Properties.Name : textureFolder);
            }
        }

        /// <summary>
        /// The Material is built once and cached in mat. Only the textures present at that moment
        /// are bound, so textures loaded afterwards do not reach it.
        /// </summary>
        public Material Get()
        {
            if (mat == null)
            {

                mat = new Material(Shader.Find("Custom/PBSShaderSurface"));
                mat.enableInstancing = true;
                mat.SetTexture("_MainTex", AlbedoTexture);
                mat.SetTexture("_BumpMap", NormalTexture);
                mat.SetTexture("_SpecialMap1", SpecialTexture1);
                mat.SetTexture("_SpecialMap2", SpecialTexture2);

                mat.SetColor("_Mask0Color", Properties.Mask0Color);
                mat.SetColor("_Mask1Color", Properties.Mask1Color);

                // Each newly built material is also recorded in the game manager's
                // LastMadeMaterial collection.
                GameManager.Instance.LastMadeMaterial.Add(mat);
            }

            return mat;
        }

        /// <summary>
        /// Makes an absolute path relative to the material root. For example, a root of
        /// .../materials/ and a file .../materials/stone/albedo.png give stone/albedo.png. This
        /// relative form goes into the cache key.
        /// </summary>
        static string GetRelativePath(string path)
        {
            return MaterialFolderRootURI.MakeRelativeUri(new Uri(path)).OriginalString;
        }

        /// <summary>
        /// Single-map path used for the albedo and normal maps. Flat colors and grayscale bytes
        /// become shared opaque 1x1 textures and ignore format and linear; for example, grayscale
        /// 128 gives Color32(128, 128, 128, 255). File maps are keyed by file info, relative path
        /// and format, read from disk only on a cache miss, and then fetched from MaterialCache.
        /// </summary>
        Texture2D LoadTexture(TextureProperty property, TextureFormat format, bool linear)
        {
            switch (property.Type)
            {
                case TexturePropertyType.Color:
                    return GetSolidTexture(property.FlatColor);
                case TexturePropertyType.Grayscale:
                    byte g = property.Grayscale;
                    return GetSolidTexture(new Color32(g, g, g, byte.MaxValue));
                case TexturePropertyType.Texture:
                    string path = Path.Combine(Properties.TextureFolder, property.Texture);
                    FileInfo fileInfo = new FileInfo(path);
                    MaterialCache.Key key = new MaterialCache.Key();
                    key.SetChannel(MaterialCache.Key.Channel.RGB, fileInfo, GetRelativePath(path));
                    key.SetFormat(format);

                    if (!MaterialCache.Contains(key))
                    {
                        // The file is decoded at its own size. The material's Width and Height are
                        // passed only to MaterialCache.Get below.
                        Texture2D t = new Texture2D(1, 1, TextureFormat.RGB24, true, true);
                        t.name = "Materials.cs texture loaded from disk";
                        t.LoadImage(File.ReadAllBytes(path));
                        MaterialCache.Add(t, key);
                    }
                    return MaterialCache.Get(key, Properties.Width, Properties.Height, linear);
            }
            // Reached only if Type holds a value outside the three enum members.
            return null;
        }

        /// <summary>
        /// Estimates the array size for a full mip chain. The loop runs until both sides are 1 (a
        /// side at 1 stays 1) and starts at 1 for the last level. For example, 4x4 gives
        /// 1 + 16 + 4 = 21 and 2x4 gives 1 + 8 + 2 = 11.
        /// </summary>
        static int MipPixelCount(int width, int height)
        {
            int count = 1;

            while (width > 1 || height > 1)
            {
                count += width * height;
                width = Mathf.Max(1, width / 2);
                height = Mathf.Max(1, height / 2);
            }

            return count;
        }

        /// <summary>
        /// Decodes an image file through a temporary texture, copies out its raw pixel bytes and
        /// destroys the temporary texture. Callers index the result four bytes per pixel.
        /// </summary>
        static byte[] LoadImage(string path)
        {
            Texture2D loader = new Texture2D(1, 1, TextureFormat.RGB24, true, true);
            loader.name = "Temp file to read raw data";

            loader.LoadImage(File.ReadAllBytes(path));
            byte[] data = loader.GetRawTextureData();

            UnityEngine.Object.Destroy(loader);

            return data;
        }
        /// <summary>
        /// Packs three single-channel maps into one RGB24 texture: A goes into red, B into green
        /// and C into blue. If all three are grayscale values, for example 10, 0 and 200, the
        /// result is the shared solid texture Color32(10, 0, 200, 255), with no cache lookup.
        /// </summary>
        Texture2D LoadTexture(TextureFormat format, TextureProperty propertyA, TextureProperty propertyB, TextureProperty propertyC, bool linear)
        {
            if(propertyA.Type == TexturePropertyType.Grayscale && propertyB.Type == TexturePropertyType.Grayscale && propertyC.Type == TexturePropertyType.Grayscale)
                return GetSolidTexture(new Color32(propertyA.Grayscale, propertyB.Grayscale, propertyC.Grayscale, byte.MaxValue));
            else
            {
                // The key describes each channel by its source file or its constant byte, plus the
                // format. Materials that use the same combination therefore share one cached
                // texture.
                MaterialCache.Key key = new MaterialCache.Key();

                if (propertyA.Type == TexturePropertyType.Texture)
                {
                    string path = Path.Combine(Properties.TextureFolder, propertyA.Texture);
                    key.SetChannel(MaterialCache.Key.Channel.R, new FileInfo(path), GetRelativePath(path));
                }
                else
                {
                    key.SetChannel(MaterialCache.Key.Channel.R, propertyA.Grayscale);
                }

                if (propertyB.Type == TexturePropertyType.Texture)
                {
                    string path = Path.Combine(Properties.TextureFolder, propertyB.Texture);
                    key.SetChannel(MaterialCache.Key.Channel.G, new FileInfo(path), GetRelativePath(path));
                }
                else
                {
                    key.SetChannel(MaterialCache.Key.Channel.G, propertyB.Grayscale);
                }

                if (propertyC.Type == TexturePropertyType.Texture)
                {
                    string path = Path.Combine(Properties.TextureFolder, propertyC.Texture);
                    key.SetChannel(MaterialCache.Key.Channel.B, new FileInfo(path), GetRelativePath(path));
                }
                else
                {
                    key.SetChannel(MaterialCache.Key.Channel.B, propertyC.Grayscale);
                }

                key.SetFormat(format);

                if (!MaterialCache.Contains(key))
                {
                    Welremex.Log.Write("Not in cache; generating new.");
                    // Only the first mip level is filled here. For a 4x4 material, pixels is 16
                    // and colors holds MipPixelCount(4, 4) * 3 = 63 bytes, of which bytes 0 to 47
                    // receive data; the rest stays zero until Apply rebuilds the mip levels.
                    int pixels = Properties.Width * Properties.Height;
                    byte[] colors = new byte[MipPixelCount(Properties.Width, Properties.Height) * 3];

                    // Each source image is read with a stride of four bytes and must hold at least
                    // Width * Height pixels. Byte 1 of each pixel supplies red here, and bytes 2
                    // and 3 supply green and blue below.
                    if (propertyA.Type == TexturePropertyType.Texture)
                    {
                        byte[] data = LoadImage(Path.Combine(Properties.TextureFolder, propertyA.Texture));

                        for (int i = 0; i < pixels; i++)
                        {
                            colors[i * 3 + 0] = data[i * 4 + 1];
                        }
                    }
                    else if(propertyA.Grayscale > 0)
                    {
                        for (int i = 0; i < pixels; i++)
                        {
                            colors[i * 3 + 0] = propertyA.Grayscale;
                        }
                    }

                    if (propertyB.Type == TexturePropertyType.Texture)
                    {
                        byte[] data = LoadImage(Path.Combine(Properties.TextureFolder, propertyB.Texture));

                        for (int i = 0; i < pixels; i++)
                        {
                            colors[i * 3 + 1] = data[i * 4 + 2];
                        }
                    }
                    else if (propertyB.Grayscale > 0)
                    {
                        for (int i = 0; i < pixels; i++)
                        {
                            colors[i * 3 + 1] = propertyB.Grayscale;
                        }
                    }

                    if (propertyC.Type == TexturePropertyType.Texture)
                    {
                        byte[] data = LoadImage(Path.Combine(Properties.TextureFolder, propertyC.Texture));

                        for (int i = 0; i < pixels; i++)
                        {
                            colors[i * 3 + 2] = data[i * 4 + 3];
                        }
                    }
                    else if (propertyC.Grayscale > 0)
                    {
                        for (int i = 0; i < pixels; i++)
                        {
                            colors[i * 3 + 2] = propertyC.Grayscale;
                        }
                    }

                    // Apply(true, false) regenerates the mip levels from the filled first level
                    // and keeps the texture readable before it goes into the cache.
                    Texture2D t = new Texture2D(Properties.Width, Properties.Height, TextureFormat.RGB24, true, true);
                    t.name = "Texture to add into cache";
                    t.LoadRawTextureData(colors);
                    t.Apply(true, false);
                    MaterialCache.Add(t, key);
                }
                return MaterialCache.Get(key, Properties.Width, Properties.Height, linear);
            }
        }

        /// <summary>
        /// Albedo and special1 pass linear as false, while normal and special2 pass it as true.
        /// </summary>
        private void LoadAlbedo()
        {
            Welremex.Log.Write("Loading texture {0} albedo.", Properties.Name);
            AlbedoTexture = LoadTexture(Properties.AlbedoMap, Properties.AlbedoFormat, false);
        }

        private void LoadNormal()
        {
            Welremex.Log.Write("Loading texture {0} normal.", Properties.Name);
            NormalTexture = LoadTexture(Properties.NormalMap, Properties.NormalFormat, true);
        }

        private void LoadSpecial1()
        {
            Welremex.Log.Write("Loading texture {0} special1.", Properties.Name);
            // Special map 1 carries specularity in red, emissive in green and smoothness in blue.
            SpecialTexture1 = LoadTexture(Properties.SpecialMap1Format, Properties.SpecularityMap, Properties.EmissiveMap, Properties.SmoothnessMap, false);
        }

        private void LoadSpecial2()
        {
            Welremex.Log.Write("Loading texture {0} special2.", Properties.Name);
            // Special map 2 carries the mask in red, height in green and alpha in blue.
            SpecialTexture2 = LoadTexture(Properties.SpecialMap2Format, Properties.MaskMap, Properties.HeightMap, Properties.AlphaMap, true);
        }

        /// <summary>
        /// Holds the values read from one material JSON. An absent Name stays null, which makes the
        /// database registration throw. Absent Width and Height stay 0, absent formats default to
        /// DXT1, and absent maps stay grayscale zero.
        /// </summary>
        private class MaterialProperties
        {
            public int Width, Height;
            public Color Mask0Color, Mask1Color;

            public string Name;
            public string TextureFolder;

            public TextureFormat AlbedoFormat;
            public TextureFormat NormalFormat;
            public TextureFormat SpecialMap1Format;
            public TextureFormat SpecialMap2Format;

            public TextureProperty AlbedoMap;
            public TextureProperty NormalMap;
            public TextureProperty SpecularityMap;
            public TextureProperty EmissiveMap;
            public TextureProperty SmoothnessMap;
            public TextureProperty MaskMap;
            public TextureProperty HeightMap;
            public TextureProperty AlphaMap;

            public MaterialProperties(string textureFolder, JSONNode materialPropertiesNode)
            {
                TextureFolder = textureFolder;

                JSONNode node;
                if (materialPropertiesNode.GetChild("Name", out node))
                    Name = node.GetAs<string>();
                if (materialPropertiesNode.GetChild("Width", out node))
                    Width = node.GetAs<int>();
                if (materialPropertiesNode.GetChild("Height", out node))
                    Height = node.GetAs<int>();

                ParseFormats(materialPropertiesNode);

                if (materialPropertiesNode.GetChild("AlbedoMap", out node))
                    TryParseTextureType(node, ref AlbedoMap);
                if (materialPropertiesNode.GetChild("NormalMap", out node))
                    TryParseTextureType(node, ref NormalMap);
                if (materialPropertiesNode.GetChild("SpecularityMap", out node))
                    TryParseTextureType(node, ref SpecularityMap);
                if (materialPropertiesNode.GetChild("EmissiveMap", out node))
                    TryParseTextureType(node, ref EmissiveMap);
                if (materialPropertiesNode.GetChild("SmoothnessMap", out node))
                    TryParseTextureType(node, ref SmoothnessMap);
                if (materialPropertiesNode.GetChild("MaskMap", out node))
                    TryParseTextureType(node, ref MaskMap);
                if (materialPropertiesNode.GetChild("HeightMap", out node))
                    TryParseTextureType(node, ref HeightMap);
                if (materialPropertiesNode.GetChild("AlphaMap", out node))
                    TryParseTextureType(node, ref AlphaMap);

                // These colors feed _Mask0Color and _Mask1Color. If a key is absent, its color
                // keeps its default with all components zero.
                if(materialPropertiesNode.GetChild("MaskColor0", out node))
                    ColorUtility.TryParseHtmlString(node.GetAs<string>(), out Mask0Color);
                if (materialPropertiesNode.GetChild("MaskColor1", out node))
                    ColorUtility.TryParseHtmlString(node.GetAs<string>(), out Mask1Color);
            }

            /// <summary>
            /// A string is first tried as an HTML color, so "#FF8800" or "red" becomes a Color. Any
            /// other string, such as "stone_albedo.png", becomes a file name. Values that are not
            /// strings are read as a grayscale byte.
            /// </summary>
            static void TryParseTextureType(JSONNode node, ref TextureProperty property)
            {
                var obj = node.GetObject();
                if (obj is string)
                {
                    string stringifiedValue = node.GetAs<string>();
                    if (ColorUtility.TryParseHtmlString(stringifiedValue, out property.FlatColor))
                    {
                        property.Type = TexturePropertyType.Color;
                    }
                    else
                    {
                        property.Type = TexturePropertyType.Texture;
                        property.Texture = stringifiedValue;
                    }
                }
                else
                {
                    property.Type = TexturePropertyType.Grayscale;
                    property.Grayscale = node.GetAs<byte>();
                }
            }

            /// <summary>
            /// For each of the four formats, a missing key gives DXT1. A value that is present but
            /// fails to parse is logged, and the field keeps its default TextureFormat value
            /// instead of DXT1.
            /// </summary>
            void ParseFormats(JSONNode materialPropertiesNode)
            {
                JSONNode node;
                if (materialPropertiesNode.GetChild("AlbedoFormat", out node))
                {
                    try
                    {
                        AlbedoFormat = node.GetAs<TextureFormat>();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException("Failed to parse [{0}] as texture format;", ex, node.GetAs<string>());
                    }
                }
                else AlbedoFormat = TextureFormat.DXT1;

                if (materialPropertiesNode.GetChild("NormalFormat", out node))
                {
                    try
                    {
                        NormalFormat = node.GetAs<TextureFormat>();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException("Failed to parse [{0}] as texture format;", ex, node.GetAs<string>());
                    }
                }
                else NormalFormat = TextureFormat.DXT1;

                if (materialPropertiesNode.GetChild("SpecialMap1Format", out node))
                {
                    try
                    {
                        SpecialMap1Format = node.GetAs<TextureFormat>();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException("Failed to parse [{0}] as texture format;", ex, node.GetAs<string>());
                    }
                }
                else SpecialMap1Format = TextureFormat.DXT1;

                if (materialPropertiesNode.GetChild("SpecialMap2Format", out node))
                {
                    try
                    {
                        SpecialMap2Format = node.GetAs<TextureFormat>();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException("Failed to parse [{0}] as texture format;", ex, node.GetAs<string>());
                    }
                }
                else SpecialMap2Format = TextureFormat.DXT1;
            }
        }

        /// <summary>
        /// Solid textures are cached per exact Color32, so all materials share one 1x1 texture per
        /// color. Apply(true, true) builds the mip levels and makes the texture non-readable, so
        /// its pixels cannot be read back later.
        /// </summary>
        private static Texture2D GetSolidTexture(Color32 color)
        {
            Texture2D tex;

            if (!SolidColorMaps.TryGetValue(color, out tex))
            {
                tex = new Texture2D(1, 1, TextureFormat.RGB24, true, true);
                tex.name = "Solid color texture from materials.cs";
                tex.SetPixels32(new Color32[] { color });
                tex.Apply(true, true);
                SolidColorMaps.Add(color, tex);
            }

            return tex;
        }
    }
}
