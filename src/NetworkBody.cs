using System.Collections.Generic;
using Welremex;
using UnityEngine;
using Math = Welremex.Math;

/// <summary>
/// Another player's body, matched to packets by NetworkID and given a name tag once that name is
/// known.
/// </summary>
public class NetworkBody
{
    private enum AnimationState
    {
        Standing,
        Walking
    }

    private bool hasName;
    private BodyInterpolator extraPolator = new BodyInterpolator(0.16f);

    private static List<NetworkBody> BodyCollection = new List<NetworkBody>();
    /// <summary>
    /// Names survive Clear, which removes only bodies.
    /// </summary>
    private static Dictionary<NetworkID, string> Names = new Dictionary<NetworkID, string>();

    private static GameObject NetworkBodyPrefab;
    private static Material NetworkBodyMaterial;

    private readonly GameObject usedBody;
    private readonly NetworkID usedID;
    private readonly Animator usedAnimator;

    /// <summary>
    /// Constructor for when a body's packet is received and there is no body already existing with the received ID.
    /// </summary>
    /// <param name="position">This will be set as the body's position.</param>
    /// <param name="id">This will be set as the body's ID.</param>
    private NetworkBody(Vector3 position, NetworkID id, Quaternion rotation)
    {
        if (NetworkBodyPrefab == null)
        {
            NetworkBodyPrefab = Resources.Load<GameObject>("GenericBody");
        }
        if (NetworkBodyMaterial == null)
        {
            NetworkBodyMaterial = Materials.Get("Player");
        }

        GameObject newBody = Object.Instantiate(NetworkBodyPrefab, position, rotation);
        // Uses sharedMaterial, so all player bodies use one material object.
        newBody.GetComponentInChildren<SkinnedMeshRenderer>(true).sharedMaterial = NetworkBodyMaterial;

        this.usedAnimator = newBody.GetComponentInChildren<Animator>(true);
        this.usedAnimator.runtimeAnimatorController = NPC.NPCBody.GenericController;
        this.usedAnimator.enabled = true;

        usedID = id;
        usedBody = newBody;

        usedBody.transform.position = position;

        extraPolator.AddUpdate(new Vector3Double(position), rotation);
    }

    /// <summary>
    /// ApplyInterpolation returns the time since the last packet in units of 0.16 s. At 5 or more,
    /// which is 0.8 s without a packet, the body is destroyed.
    /// </summary>
    public static void AllExtraPolate()
    {
        int count = 0;

        double timeNow = Welremex.Time.SecondsSinceStartDouble;
        while (count < BodyCollection.Count)
        {
            NetworkBody body = BodyCollection[count];
            float offset = body.extraPolator.ApplyInterpolation(timeNow, body.usedBody.transform);

            if (offset < 5.0f)
            {
                // The index advances only when the body is kept, so RemoveAt never skips the next
                // entry.
                count++;
                continue;
            }

            UnityEngine.Object.Destroy(body.usedBody);
            BodyCollection.RemoveAt(count);
        }
    }

    /// <summary>
    /// Processes an incoming package of networkIDs and their set names.
    /// </summary>
    /// <param name="b">ByteReader that is created from the incoming package data.</param>
    public static void ProcessNames(ByteReader b)
    {
        // The payload is a sequence of ID and name pairs, read until the buffer ends.
        while (!b.AtEnd)
        {
            AddName(new NetworkID(b), b.ReadString());
        }
    }

    /// <summary>
    /// Adds or overwrites an existing entry for a networkID and set name.
    /// </summary>
    /// <param name="id">ID of the networked client.</param>
    /// <param name="name">Name of the networked client.</param>
    public static void AddName(NetworkID id, string name)
    {
        Names[id] = name;
    }

    /// <summary>
    /// Clears every networked client body and their Unity GameObject components.
    /// This is suggested to be called either when a server is closing or when switching to another world or server.
    /// </summary>
    public static void Clear()
    {
        foreach (NetworkBody body in BodyCollection)
        {
            Object.Destroy(body.usedBody);
        }
        BodyCollection.Clear();
    }

    /// <summary>
    /// Processes the incoming package, disassembles the networkID, and updates the body's positioning.
    /// </summary>
    /// <param name="data">ByteReader created from the incoming packet.</param>
    public static void UpdateBytes(ByteReader data)
    {
        Vector3 newPosition = data.ReadVector3Single();
        // Lifts the received position by 0.2. Rotation is only a yaw angle around the up axis.
        newPosition.y += 0.2f;
        Quaternion newRotation = Quaternion.Euler(0, data.ReadF32(), 0);
        NetworkID id = new NetworkID(data);

        for (int count = 0; count < BodyCollection.Count; count++)
        {
            NetworkBody body = BodyCollection[count];

            if (!body.usedID.Equals(id)) { continue; }

            // The tag is attached once, so a later name change does not reach an existing tag.
            if (!body.hasName && Names.ContainsKey(id))
            {
                body.hasName = true;
                NetworkBodyName.AttachTo(body.usedBody, Names[id]);
            }

            body.extraPolator.AddUpdate(new Vector3Double(newPosition), newRotation);

            // Players walk above 0.01 between samples, a tighter threshold than NPCs use.
            if (body.extraPolator.LastDifferenceMagnitude > 0.01f)
            {
                body.SetAnimation(AnimationState.Walking);
            }
            else
            {
                body.SetAnimation(AnimationState.Standing);
            }

        return;
        }

        // A new body is created without the name check, so its tag appears on its next packet at
        // the earliest.
        BodyCollection.Add(new NetworkBody(newPosition, id, newRotation));
    }

    /// <summary>
    /// Sets the animation of the network body.
    /// </summary>
    /// <param name="state">Which animation the body should be assigned with.</param>
    private void SetAnimation(AnimationState state)
    {
        int stateAsInt = (int)state;
        // Skips SetInteger when the state is already set.
        if (usedAnimator.GetInteger("AnimationState") != stateAsInt)
        {
            usedAnimator.SetInteger("AnimationState", stateAsInt);
        }
    }
}
