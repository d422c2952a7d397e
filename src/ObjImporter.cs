/*
 * Reads a Wavefront OBJ text file and turns its positions, texture coordinates and faces into flat
 * arrays for a Unity mesh. ImportFile makes one pass that collects v, vt and f records into lists.
 * It then expands every face corner into its own output vertex, so no vertex is shared and the
 * triangle list just counts upward from 0.
 */
using System.Collections.Generic;
using System.IO;
using Welremex;
using UnityEngine;

public static class ObjImporter
{
    public class ObjImporterResult
    {
        public Vector3[] verts;
        public Vector2[] uv;
        public int[] triangles;
    }

    /// <summary>
    /// Each face line must give three corners in v/vt form, vertex index first and texture index
    /// second. A corner such as 5/2 becomes the pair (5, 2). The prefix test runs before Trim, so
    /// lines with leading spaces, and any other record type, are skipped.
    /// </summary>
    public static ObjImporterResult ImportFile(string filePath)
    {
        List<Vector3> v = new List<Vector3>();
        List<Vector2> tex = new List<Vector2>();
        List<Welremex.Vector2Int> f = new List<Welremex.Vector2Int>();
        var contents = File.ReadAllText(filePath);
        using (StringReader reader = new StringReader(contents))
        {
            string line = reader.ReadLine();
            char[] splitIdentifier = { ' ' };
            while (line != null)
            {
                if (!(line.StartsWith("f ")) && !(line.StartsWith("v ")) && !(line.StartsWith("vt ")))
                {
                    line = reader.ReadLine();
                    continue;
                }

                line = line.Trim();
                // Capping the split at four parts keeps the prefix and the first three fields; any
                // text after the third space stays in the last part.
                string[] brokenString = line.Split(splitIdentifier, 4);

                switch (brokenString[0])
                {
                    case "v":
                    {
                        v.Add(new Vector3(brokenString[1].ChangeType<float>(), brokenString[2].ChangeType<float>(), brokenString[3].ChangeType<float>()));
                        break;
                    }
                    case "vt":
                    {
                        tex.Add(new Vector2(brokenString[1].ChangeType<float>(), brokenString[2].ChangeType<float>()));
                        break;
                    }
                    case "f":
                    {
                        string[] brokenFInfo = brokenString[1].Split('/');
                        f.Add(new Welremex.Vector2Int(brokenFInfo[0].ChangeType<int>(), brokenFInfo[1].ChangeType<int>()));

                        brokenFInfo = brokenString[2].Split('/');
                        f.Add(new Welremex.Vector2Int(brokenFInfo[0].ChangeType<int>(), brokenFInfo[1].ChangeType<int>()));

                        brokenFInfo = brokenString[3].Split('/');
                        f.Add(new Welremex.Vector2Int(brokenFInfo[0].ChangeType<int>(), brokenFInfo[1].ChangeType<int>()));
                        break;
                    }
                }

                line = reader.ReadLine();
            }
        }

        ObjImporterResult result = new ObjImporterResult();
        // All three arrays are sized by corner count, three per face, so a file with two faces
        // gives six vertices, six uvs and six indices.
        result.verts = new Vector3[f.Count];
        result.uv = new Vector2[f.Count];
        result.triangles = new int[f.Count];

        int i = 0;
        foreach (Welremex.Vector2Int t in f)
        {
            // OBJ indices start at 1, hence the minus one. For f 1/1 2/2 3/3 the first corner
            // takes v[0] and tex[0] and gets triangle index 0.
            result.verts[i] = v[t.x - 1];
            result.uv[i] = tex[t.y - 1];
            result.triangles[i] = i;
            i++;
        }

        return result;
    }
}
