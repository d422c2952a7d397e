/*
 * Loads sound definitions from JSON files under gamedata/audio into named clip collections, then
 * plays them as pooled one-shot sources, as loops attached to objects, or as biome ambient loops.
 * Initialize parses each config and shares one AudioLoader per file path across collections; a
 * loader fills its collections only when the loading screen runs its queued work, so a collection
 * stays empty until then. Play picks a random clip, takes a source from a static queue and queues
 * it back after the clip length. The static Update pushes saved volume settings into the mixer
 * when their version changes and drives ambient fades. Start sets the static Instance that
 * GetGroup, Update and SetUnderWaterWeight read, and SetAmbientObject must run before SetBiomes
 * has any effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Collections;
using ColonySurvival.Client;
using Welremex.JSON;
using Welremex.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Mixer whose exposed float parameters (volumes, torch threshold, low-pass cutoff) are written
    /// by Update and SetUnderWaterWeight.
    /// </summary>
    [SerializeField] private AudioMixer mixerRoot;
    /// <summary>
    /// Mixer groups that GetGroup returns for the matching GroupType values.
    /// </summary>
    [SerializeField] private AudioMixerGroup groupMaster;
    [SerializeField] private AudioMixerGroup groupAmbientLoop;
    [SerializeField] private AudioMixerGroup groupEffects;
    [SerializeField] private AudioMixerGroup groupIngame;
    [SerializeField] private AudioMixerGroup groupMenu;
    [SerializeField] private AudioMixerGroup groupBlockEditing;
    [SerializeField] private AudioMixerGroup groupCombat;
    [SerializeField] private AudioMixerGroup groupBlockLoop;
    [SerializeField] private AudioMixerGroup groupWaterEffects;

    /// <summary>
    /// Parent of every ambient player's source; when it is null or destroyed, Update drops the
    /// ambient controller.
    /// </summary>
    private static GameObject ambientRoot;
    private static AudioManager Instance;
    
    /// <summary>
    /// Sources for one-shot playback; entries may be destroyed objects by the time they are
    /// dequeued, which GetSourceFromPool skips.
    /// </summary>
    private static readonly Queue<AudioSource> pooledSources = new Queue<AudioSource>();
    private static Transform pooledParent;
    private static AmbientAudioController ambientAudio;

    /// <summary>
    /// Starts at -1 so the first Update with an Instance applies the mixer settings, unless
    /// VolumeVersion is itself -1.
    /// </summary>
    private int appliedAudioSettingsVersion = -1;

    /// <summary>
    /// Keyed by clipCollectionName; a later file with the same name replaces the entry, while
    /// loaders still fill the replaced collection.
    /// </summary>
    private readonly static Dictionary<string, AudioCollection> clipCollections = new Dictionary<string, AudioCollection>();
    /// <summary>
    /// Maps (time, biome) to a collection name, where time is compared with DayTime values: 1 day,
    /// 2 night, 3 both; a repeated key keeps the last file's name.
    /// </summary>
    private readonly static Dictionary<KeyValuePair<int, string>, string> biomeClipMapping = new Dictionary<KeyValuePair<int, string>, string>();  

    /// <summary>
    /// Parsed from each entry's "audioGroup" value; GetGroup maps None to no mixer group and every
    /// other value to a serialized group.
    /// </summary>
    public enum GroupType
    {
        None,
        Master,
        Ingame,
        Effects,
        Menu,
        AmbientLoop,
        BlockEditing,
        Combat,
        BlockLoop,
        WaterEffects,
    }

    private void Start()
    {
        Instance = this;
    }

    /// <summary>
    /// A file that fails to deserialize is skipped; an exception while parsing is logged and ends
    /// that file, but the collection and entries already added stay registered.
    /// </summary>
    public static void Initialize()
    {
        // Local to one call, so a path listed by several files is loaded once per Initialize call.
        Dictionary<string, AudioLoader> pathToLoaders = new Dictionary<string, AudioLoader>();

        // Searches subfolders too, so configs can be nested at any depth.
        var files = Directory.GetFiles(Path.Combine(Environment.CurrentDirectory, "gamedata/audio/"), "*.json", SearchOption.AllDirectories);

        for (int i = 0; i < files.Length; i++)
        {
            // Each fileList path is resolved against the folder of the config that lists it.
            string fileRoot = Path.GetDirectoryName(files[i]);
            try
            {
                JSONNode root;
                if(!JSON.Deserialize(files[i], out root, true))
                    continue;

                AudioCollection collection = new AudioCollection();
                var collectionName = root["clipCollectionName"].GetAs<string>();

                // The collection is registered before its fileList is read, so a file with no
                // usable entries still yields a name that resolves to an empty collection.
                clipCollections[collectionName] = collection;

                JSONNode specialProperty;
                if (root.GetChild("ambientBiomes", out specialProperty))
                {
                    foreach(var val in specialProperty.LoopArray())
                    {
                        // For example an entry with time 1 and biome "b" adds the key (1, "b")
                        // pointing to this collection.
                        biomeClipMapping[new KeyValuePair<int, string>(val.GetAs<int>("time"), val.GetAs<string>("biome"))] = collectionName;
                    }
                }

                foreach (var element in root["fileList"].LoopArray())
                {
                    string path = Path.Combine(fileRoot, element["path"].GetAs<string>());
                    // Missing files are warned about and skipped, leaving the collection without
                    // that clip.
                    if (!File.Exists(path))
                    {
                        Welremex.Log.WriteWarning($"File: {path} does not exist");
                        continue;
                    }

                    AudioLoader loader;
                    // One loader per path, so a file listed by several collections is read once
                    // while each collection keeps its own wrapper settings.
                    if (!pathToLoaders.TryGetValue(path, out loader))
                    {
                        loader = new AudioLoader(path);
                        pathToLoaders[path] = loader;
                    }

                    // Defaults when a property is absent: volume 1, 3D on, no spread, Master
                    // group.
                    var wrapper = new ClipWrapper();
                    if (element.GetChild("volume", out specialProperty))
                    {
                        wrapper.Volume = specialProperty.GetAs<float>();
                    }
                    else
                    {
                        wrapper.Volume = 1f;
                    }

                    if (element.GetChild("isThreeD", out specialProperty))
                    {
                        wrapper.IsThreeD = specialProperty.GetAs<bool>();
                    }
                    else
                    {
                        wrapper.IsThreeD = true;
                    }

                    if (element.GetChild("shouldSpread", out specialProperty))
                    {
                        wrapper.ShouldSpread = specialProperty.GetAs<bool>();
                    }
                    else
                    {
                        wrapper.ShouldSpread = false;
                    }

                    if (element.GetChild("audioGroup", out specialProperty))
                    {
                        wrapper.Group = specialProperty.GetAs<GroupType>();
                    }
                    else
                    {
                        wrapper.Group = GroupType.Master;
                    }

                    // The wrapper has no clip yet; the loader adds a copy with the clip to this
                    // collection once loading finishes.
                    loader.AddTo(collection, wrapper);
                }
            }
            catch(Exception e)
            {
                Welremex.Log.WriteException("Exception in parsing audio config file [{0}]", e, files[i]);
            }
        }
    }

    public static void Update()
    {
        // Runs only when the saved VolumeVersion differs from the one last applied, so unchanged
        // settings cost one comparison per call.
        if (Instance != null && Instance.appliedAudioSettingsVersion != SavedVariables.Get.VolumeVersion)
        {
            Instance.mixerRoot.SetFloat("MasterVolume", SavedVariables.Get.MasterVolume);
            Instance.mixerRoot.SetFloat("EffectsVolume", SavedVariables.Get.EffectsVolume);
            Instance.mixerRoot.SetFloat("TorchVolume", SavedVariables.Get.TorchVolume);
            // The threshold sits 35 below the torch volume; for example a torch volume of -10
            // gives a threshold of -45.
            Instance.mixerRoot.SetFloat("TorchThreshold", SavedVariables.Get.TorchVolume - 35f);
            Instance.mixerRoot.SetFloat("AmbientVolume", SavedVariables.Get.AmbientVolume);
            Instance.mixerRoot.SetFloat("MenuVolume", SavedVariables.Get.MenuVolume);
            Instance.appliedAudioSettingsVersion = SavedVariables.Get.VolumeVersion;
        }

        // With no ambient root, the controller is dropped so SetBiomes does nothing until
        // SetAmbientObject creates a new one.
        if (ambientRoot == null)
        {
            ambientAudio = null;
            return;
        }

        ambientAudio?.UpdateVolumes();
    
    }

    public static void Play(Welremex.ByteReader data)
    {
        // Message layout: a position as three singles, then the collection name, read in that
        // order.
        Play(new Welremex.Vector3Double(data.ReadVector3Single()), data.ReadString());
    }

    public static void Play(Vector3 pos, string type)
    {
        Play(new Welremex.Vector3Double(pos), type);
    }

    public static void Play(string type)
    {
        Play(Welremex.Vector3Double.zero, type);
    }

    /// <summary>
    /// An unknown collection name is logged as an error and nothing plays; no exception is thrown.
    /// </summary>
    public static void Play(Welremex.Vector3Double pos, string clipCollection)
    {
        AudioCollection collection;
        if (clipCollections.TryGetValue(clipCollection, out collection))
        {
            Play(pos, collection);
        }
        else
        {
            Welremex.Log.WriteError($"Attempted to play audio type: {clipCollection}, but do not have such audio.");
        }
    }

    public static void SetAmbientObject(GameObject obj)
    {
        ambientRoot = obj;
        // The new controller builds its players from whatever clips the collections hold at this
        // moment.
        ambientAudio = new AmbientAudioController();
    }

    public static void SetBiomes(Welremex.ByteReader b)
    {
        ambientAudio?.ProcessMessage(b);
    }

    public static void SetUnderWaterWeight(float weight)
    {
        // Cutoff falls linearly with weight: 0 gives 22000, 0.5 gives 11000 and 1 gives 0.
        Instance.mixerRoot.SetFloat("IngameLowPassCutOff", 22000 * (1 - weight));
    }

    /// <summary>
    /// An empty collection gives no clip, which is logged and skipped like a null clip.
    /// </summary>
    private static void Play(Welremex.Vector3Double pos, AudioCollection collection)
    {
        var clip = collection.GetRandomClip();
        if (clip.Clip == null)
        {
            Welremex.Log.WriteWarning($"Tried to play null clip of group {clip.Group.ToString()}");
            return;
        }
        // Group, spatial blend and spread are set on every use, because a pooled source keeps the
        // settings of its last sound.
        AudioSource source = GetSource(clip.Group, clip.IsThreeD, clip.ShouldSpread);
        // Converts the world position into the floating-origin space the scene uses.
        source.transform.position = FloatingOrigin.RealToFake(pos);
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        source.maxDistance = 25f;
        source.minDistance = 2f;
        source.PlayOneShot(clip.Clip, clip.Volume);
        // The source goes back to the pool 0.1 seconds after the clip's length, so it is not
        // handed out while this sound still plays.
        ThreadManager.InvokeOnMainThread(() =>
        {
            ReturnSource(source);
        }, clip.Clip.length + 0.1f);
    }

    public static AudioSource Loop(string type, GameObject attachTo, float volume = 1f)
    {
        // Unlike Play, an unknown name throws KeyNotFoundException; the returned source is not
        // pooled and belongs to the caller.
        return clipCollections[type].AttachLoop(attachTo, volume);
    }

    /// <summary>
    /// A null group routes the source straight to the listener; undefined enum values throw.
    /// </summary>
    private static AudioMixerGroup GetGroup(GroupType group)
    {
        switch (group)
        {
            case GroupType.Master:
                return Instance.groupMaster;
            case GroupType.Ingame:
                return Instance.groupIngame;
            case GroupType.AmbientLoop:
                return Instance.groupAmbientLoop;
            case GroupType.Effects:
                return Instance.groupEffects;
            case GroupType.Menu:
                return Instance.groupMenu;
            case GroupType.BlockEditing:
                return Instance.groupBlockEditing;
            case GroupType.Combat:
                return Instance.groupCombat;
            case GroupType.BlockLoop:
                return Instance.groupBlockLoop;
            case GroupType.WaterEffects:
                return Instance.groupWaterEffects;
            case GroupType.None:
                return null;
            default:
                throw new ArgumentOutOfRangeException(nameof(@group), @group, "Unexpected enum type");
        }
    }

    /// <summary>
    /// Sources are queued without checks; GetSourceFromPool discards any that were destroyed
    /// meanwhile.
    /// </summary>
    private static void ReturnSource(AudioSource source)
    {
        pooledSources.Enqueue(source);
    }

    private static AudioSource GetSource(GroupType group, bool isThreeD, bool shouldSpread)
    {   
        var source = GetSourceFromPool();
        source.outputAudioMixerGroup = GetGroup(group);
        source.spatialBlend = isThreeD ? 1 : 0;
        source.spread = shouldSpread ? 180 : 0;
        return source;
    }

    /// <summary>
    /// Dequeues until a live source turns up, dropping destroyed ones; an empty queue yields a new
    /// source under a shared parent, which is created lazily and recreated if destroyed.
    /// </summary>
    private static AudioSource GetSourceFromPool()
    {
        AudioSource pooled;
        while (pooledSources.Count > 0)
        {
            pooled = pooledSources.Dequeue();
            if(pooled != null)
                return pooled;
        }
        //no more avaliable pooled sources
        var go = new GameObject();
        if (pooledParent == null)
            pooledParent = new GameObject().transform;
        go.transform.SetParent(pooledParent);

        pooled = go.AddComponent<AudioSource>();
        return pooled;
    }

    /// <summary>
    /// Copied by value, so each collection entry keeps its own settings; the default value has a
    /// null Clip.
    /// </summary>
    private struct ClipWrapper
    {
        public AudioClip Clip;
        public float Volume;
        public GroupType Group;
        public bool IsThreeD;
        public bool ShouldSpread;
    }

    /// <summary>
    /// Loads one audio file and hands the clip to every collection registered through AddTo before
    /// its queued loading work runs.
    /// </summary>
    private class AudioLoader
    {
        private readonly List<KeyValuePair<AudioCollection, ClipWrapper>> parentCollections = new List<KeyValuePair<AudioCollection, ClipWrapper>>();

        private WWW www;
        private AudioClip clip;
        private string path;

        public AudioLoader(string fullPath)
        {
            path = fullPath;
            // Builds a file URI from the absolute path.
            www = new WWW($"file://{new Uri(fullPath).AbsolutePath}");
            ColonySurvival.Client.Scenes.LoadingScreen.ManagementObject.AddToLoading(() =>
            {
                try
                {
                    Welremex.Log.Write("Loading AudioClip: " + path);
                    // Waits for the request by sleeping 1 ms per check.
                    while (!www.isDone)
                    {
                        Thread.Sleep(1);
                    }
                    clip = www.GetAudioClipCompressed();
                    clip.name = Path.GetFileName(path);

                    foreach (var pair in parentCollections)
                    {
                        var wrapper = pair.Value;
                        // The clip is set on a copy of the stored wrapper, and that copy is what
                        // each collection receives.
                        wrapper.Clip = clip;
                        pair.Key.AddClip(wrapper);
                    }
                }
                catch (Exception e)
                {
                    Welremex.Log.WriteException(e);
                }
                finally
                {
                    // The request is disposed whether or not the clip loaded.
                    www.Dispose();
                    www = null;
                }
            });
        }

        public void AddTo(AudioCollection collection, ClipWrapper wrapper)
        {
            parentCollections.Add(new KeyValuePair<AudioCollection, ClipWrapper>(collection, wrapper));
        }
    }

    private class AudioCollection
    {
        readonly List<ClipWrapper> clips;

        public AudioCollection()
        {
            // Starts with room for one clip.
            clips = new List<ClipWrapper>(1);
        }

        public void AddClip(ClipWrapper c)
        {
            clips.Add(c);
        }

        public ClipWrapper GetRandomClip()
        {
            // A collection whose clips have not loaded, or all failed, gives a wrapper without a
            // clip.
            if (clips.Count == 0)
                return default(ClipWrapper);
            // The upper bound is exclusive for ints, so 3 clips give an index of 0, 1 or 2.
            return clips[UnityEngine.Random.Range(0, clips.Count)];
        }

        /// <summary>
        /// Creates a new looping source at the local origin of attachTo on every call, with volume
        /// of clip volume times the argument, for example 0.5 × 0.8 = 0.4, starting at a random
        /// point of the clip.
        /// </summary>
        public AudioSource AttachLoop(GameObject attachTo, float volume = 1f)
        {
            var clip = GetRandomClip();


            AudioSource source;

            source = new GameObject().AddComponent<AudioSource>();
            source.transform.SetParent(attachTo.transform);
            source.transform.localPosition = Vector3.zero;

            source.outputAudioMixerGroup = GetGroup(clip.Group);
            source.spread = clip.ShouldSpread ? 180 : 0;
            source.spatialBlend = clip.IsThreeD ? 1 : 0;
            source.loop = true;
            source.volume = clip.Volume * volume;
            source.clip = clip.Clip;
            source.time = UnityEngine.Random.Range(0, clip.Clip.length);
            source.Play();
            return source;
        }
    }

    /// <summary>
    /// Values match the time numbers in the ambientBiomes config; DayAndNight is the fallback
    /// SetVolume tries.
    /// </summary>
    [Flags]
    private enum DayTime
    {
        Invalid = 0,
        Day = 0b01,
        Night = 0b10,
        DayAndNight = 0b11
    }

    private class AmbientAudioController
    {
        private Dictionary<KeyValuePair<int, string>, AmbientAudioPlayer> playersDict = new Dictionary<KeyValuePair<int, string>, AmbientAudioPlayer>();
        private List<AmbientAudioPlayer> playersList = new List<AmbientAudioPlayer>();

        public AmbientAudioController()
        {
            // One player per mapping key, each using one randomly picked clip from its collection.
            foreach (var valuePair in biomeClipMapping)
            {
                RegisterClip(valuePair.Key.Key, valuePair.Key.Value, clipCollections[valuePair.Value].GetRandomClip());
            }
        }

        public void RegisterClip(int time, string biome, ClipWrapper clip)
        {
            AmbientAudioPlayer player;
            // A repeated (time, biome) key keeps the first player.
            if (!playersDict.TryGetValue(new KeyValuePair<int, string>(time, biome), out player))
            {
                player = new AmbientAudioPlayer($"Ambient{biome}{time}", clip);
                playersDict[new KeyValuePair<int, string>(time, biome)] = player;
                playersList.Add(player);
            }
        }

        /// <summary>
        /// Message layout: a day flag, a byte count, then that many biome names each with a volume;
        /// day maps to time 1 and night to 2, and every player not given a volume here fades toward
        /// 0.
        /// </summary>
        public void ProcessMessage(Welremex.ByteReader reader)
        {
            bool isDay = reader.ReadBool();
            int iterations = reader.ReadU8();
            for (int i = 0; i < iterations; i++)
            {
                SetVolume(isDay ? 1 : 2, reader.ReadString(), reader.ReadF32());
            }

            for (int i = 0; i < playersList.Count; i++)
            {
                playersList[i].CheckActive();
            }
        }

        public void UpdateVolumes()
        {
            for (int i = 0; i < playersList.Count; i++)
            {
                playersList[i].UpdateVolume();
            }
        }

        /// <summary>
        /// Tries the exact (time, biome) player first, then that biome's DayAndNight player; a
        /// biome with neither is ignored.
        /// </summary>
        private void SetVolume(int time, string biome, float volume)
        {
            AmbientAudioPlayer player;
            if (playersDict.TryGetValue(new KeyValuePair<int, string>(time, biome), out player))
            {
                player.DesiredVolume = volume;
            }
            else if (playersDict.TryGetValue(new KeyValuePair<int, string>((int) DayTime.DayAndNight, biome), out player))
            {
                player.DesiredVolume = volume;
            }
        }

        private class AmbientAudioPlayer
        {
            /// <summary>
            /// Gap under which the fade snaps to its target, also the target below which the source
            /// stops.
            /// </summary>
            private const float VOLUME_DIFF_TOLERANCE = 0.005f;
            private const float DELTA_TIME_MULTIPLIER_LERP = 0.5f;
            private const float VOLUME_MIN_CUTOFF = 0.005f;

            private AudioSource audioSource;
            private ClipWrapper clipWrapper;
            private float currentVolume;
            private float desiredVolume;

            public float DesiredVolume
            {
                private get { return desiredVolume; }
                set
                {
                    IsUpdated = true;
                    desiredVolume = value;
                }
            }

            /// <summary>
            /// Set by the DesiredVolume setter and cleared by CheckActive, marking players that got
            /// a volume since the last message.
            /// </summary>
            public bool IsUpdated { private get; set; }

            /// <summary>
            /// Current volume starts at 0 and the source starts only at the first UpdateVolume.
            /// </summary>
            public AmbientAudioPlayer(string name, ClipWrapper clipWrapper)
            {
                this.clipWrapper = clipWrapper;

                GameObject go = new GameObject(name);
                audioSource = go.AddComponent<AudioSource>();
                audioSource.transform.SetParent(ambientRoot.transform);
                audioSource.transform.localPosition = Vector3.zero;

                audioSource.outputAudioMixerGroup = GetGroup(clipWrapper.Group);
                audioSource.spread = clipWrapper.ShouldSpread ? 180 : 0;
                audioSource.spatialBlend = clipWrapper.IsThreeD ? 1 : 0;
                audioSource.loop = true;
                audioSource.clip = clipWrapper.Clip;
                // Starts at a random point of the clip.
                audioSource.time = UnityEngine.Random.Range(0, clipWrapper.Clip.length);
            }

            public void UpdateVolume()
            {
                // A stopped source is started again here, before the fade step runs.
                if (!audioSource.isPlaying)
                {
                    audioSource.Play();
                }

                // Within 0.005 of the target the volume snaps to it, and a target below 0.005
                // stops the source.
                if (Welremex.Math.Abs(desiredVolume - currentVolume) < VOLUME_DIFF_TOLERANCE)
                {
                    if (desiredVolume < VOLUME_MIN_CUTOFF)
                    {
                        currentVolume = 0f;
                        audioSource.volume = 0f;
                        audioSource.Stop();
                        return;
                    }

                    audioSource.volume = desiredVolume * clipWrapper.Volume;
                    return;
                }

                // Moves toward the target by a factor of 0.5 × deltaTime, about 0.0083 at 60
                // frames per second, so fades take many seconds.
                currentVolume = Welremex.Math.Lerp(currentVolume, desiredVolume, DELTA_TIME_MULTIPLIER_LERP * Time.deltaTime);
                audioSource.volume = currentVolume * clipWrapper.Volume;
            }

            /// <summary>
            /// A player not given a volume since the last check gets a target of 0, so biomes
            /// missing from a message fade out.
            /// </summary>
            public void CheckActive()
            {
                if (!IsUpdated)
                {
                    desiredVolume = 0f;
                }
                IsUpdated = false;
            }
        }
    }
}
