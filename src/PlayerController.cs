/*
 * Turns movement requests into moves of the first-person body and drives the camera's
 * depth-of-field focus. The static methods reach the instance stored in Start and only set flags
 * in the shared inputs. Each Update fills in the camera directions, passes the inputs to body.Move
 * while the scene is in first person, and then clears them. Every static member does nothing, or
 * returns false, while no instance exists.
 */
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.UI.Ingame;
using Welremex;
using UnityEngine;
using UnityEngine.PostProcessing;

public class PlayerController : MonoBehaviour
{
    private static PlayerController instance;

    [SerializeField] private PlayerBody body;

    private PlayerBody.BodyInputs inputs;

    private PostProcessingBehaviour postBehaviour;

    /// <summary>
    /// Limits the Unity part of the focus raycast to the NPCRoughCollider layer.
    /// </summary>
    private int layerMask;

    private bool allowedToFly;

    private bool autoFocus = true;

    private float focusDistance = 1f;

    public static bool AllowsFlight
    {
        get
        {
            if (instance == null)
                return false;

            return instance.allowedToFly;
        }
        set
        {
            if (instance == null)
                return;

            instance.allowedToFly = value;
        }
    }

    private static bool CanMove => SceneManagerWrapper.GetStateFirstPerson() ==
                                   SceneStateIngame.FirstPerson;

    private void Start()
    {
        instance = this;
        postBehaviour = GetComponent<PostProcessingBehaviour>();
        layerMask = LayerMask.GetMask("NPCRoughCollider");
    }

    private void Update()
    {
        // Until a world exists nothing runs, not even inputs.Clear.
        if (Data.World == null)
            return;

        if (CanMove)
        {
            inputs.Forward = transform.forward;
            inputs.Right = transform.right;
            body.Move(inputs);

            DepthOfFieldModel depthOfField = postBehaviour.profile.depthOfField;
            if (depthOfField.enabled && autoFocus)
            {
                DepthOfFieldModel.Settings settings = depthOfField.settings;
                // 300 is both the ray length and the focus distance used when nothing is hit.
                float targetDepth = 300f;

                if (PlayerBody.TryRaycast(VoxelPhysics.RayCastType.Voxels |
                                          VoxelPhysics.RayCastType.Unity |
                                          VoxelPhysics.RayCastType.HitWater,
                                          300f,
                                          layerMask,
                                          out VoxelPhysics.VoxelRayCastHit hit))
                    targetDepth = hit.distanceToHit;

                // Focus moves slowly toward farther targets and quickly toward nearer ones.
                float lerpSpeed;
                if (targetDepth > focusDistance)
                    lerpSpeed = 4f;
                else
                    lerpSpeed = 64f;

                // lerpStep / (lerpStep + 1) keeps the blend factor between 0 and 1 for any frame
                // time. At 60 fps a far target gives 0.0167 * 4 = 0.067 and a factor of about
                // 0.063, so a focus of 1 aimed at 300 reaches about 20 that frame. A nearer target
                // gives a step of 1.07 and a factor of about 0.52.
                float lerpStep = UnityEngine.Time.deltaTime * lerpSpeed;
                focusDistance =
                    Mathf.Lerp(focusDistance,
                                   targetDepth,
                                   lerpStep / (lerpStep + 1f));
                // Settings is a struct copy, so it has to be assigned back through
                // depthOfField.settings before the change takes effect.
                settings.focusDistance = focusDistance;
                depthOfField.settings = settings;
            }
        }

        // Runs on every frame that has a world, also when CanMove is false, so callers must raise
        // the move flags again each frame.
        inputs.Clear();
    }

    public static void ToggleAutofocus()
    {
        if (instance != null)
            instance.autoFocus = !instance.autoFocus;
    }

    /// <summary>
    /// Turning flight off always works; turning it on needs AllowsFlight, and otherwise a chat hint
    /// is shown instead.
    /// </summary>
    public static void ToggleFly()
    {
        if (instance != null)
            if (instance.inputs.IsFlying)
                instance.inputs.IsFlying = false;
            else if (instance.allowedToFly)
                instance.inputs.IsFlying = true;
            else
                ChatBox.AddText("To enable flying, type /setflight true");
    }

    public static void ToggleTorch()
    {
        if (instance != null)
            instance.inputs.HasTorchLit = !instance.inputs.HasTorchLit;
    }

    public static void FlyDown()
    {
        if (instance != null)
            instance.inputs.ToMoveDown = true;
    }

    public static void FlyUp()
    {
        if (instance != null)
            instance.inputs.ToMoveUp = true;
    }

    public static void MoveLeft()
    {
        if (instance != null)
            instance.inputs.ToMoveLeft = true;
    }

    public static void MoveForward()
    {
        if (instance != null)
            instance.inputs.ToMoveForward = true;
    }

    public static void MoveRight()
    {
        if (instance != null)
            instance.inputs.ToMoveRight = true;
    }

    public static void MoveBack()
    {
        if (instance != null)
            instance.inputs.ToMoveBack = true;
    }

    /// <summary>
    /// Jump also raises ToMoveUp, the same flag that FlyUp sets.
    /// </summary>
    public static void Jump()
    {
        if (instance != null)
        {
            instance.inputs.ToMoveUp = true;
            instance.inputs.ToJump = true;
        }
    }
}
