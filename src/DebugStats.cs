/*
 * Drives an in-game debug overlay made of text lines for numeric stats and bar graphs for timings.
 * Any code can call the static setters: SetStat, IncrementStat, StartGraph and StopGraph. These
 * only record into static arrays and flags. Update runs once per frame while the overlay is
 * active. It measures the frame, samples network and memory counters, rewrites changed text lines,
 * and pushes one sample to each graph. While IsRunning is false the stat setters do nothing;
 * Start, Update and Toggle set that flag.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

public class DebugStats : MonoBehaviour {
    private static Font textFont;
    private static DebugStats instance;
    /// <summary>
    /// Sized at 13 per number line plus 63 per graph. With 8 numbers and 4 graphs that is 104 + 252
    /// = 356.
    /// </summary>
    private static int desiredHeight;

    public GameObject graphPrototype;

    public enum GraphType {
        FrameTime,
        UnityThread,
        Scripts,
        ChunkManager
    }

    public enum NumberType {
        ReceivedBytes,
        SendBytes,
        PositionX,
        PositionY,
        PositionZ,
        ChunkUpdatesQueued,
        DayTime,
        MonoMemoryUsedMB
    }

    public DebugStats() {

    }

    static readonly Stopwatch frameTimer = new Stopwatch();
    /// <summary>
    /// Holds the raw Stopwatch ticks of the last frame. Update turns it into the FrameTime sample
    /// by dividing by 10000.0 and then by 33. For example, 330000 ticks gives 1.0, which is a
    /// full-height bar.
    /// </summary>
    public static long frameTicks = 10000L;
    static bool IsRunning = false;
    static bool IsInitialized = false;

    /// <summary>
    /// On the first call it searches under "InGameMenu", including inactive children. If nothing is
    /// found, the call does nothing. IsRunning follows the new active state.
    /// </summary>
    public static void Toggle() {
        if (instance == null) {
            instance = GameObject.Find("InGameMenu").GetComponentInChildren<DebugStats>(true);
        }

        if (instance != null) {
            instance.gameObject.SetActive(!instance.gameObject.activeSelf);
            IsRunning = instance.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// The arrays are sized from enum value counts, and enum values are used directly as indices.
    /// Enum members must therefore stay numbered 0 to n-1 with no gaps.
    /// </summary>
    static readonly int graphCount = Enum.GetValues(typeof(GraphType)).Length;
    static readonly Graph[] graphItems = new Graph[graphCount];
    static readonly bool[] graphUpdatable = new bool[graphCount];
    static readonly double[] graphValue = new double[graphCount];
    static readonly Stopwatch[] graphWatches = new Stopwatch[graphCount];

    static readonly int numberCount = Enum.GetValues(typeof(NumberType)).Length;
    static readonly Text[] numberItems = new Text[numberCount];
    static readonly bool[] numberValueChanged = new bool[numberCount];
    static readonly double[] numberValue = new double[numberCount];

    /// <summary>
    /// Builds one Text per NumberType, then a label and a clone of graphPrototype per GraphType. It
    /// then destroys the prototype, so this setup can only run once. IsInitialized gates whether
    /// StartGraph and StopGraph take effect.
    /// </summary>
    private void Start() {
        instance = this;
        textFont = Font.CreateDynamicFontFromOSFont("Arial", 14);

        desiredHeight = 0;
        desiredHeight += numberCount * 13;
        for (int a = 0; a < numberCount; a++) {
            GameObject item = new GameObject();
            item.transform.SetParent(this.transform);
            Text t = item.AddComponent<Text>();
            t.supportRichText = false;
            t.text = string.Format("{0} = {1}", (NumberType)a, 0);
            t.font = textFont;
            numberItems[a] = t;
        }

        desiredHeight += graphCount * 63;
        for (int a = 0; a < graphCount; a++) {
            // A watch may already exist, because StartGraph and StopGraph create the watches
            // lazily, possibly before Start has run.
            if (graphWatches[a] == null) {
                graphWatches[a] = new Stopwatch();
            }
            GameObject item = new GameObject();
            item.transform.SetParent(this.transform);
            Text t = item.AddComponent<Text>();
            t.text = string.Format("Graph: {0}", (GraphType)a);
            t.font = textFont;
            GameObject graph = Instantiate<GameObject>(graphPrototype, this.transform);
            graph.SetActive(true);
            graphItems[a] = graph.GetComponent<Graph>();
        }
        Destroy(graphPrototype);
        IsInitialized = true;
        IsRunning = this.gameObject.activeSelf;
    }

    private void Update() {
        IsRunning = true;
        // frameTimer is restarted at the end of each Update, so the time stopped here spans one
        // whole frame.
        frameTimer.Stop();
        frameTicks = frameTimer.ElapsedTicks;
        SetStat(NumberType.ReceivedBytes, General.Networking.Statistics.NetworkStatistics.BytesReceived);
        SetStat(NumberType.SendBytes, General.Networking.Statistics.NetworkStatistics.BytesSent);
        SetStat(NumberType.MonoMemoryUsedMB, GC.GetTotalMemory(false) / 1048576.0);

        SetStat(GraphType.FrameTime, frameTicks / 10000.0 / 33);

        for (int a = 0; a < numberCount; a++) {
            if (numberValueChanged[a]) {
                numberItems[a].text = string.Format("{0} = {1}", (NumberType)a, numberValue[a]);
                numberValueChanged[a] = false;
            }
        }
        // If a changed value was set for this graph, that value is plotted. Otherwise the graph
        // plots the fraction of the frame its stopwatch ran. For example, 50000 watch ticks in a
        // 200000-tick frame gives 0.25.
        for (int a = 0; a < graphCount; a++) {
            if (graphUpdatable[a]) {
                graphItems[a].AddValue(graphValue[a]);
                graphUpdatable[a] = false;
            } else if (frameTicks > 0) {
                Stopwatch watch = graphWatches[a];
                long watchTicks;
                // StartGraph and StopGraph lock the same watch, so this read-and-reset cannot
                // interleave with them. A watch that was running is restarted, so a timed section
                // that spans frames keeps counting into the next frame.
                lock (watch) {
                    bool restart = watch.IsRunning;
                    watch.Stop();
                    watchTicks = watch.ElapsedTicks;
                    watch.Reset();
                    if (restart) {
                        watch.Start();
                    }
                }
                graphItems[a].AddValue(watchTicks / (double)frameTicks);
            }
        }
        frameTimer.Reset();
        frameTimer.Start();
    }

    public static void SetStat(GraphType type, double value) {
        if (!IsRunning) {
            return;
        }
        int index = (int)type;
        // An unchanged value leaves the flag false. Update then plots the stopwatch fraction for
        // this graph instead.
        if (graphValue[index] != value) {
            graphUpdatable[index] = true;
            graphValue[index] = value;
        }
    }

    public static void StartGraph(GraphType type) {
        int index = (int)type;
        // The first call for any graph creates the watches for all graphs. Before Start sets
        // IsInitialized, the Start or Stop request itself is dropped.
        if (graphWatches[index] == null) {
            for (int a = 0; a < graphWatches.Length; a++) {
                graphWatches[a] = new Stopwatch();
            }
        }
        if (IsInitialized) {
            lock (graphWatches[index]) {
                graphWatches[index].Start();
            }
        }
    }

    public static void StopGraph(GraphType type) {
        int index = (int)type;
        if (graphWatches[index] == null) {
            for (int a = 0; a < graphWatches.Length; a++) {
                graphWatches[a] = new Stopwatch();
            }
        }
        if (IsInitialized) {
            lock (graphWatches[index]) {
                graphWatches[index].Stop();
            }
        }
    }

    public static void IncrementStat(NumberType type) {
        if (!IsRunning) {
            return;
        }
        int index = (int)type;
        // The count is not rounded and is never reset here; it grows from 0 for the life of the
        // program.
        numberValue[index]++;
        numberValueChanged[index] = true;
    }

    public static void SetStat(NumberType type, double value) {
        if (!IsRunning) {
            return;
        }
        int index = (int)type;
        // Rounding before the comparison means changes smaller than the second decimal do not
        // trigger a redraw. For example, 3.14159 and 3.1402 both become 3.14.
        value = Math.Round(value, 2, MidpointRounding.AwayFromZero);
        if (numberValue[index] != value) {
            numberValueChanged[index] = true;
            numberValue[index] = value;
        }
    }
}
