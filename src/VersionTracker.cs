/*
 * Upgrades a JSON file in steps, from the version stored in it to a target version. Updaters are
 * registered by source version into a static dictionary. CheckVersion reads the file's version and
 * RunUpdater follows the chain, appending a log string for each step to the file's logs array and
 * passing that array to each update action. The target version is then stored and the file saved
 * whenever the stored and target versions differ. The registry is cleared at the end of every
 * CheckVersion, so updaters must be registered again before the next call.
 */
using Welremex.JSON;
using System;
using System.Collections.Generic;

public static class VersionTracker
{
    /// <summary>
    /// Ensures all updaters are run to get the file as new as possible
    /// </summary>
    /// <param name="file"></param>
    /// <param name="currentVersion"></param>
    public static void CheckVersion(string file, Version currentVersion)
    {
        JSONNode root;
        JSONNode loadedVersion;
        Version version = new Version(0, 0, 0);
        if(Welremex.JSON.JSON.Deserialize(file, out root, false))
        {
            if(root.GetChild("version", out loadedVersion))
            {
                version = new Version(loadedVersion);
            }
        }
        // no version found, we add a 'fake' version layer
        if(version == new Version(0, 0, 0))
        {
            root = new JSONNode(NodeType.Object);
            root.SetChild("logs", new JSONNode(NodeType.Array));
        }

        if(RunUpdater(root["logs"], version, currentVersion))
        {
            root.SetChild("version", currentVersion.ToJSON());
            Welremex.JSON.JSON.Serialize(file, root);
        }
        versionUpdaters.Clear();
    }

    private static bool RunUpdater(JSONNode logFile, Version previous, Version currentVersion)
    {
        bool requiresSave = false;
        // Going backwards logs one entry and returns true, so the file is saved with the lower
        // target version.
        if(currentVersion < previous)
        {
            logFile.Add(new JSONNode(NodeType.Object).SetAs<string>(string.Format("Went backwards with updates; not supported! Version was {0}, now {1}", previous, currentVersion)));
            return true;
        }
        // Example: with updaters 1.0.0→1.1.0 and 1.1.0→2.0.0, stored version 1.0.0 and target
        // 2.0.0, both actions run, two entries are logged and previous ends at 2.0.0.
        while(previous != currentVersion)
        {
            // This is set before the lookup, so a gap in the chain still returns true.
            // CheckVersion then writes the target version even though the later steps never ran.
            requiresSave = true;
            VersionUpdater update;
            if(versionUpdaters.TryGetValue(previous, out update))
            {
                logFile.Add(new JSONNode(NodeType.Object).SetAs<string>(string.Format("Running updater from {0} to {1}. Want to go to {2}", update.SourceVersion, update.GoalVersions, currentVersion)));

                // A null action is allowed; the version still advances to the goal.
                if(update.Update != null)
                {
                    update.Update(logFile);
                }

                previous = update.GoalVersions;
            }
            else
            {
                logFile.Add(new JSONNode(NodeType.Object).SetAs<string>(string.Format("No updater to go from {0} to {1}", previous, currentVersion)));
                return requiresSave;
            }
        }
        return requiresSave;
    }

    /// <summary>
    /// Register an <see cref="Action"/> to go from <paramref name="source"/> to <paramref name="result"/>
    /// </summary>
    /// <param name="source"></param>
    /// <param name="result"></param>
    /// <param name="update"></param>
    public static void RegisterUpdater(Version source, Version result, Action<JSONNode> update)
    {
        // There is one updater per source version. A second registration replaces the first only
        // if its goal is strictly higher, so 1.0.0→1.2.0 replaces 1.0.0→1.1.0 but not the reverse.
        VersionUpdater existing;
        if(versionUpdaters.TryGetValue(source, out existing))
        {
            if(result > existing.GoalVersions)
            {
                existing.GoalVersions = result;
                existing.Update = update;
            }
        }
        else
        {
            existing.SourceVersion = source;
            existing.GoalVersions = result;
            existing.Update = update;
        }
        // VersionUpdater is a struct, so existing is a copy and must be stored back for the
        // changes to take effect.
        versionUpdaters[source] = existing;
    }
    private static Dictionary<Version, VersionUpdater> versionUpdaters = new Dictionary<Version, VersionUpdater>();

    /// <summary>
    /// Holds a version number
    /// </summary>
    public struct Version : IEquatable<Version>
    {
        public int Major;
        public int Minor;
        public int Build;

        public Version(int major, int minor, int build)
        {
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
        }

        /// <summary>
        /// Reads the same Major, Minor and Build keys that ToJSON writes.
        /// </summary>
        public Version(JSONNode node)
        {
            this.Major = node.GetAs<int>("Major");
            this.Minor = node.GetAs<int>("Minor");
            this.Build = node.GetAs<int>("Build");
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", Major, Minor, Build);
        }

        /// <summary>
        /// Get self in JSON form
        /// </summary>
        /// <returns></returns>
        public JSONNode ToJSON()
        {
            return new JSONNode(NodeType.Object).SetAs<int>("Major", Major).SetAs<int>("Minor", Minor).SetAs<int>("Build", Build);
        }

        public static bool operator ==(Version a, Version b)
        {
            return a.Major == b.Major && a.Minor == b.Minor && a.Build == b.Build;
        }

        public static bool operator !=(Version a, Version b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Comparator between two versions.
        /// <para>returns true if ( a.Major > b.Major OR ( a.Major == b.Major AND a.Minor > b.Minor ) OR ( a.Major == b.Major AND a.Minor == b.Minor AND a.Build > b.Build ) )</para>
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator >(Version a, Version b)
        {
            if(a.Major > b.Major)
            {
                return true;
            }
            else if(a.Major < b.Major)
            {
                return false;
            }
            else if(a.Minor > b.Minor)
            {
                return true;
            }
            else if(a.Minor < b.Minor)
            {
                return false;
            }
            else if(a.Build > b.Build)
            {
                return true;
            }
            return false;
        }

        public static bool operator <(Version a, Version b)
        {
            // Defined through == and >, so ordering compares Major, then Minor, then Build.
            return a != b && !(a > b);
        }

        public override bool Equals(object obj)
        {
            return obj is Version && Equals((Version)obj);
        }

        public bool Equals(Version v)
        {
            return this == v;
        }

        /// <summary>
        /// Uses only the three fields that == compares, so equal versions hash alike, which the
        /// Dictionary lookups by Version rely on.
        /// </summary>
        public override int GetHashCode()
        {
            return 402653189 * Major ^ 805306457 * Minor ^ 201326611 * Build;
        }
    }

    private struct VersionUpdater
    {
        public Version SourceVersion;
        public Version GoalVersions;
        public Action<JSONNode> Update;
    }
}
