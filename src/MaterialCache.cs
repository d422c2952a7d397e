/*
 * Keeps textures assembled from up to three source images, both as gzip files in gamedata/cache
 * and as Texture2D objects in memory. A Key describes each channel's source by size, relative path
 * and last write time, plus the texture format, and its 64-bit hash becomes the file name, so
 * changing a source yields a new name. Initialize lists the files already on disk as unused. Get
 * loads a file, marks it used and keeps the texture in a dictionary; Add writes a new file marked
 * used; Clear deletes every file not marked used. Initialize has to run before Get or Add, and
 * again after Clear.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Cache for merged textures.
/// Every cache needs to be on disk before it gets removed from memory.
/// It reads directly from disk when it doesn't have it.
/// </summary>
public static class MaterialCache
{
    /// <summary>
    /// Equality in the texture dictionary falls back to the field-by-field ValueType.Equals,
    /// because only GetHashCode is overridden here.
    /// </summary>
    public struct Key
    {
        public enum Channel
        {
            /// <summary>
            /// Invalid matches no case in SetChannel, so passing it leaves the key unchanged.
            /// </summary>
            Invalid,
            R,
            G,
            B,
            RGB
        }

        /// <summary>
        /// Contains relative paths (to the gameroot) and any an all necessary info
        /// to check when the source image has changed.
        /// </summary>
        struct ItemDescriptions
        {
            public readonly long ByteSize;
            public readonly string SubPath;
            public readonly string LastChange;

            public ItemDescriptions(long size, string path, string change)
            {
                ByteSize = size;
                SubPath = path;
                LastChange = change;
            }

            public override int GetHashCode()
            {
                // Mixes size, path and change time with fixed multipliers; StableHash keeps the
                // string parts identical between runs.
                int hash = 23;
                hash = hash * 31 + unchecked(307 * ByteSize.GetHashCode());
                hash = hash * 101 + unchecked(67 * StableHash(SubPath));
                hash = hash * 173 + unchecked(281 * StableHash(LastChange));
                return hash;
            }

            /// <summary>
            /// string.GetHashCode is seeded anew at every start; this one stays the same from start
            /// to start, and so does the cache file name made from it.
            /// </summary>
            static int StableHash(string text)
            {
                // For "ab" the steps are 17*31 + 97 = 624, then 624*31 + 98 = 19442.
                int hash = 17;
                foreach (char c in text)
                    hash = unchecked(hash * 31 + c);
                return hash;
            }
        }
        /// <summary>
        /// Channels that are never set keep their default values.
        /// </summary>
        ItemDescriptions ChannelR, ChannelG, ChannelB;
        TextureFormat Format;

        public override int GetHashCode()
        {
            int hash = 23;
            hash = hash * 31 + unchecked(67 * ChannelR.GetHashCode());
            hash = hash * 101 + unchecked(281 * ChannelG.GetHashCode());
            hash = hash * 173 + unchecked(307 * ChannelB.GetHashCode());
            hash = hash * 67 + unchecked(23 * Format.GetHashCode());
            return hash;
        }

        public long GetHashCodeLong()
        {
            // Same mixing as GetHashCode but in long arithmetic, so the channel hashes are
            // combined in 64 bits; this value, not GetHashCode, names the file.
            long hash = 23;
            hash = hash * 31 + unchecked(67L * ChannelR.GetHashCode());
            hash = hash * 101 + unchecked(281L * ChannelG.GetHashCode());
            hash = hash * 173 + unchecked(307L * ChannelB.GetHashCode());
            hash = hash * 67 + unchecked(23L * Format.GetHashCode());
            return hash;
        }

        public bool GetCompressed()
        {
            // Only DXT1 counts as compressed; Get reads every other format back as RGB24.
            return Format == TextureFormat.DXT1;
        }

        public void SetFormat(TextureFormat format)
        {
            Format = format;
        }

        /// <summary>
        /// Set baked-in gray channel
        /// </summary>
        public void SetChannel(Channel channel, byte gray)
        {
            // A baked gray level has no file, so its value fills size, path and change time, and
            // the key depends only on that level.
            ItemDescriptions item = new ItemDescriptions(gray, gray.ToString(), gray.ToString());
            switch (channel)
            {
                case Channel.R:
                    ChannelR = item;
                    break;
                case Channel.G:
                    ChannelG = item;
                    break;
                case Channel.B:
                    ChannelB = item;
                    break;
                case Channel.RGB:
                    ChannelR = ChannelG = ChannelB = item;
                    break;
            }
        }

        /// <summary>
        /// Sets all details that verifies the cache.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="fileInfo">Source file, for its size and last change.</param>
        /// <param name="path">Path relative to the game root.</param>
        public void SetChannel(Channel channel, FileInfo fileInfo, string path)
        {
            // Any change to the size, the relative path or the UTC write time (to the second)
            // changes the hash, and with it the cache file name.
            ItemDescriptions item = new ItemDescriptions(fileInfo.Length, path, fileInfo.LastWriteTimeUtc.ToString("yyyy-MM-dd-HH:mm:ss"));
            switch (channel)
            {
                case Channel.R:
                    ChannelR = item;
                    break;
                case Channel.G:
                    ChannelG = item;
                    break;
                case Channel.B:
                    ChannelB = item;
                    break;
                case Channel.RGB:
                    ChannelR = ChannelG = ChannelB = item;
                    break;
            }
        }
        /// <summary>
        /// Gets the cached texture filename.
        /// </summary>
        /// <returns>The cache name.</returns>
        public string GetCacheName()
        {
            // A hash of 12345 gives 12345.cache; a negative hash keeps its minus sign.
            return string.Format("{0}.cache", GetHashCodeLong());
        }
    }

    class CacheValue
    {
        public string filename;
        /// <summary>
        /// True for files read or written this session; Clear deletes the rest.
        /// </summary>
        public bool IsUsed;
        public CacheValue(string file, bool used)
        {
            filename = file;
            IsUsed = used;
        }
    }

    static List<CacheValue> CachedValues = new List<CacheValue>();
    static Dictionary<Key, Texture2D> CachedTextures = new Dictionary<Key, Texture2D>();

    public static void Initialize()
    {
        VerifyCacheFolder();
        CachedValues = new List<CacheValue>();
        CachedTextures = new Dictionary<Key, Texture2D>();
        // Files present at start are listed as unused until Get reads them.
        string[] filenames = System.IO.Directory.GetFiles("gamedata/cache/", "*.cache", System.IO.SearchOption.TopDirectoryOnly);
        for (int i = 0; i < filenames.Length; i++)
            CachedValues.Add(new CacheValue(System.IO.Path.GetFileName(filenames[i]), false));
    }
    public static void Clear()
    {
        if (CachedValues != null)
        {
            for (int i = 0; i < CachedValues.Count; i++)
            {
                CacheValue value = CachedValues[i];
                // Files neither read nor written this session are deleted from disk.
                if (!value.IsUsed)
                {
                    string path = GetFilePath(value.filename);
                    if (File.Exists(path))
                        File.Delete(path);
                }
            }
            // Both collections end up null, so Initialize must run before the cache is used again.
            CachedValues.Clear();
            CachedValues = null;
        }
        CachedTextures.Clear();
        CachedTextures = null;
    }

    public static bool Contains(Key info)
    {
        // Checks only the disk, not the in-memory dictionary. Get opens the file without checking,
        // so callers can test with this first.
        return File.Exists(GetFilePath(info.GetCacheName()));
    }

    static void MarkRead(string filename)
    {
        // Names not in the list are ignored.
        for (int i = 0; i < CachedValues.Count; i++)
        {
            CacheValue value = CachedValues[i];
            if (string.Compare(filename, value.filename) == 0)
            {
                value.IsUsed = true;
                return;
            }
        }
    }

    /// <summary>
    /// Gives the byte size of the full mip chain, as LoadRawTextureData expects it. DXT1 uses half
    /// a byte per pixel and RGB24 three. A 4x4 DXT1 texture counts 16+16+16 = 48 pixels, which is
    /// 24 bytes; as RGB24 it counts 16+4+1 = 21 pixels, which is 63 bytes.
    /// </summary>
    static int TextureByteSize(int width, int height, bool DXT1)
    {
        int pixelSize = GetMipMapPixelCount( width,  height,  DXT1);
        if (DXT1)
        {
            //DXT1
            return pixelSize / 2;
        }
        else
        {
            //RGB24
            return pixelSize * 3;
        }
    }

    static int GetMipMapPixelCount(int width, int height, bool DXT1)
    {
        int pixelCount = 0;
        while (true)
        {
            // DXT1 stores whole 4x4 blocks, so each side counts at least 4 pixels.
            if (DXT1)
                pixelCount += Mathf.Max(4, width) * Mathf.Max(4, height);
            else
                pixelCount += width * height;

            // The chain stops once both sides reach 1; a side that reaches 1 first stays 1. For
            // 256x64 it goes down to 1x1, which is 9 levels.
            if (width == 1 && height == 1)
                break;

            width = Mathf.Max(1, width / 2);
            height = Mathf.Max(1, height / 2);
        }
        return pixelCount;
    }

    public static Texture2D Get(Key info, int w, int h, bool linear)
    {
        Texture2D texture;
        if (!CachedTextures.TryGetValue(info, out texture))
        {
            VerifyCacheFolder();
            string filename = info.GetCacheName();
            MarkRead(filename);

            // w and h must be the size the texture had when it was cached, since they alone size
            // the buffer.
            byte[] buffer = new byte[TextureByteSize(w, h, info.GetCompressed())];
            using (FileStream stream = File.OpenRead(GetFilePath(filename)))
            using (System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress))
            {
                int read = 0;
                // A single Read on GZipStream may return fewer bytes than asked for. The loop
                // keeps reading until the buffer is full or the stream ends; a short file leaves
                // the rest zero.
                while (read < buffer.Length)
                {
                    int count = zip.Read(buffer, read, buffer.Length - read);
                    if (count <= 0)
                        break;
                    read += count;
                }
            }

            if (info.GetCompressed())
            {
                texture = new Texture2D(w, h, TextureFormat.DXT1, true, linear);
                texture.name = "DXT1 from cache";
            }
            else
            {
                texture = new Texture2D(w, h, TextureFormat.RGB24, true, linear);
                texture.name = "RGB24 from cache";
            }

            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 16;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.LoadRawTextureData(buffer);
            // Mip levels come from the file, so none are regenerated, and the texture is made
            // unreadable, which drops its CPU-side copy.
            texture.Apply(false, true);
            // Later calls with an equal key return this texture without touching the disk.
            CachedTextures.Add(info, texture);
        }
        return texture;
    }

    /// <summary>
    /// To be used for caching only!!!
    /// </summary>
    static Texture2D RemoveAlphaChannel(Texture2D texture)
    {
        byte[] inputData = texture.GetRawTextureData();
        int iters = texture.width * texture.height;
        // The buffer is sized for the whole RGB24 mip chain, but only the base level is filled;
        // Apply(true) then rebuilds the smaller levels.
        byte[] outputData = new byte[TextureByteSize(texture.width, texture.height, false)];
        for (int i = 0; i < iters; i++)
        {
            // ARGB32 stores each pixel as A, R, G, B, so starting at offset 1 copies R, G and B
            // and drops alpha.
            int inIndex = i * 4 + 1;
            int outIndex = i * 3;
            outputData[outIndex++] = inputData[inIndex++];
            outputData[outIndex++] = inputData[inIndex++];
            outputData[outIndex] = inputData[inIndex];
        }
        Texture2D reTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGB24, true, true);
        reTexture.name = "Alpha-Removed cache texture";
        reTexture.LoadRawTextureData(outputData);
        // The input texture is destroyed here, so callers must use the returned one.
        UnityEngine.Object.Destroy(texture);
        reTexture.Apply(true, false);
        return reTexture;
    }

    static void WriteTextureBytes(Texture2D texture, bool compress, string path)
    {
        if (texture.format == TextureFormat.ARGB32)
            texture = RemoveAlphaChannel(texture);

        if (compress)
            texture.Compress(true);

        using (FileStream stream = File.OpenWrite(path))
        using (System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress))
        {
            // Writes the raw bytes of every mip level, gzip-compressed; Get reads them back in the
            // same layout.
            byte[] buffer = texture.GetRawTextureData();
            zip.Write(buffer, 0, buffer.Length);
        }
        // The texture passed to Add is destroyed once written. Add does not store it in memory, so
        // the next Get reads it back from disk.
        UnityEngine.Object.Destroy(texture);
    }

    static string GetFilePath(string filename)
    {
        return "gamedata/cache/" + filename;
    }

    public static void Add(Texture2D texture, Key key)
    {
        VerifyCacheFolder();
        string filename = key.GetCacheName();
        WriteTextureBytes(texture, key.GetCompressed(), GetFilePath(filename));

        // Recorded as used so that Clear keeps the new file.
        CachedValues.Add(new CacheValue(filename, true));
    }

    static void VerifyCacheFolder()
    {
        // Both folders are relative to the working directory.
        if (!Directory.Exists("gamedata"))
            Directory.CreateDirectory("gamedata");

        if (!Directory.Exists(System.IO.Path.Combine("gamedata", "cache")))
            Directory.CreateDirectory(System.IO.Path.Combine("gamedata", "cache"));
    }
}
