/*
 * Binds object fields to values in a JSON settings file. The file constructor records the path and
 * an optional child key. ReloadSettings then loads the parsed tree through FileCache, points
 * activeNode at the child or the root, copies matching fields in by reflection and runs the
 * ReloadSettingsExtension hook. That constructor also registers the instance with
 * VariablesTracker, whose ReloadVariables empties FileCache and repeats the load for each helper
 * still alive. AutoSerialize goes the other way, writing the fields back through ToJSON.
 */
namespace General.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    using Welremex;
    using Welremex.JSON;

    public class VariablesHelper : IVariableTrackable
    {
        /// <summary>
        /// The four helper fields are marked NonAutoVariable so that a subclass tagged AutoVariable
        /// does not load or save them as settings.
        /// </summary>
        [NonAutoVariable]
        protected JSONNode rootSettingsNode;

        [NonAutoVariable]
        protected JSONNode subNode;

        [NonAutoVariable]
        protected string file;

        [NonAutoVariable]
        protected string subfile;

        public VariablesHelper(string file, string subfile = null)
        {
            this.file = file;
            this.subfile = subfile;
            ReloadSettings();

            // Only this constructor registers with VariablesTracker, so an instance made with the
            // parameterless one is not reloaded by ReloadVariables.
            VariablesTracker.Add(this);
        }

        public VariablesHelper()
        {
        }

        protected JSONNode activeNode
        {
            get
            {
                return subNode == null ? rootSettingsNode : subNode;
            }
        }

        /// <summary>
        /// A cached tree is reused without reading the file again. Helpers loading the same path
        /// therefore share one node object and see each other's SetAs changes until FileCache is
        /// cleared.
        /// </summary>
        public void LoadFile(string file, string subFile, bool errorIfNonExistent = true)
        {
            this.file = file;
            if(FileCache.TryGet(file, out rootSettingsNode))
            {
                SelectSubNode(subFile);
                return;
            }
            if(JSON.Deserialize(file, out rootSettingsNode, errorIfNonExistent))
            {
                FileCache.Add(file, rootSettingsNode);
                SelectSubNode(subFile);
            }
            else
            {
                if(errorIfNonExistent)
                {
                    Log.WriteException(new ArgumentOutOfRangeException("file", file, "file does not exist"));
                }
                return;
            }
        }

        private void SelectSubNode(string nodeName)
        {
            // A null name leaves subfile and subNode as they were, so a second LoadFile with no
            // child key keeps reading the earlier child.
            if(nodeName != null)
            {
                this.subfile = nodeName;
                this.subNode = rootSettingsNode[nodeName];
            }
        }
        #region getFromSetting

        /// <summary>
        /// Any failure, including a missing key or no loaded node, is logged and turns into
        /// default(T) instead of an exception.
        /// </summary>
        public T GetAs<T>(string name)
        {
            try
            {
                return activeNode[name].GetAs<T>();
            }
            catch(Exception)
            {
                Log.WriteError<string, string>("Failed to get variable [{0}] for file [{1}] of type single", name, file);
                return default(T);
            }
        }

        /// <summary>
        /// Unlike GetAs, a missing node or key only returns false; an exception thrown by the
        /// conversion itself is not caught here.
        /// </summary>
        public bool TryGetAs<T>(string name, out T result)
        {
            JSONNode node;
            if(activeNode != null && activeNode.GetChild(name, out node))
            {
                result = node.GetAs<T>();
                return true;
            }
            result = default(T);
            return false;
        }

        public T GetAsOrDefault<T>(string name, T def)
        {
            JSONNode node;
            if(activeNode != null && activeNode.GetChild(name, out node))
            {
                return node.GetAs<T>();
            }
            return def;
        }

        public void SetAs<T>(string name, T item)
        {
            activeNode.SetAs<T>(name, item);
        }
        #endregion
        #region updateValues

        public virtual void ReloadSettings()
        {

            // Order matters: LoadAutoVariables reads activeNode, so the file must be selected
            // first, and the hook runs last so it sees the freshly loaded fields.
            LoadFile(file, subfile);
            LoadAutoVariables(this);
            ReloadSettingsExtension();
        }

        public virtual void ReloadSettingsExtension()
        {
        }
        #endregion

        #region settingsFileReload
        public virtual void AutoSerialize()
        {
            // The fields go into this helper's own node, so the rest of the file is kept.
            if(rootSettingsNode == null)
                rootSettingsNode = new JSONNode(NodeType.Object);
            // A child key that was named but not found in the file is created as an empty object
            // under the root, so the fields land under that key rather than at the top level.
            if(subfile != null && subNode == null)
                rootSettingsNode.SetChild(subfile, subNode = new JSONNode(NodeType.Object));
            foreach(KeyValuePair<string, JSONNode> pair in ToJSON().LoopObject())
                activeNode.SetChild(pair.Key, pair.Value);
            JSON.Serialize(this.file, rootSettingsNode);
        }

        public JSONNode ToJSON()
        {
            JSONNode root = new JSONNode(NodeType.Object);
            // Gets the open generic SetAs definition from a delegate, so it can be closed over
            // each field's declared type at run time.
            MethodInfo setAs = ((Func<string, object, JSONNode>)root.SetAs<object>).Method.GetGenericMethodDefinition();
            bool hasClassAttribute = Attribute.GetCustomAttribute(GetType(), typeof(AutoVariable)) != null;
            object[] param = new object[2];

            foreach(FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                string name = field.Name;

                if(hasClassAttribute && Attribute.GetCustomAttribute(field, typeof(NonAutoVariable)) != null)
                    continue;
                AutoVariable fieldAttribute = (AutoVariable)Attribute.GetCustomAttribute(field, typeof(AutoVariable));
                if(!hasClassAttribute && fieldAttribute == null)
                    continue;

                param[0] = name;
                param[1] = field.GetValue(this);
                // Enum fields are converted with ChangeType<string> and written through
                // SetAs<string>, so they are stored as strings rather than as their field type.
                if(field.FieldType.IsEnum)
                {
                    param[1] = Extensions.ChangeType<string>(param[1]);
                    setAs.MakeGenericMethod(typeof(string)).Invoke(root, param);
                }
                else
                {
                    setAs.MakeGenericMethod(field.FieldType).Invoke(root, param);
                }
            }
            return root;
        }

        /// <summary>
        /// Fills target's fields from activeNode, and target can be any object, though log messages
        /// name this helper's file. Returns true only when at least one field fell back to its
        /// AutoVariable default.
        /// </summary>
        public bool LoadAutoVariables(object target, bool errorIfNonExistent = true)
        {
            bool result = false;
            MethodInfo getAs = typeof(JSONNode).GetMethod("GetAs", new Type[0]);
            MethodInfo convert = typeof(Extensions).GetMethod("ChangeType", new Type[] { typeof(object) });

            bool hasClassAttribute = Attribute.GetCustomAttribute(target.GetType(), typeof(AutoVariable)) != null;

            foreach(FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                string name = field.Name;
                string defaultValue = null;
                if(hasClassAttribute && Attribute.GetCustomAttribute(field, typeof(NonAutoVariable)) != null)
                    continue;
                AutoVariable fieldAttribute = (AutoVariable)Attribute.GetCustomAttribute(field, typeof(AutoVariable));
                // A field is included if it carries AutoVariable, or if its class carries
                // AutoVariable and the field lacks NonAutoVariable.
                if(fieldAttribute != null && fieldAttribute.defaultValue != null)
                    defaultValue = fieldAttribute.defaultValue;

                if(fieldAttribute == null && !hasClassAttribute)
                    continue;

                Type fieldType = field.FieldType;

                JSONNode fieldNode;
                // A value in the file wins over the attribute default. With neither, the field
                // keeps its current value and only a warning is logged.
                if(activeNode != null && activeNode.GetChild(name, out fieldNode))
                {
                    field.SetValue(target, getAs.MakeGenericMethod(fieldType).Invoke(fieldNode, null));
                }
                else if(defaultValue != null)
                {
                    result = true;
                    field.SetValue(target, convert.MakeGenericMethod(fieldType).Invoke(null, new object[] { defaultValue }));
                }
                else if(errorIfNonExistent)
                {
                    Log.WriteWarning<string, string, string>("Could not find autovariable named [{0}] in file [{1}]:[{2}]", name, this.file, this.subfile);
                }
            }
            return result;
        }
        #endregion

        public static void ReloadVariables()
        {
            Log.Write("Reloading variables...");
            VariablesTracker.ReloadVariables();
        }
    }

    /// <summary>
    /// Maps a file path to its parsed tree. Add replaces any entry for the path, and Clear forces
    /// the next load of each path to read from disk.
    /// </summary>
    static class FileCache
    {
        static readonly Dictionary<string, JSONNode> CachedSettings = new Dictionary<string, JSONNode>();

        public static bool TryGet(string file, out JSONNode node)
        {
            return CachedSettings.TryGetValue(file, out node);
        }

        public static void Add(string file, JSONNode node)
        {
            CachedSettings[file] = node;
        }

        public static void Clear()
        {
            CachedSettings.Clear();
        }
    }

    public static class VariablesTracker
    {
        /// <summary>
        /// Weak references let registered helpers be collected. Dead entries are pruned after the
        /// loop, since removing from a HashSet while enumerating it throws.
        /// </summary>
        static readonly HashSet<Welremex.WeakReference<IVariableTrackable>> AllVariables = new HashSet<Welremex.WeakReference<IVariableTrackable>>();

        public static void Add(IVariableTrackable loader)
        {
            if(loader != null)
                AllVariables.Add(new Welremex.WeakReference<IVariableTrackable>(loader));
        }

        public static void ReloadVariables()
        {
            // The cache is cleared first so that each ReloadSettings below rereads its file
            // instead of reusing the old tree.
            FileCache.Clear();
            foreach(Welremex.WeakReference<IVariableTrackable> reference in AllVariables)
            {
                IVariableTrackable trackable;
                if(reference.TryGetValue(out trackable))
                {
                    trackable.ReloadSettings();
                }
            }
            AllVariables.RemoveWhere(reference => !reference.IsAlive);
        }
    }

    /// <summary>
    /// On a class it selects every instance field. On a field it selects that field and may give a
    /// default string, which is converted with ChangeType when the key is missing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class AutoVariable : Attribute
    {
        public string defaultValue = null;
        public AutoVariable()
        {
        }
        public AutoVariable(string defaultValue)
        {
            this.defaultValue = defaultValue;
        }
    }

    /// <summary>
    /// Excludes a field only when its class carries AutoVariable; without that class attribute,
    /// untagged fields are already skipped.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class NonAutoVariable : Attribute
    {
        public NonAutoVariable()
        {
        }
    }
}
