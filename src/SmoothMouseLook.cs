/*
 * Drives a first-person camera from mouse input, or orbits a fixed point while focus mode is on.
 * Update accumulates mouse deltas into absolute yaw and pitch around a base orientation, clamps
 * them and rebuilds the local rotation each frame. The static toggles reach the single live
 * component through the instance field that Start sets.
 */
using General.Settings;
using UnityEngine;

public class SmoothMouseLook : MonoBehaviour
{
    /// <summary>
    /// Alternate sensitivity and smoothing, read from the "MouseLook" section of client.json, that
    /// are used instead of the saved settings while defaultSmoothness is off.
    /// </summary>
    [AutoVariable]
    public class Variables : VariablesHelper
    {
        public float SpecialSensitivityX, SpecialSensitivityY;
        public float SpecialSmoothingX, SpecialSmoothingY;
        
        public Variables() : base("gamedata/settings/client.json", "MouseLook") { }
    }
    
    private Variables variables = new Variables();

    /// <summary>
    /// A value of 360 leaves that axis unclamped. The default 176 on y limits pitch to ±88 degrees.
    /// </summary>
    public Vector2 clampInDegrees = new Vector2(360f, 176f);

    private bool defaultSmoothness = true;

    private Vector2 _mouseAbsolute;

    private Vector2 _smoothMouse;

    public bool lockCursor;

    public Vector2 targetDirection;

    private enum FocusState
    {
        Free,
        FixedPoint
    }

    private FocusState focusState;

    /// <summary>
    /// Stored in real coordinates and converted back each frame, so the point stays correct when
    /// the floating origin moves.
    /// </summary>
    private Welremex.Vector3Double focusPoint;

    private float focusDistance;

    public static void ToggleFocusPoint()
    {
        if (instance == null)
            return;
        if(instance.focusState == FocusState.FixedPoint)
        {
            instance.focusState = FocusState.Free;
            // Clearing the accumulated input and resetting the base direction to the current
            // angles lets mouse look resume from where the orbit left the camera, without a jump.
            instance._mouseAbsolute = Vector2.zero;
            instance._smoothMouse = Vector2.zero;
            instance.targetDirection = instance.transform.localEulerAngles;
        }
        else
        {
            VoxelPhysics.VoxelRayCastHit hit;
            // Focus mode starts only if the ray hits something within 300 units; if nothing is
            // hit, the state stays Free.
            if(PlayerBody.TryRaycast(VoxelPhysics.RayCastType.Voxels | VoxelPhysics.RayCastType.Unity | VoxelPhysics.RayCastType.HitWater, 300f, out hit))
            {
                instance.focusState = FocusState.FixedPoint;
                instance.focusPoint = FloatingOrigin.FakeToReal(PlayerBody.PositionFake + hit.distanceToHit * PlayerBody.Forward);
                instance.focusDistance = hit.distanceToHit;
            }
        }
    }

    public static void ToggleSpecialSmoothing()
    {
        if (instance == null)
            return;
        instance.defaultSmoothness = !instance.defaultSmoothness;
    }

    private static SmoothMouseLook instance;

    private void Start()
    {
        instance = this;
        CursorWrapper.Lock();
        targetDirection = transform.localRotation.eulerAngles;
        if (GetComponent<Rigidbody>())
        {
            GetComponent<Rigidbody>().freezeRotation = true;
        }
    }

    private void Update()
    {
        if (CursorWrapper.IsLocked)
        {
            if (focusState == FocusState.FixedPoint)
            {
                if (InputManager.GetKeyState(InputManager.KeyEntries.MoveForward))
                {
                    // Forward and back keys move the camera toward or away from the point at 5
                    // units per second.
                    focusDistance -= Time.deltaTime * 5f;
                }
                if (InputManager.GetKeyState(InputManager.KeyEntries.MoveBack))
                {
                    focusDistance += Time.deltaTime * 5f;
                }
                Vector3 p1 = FloatingOrigin.RealToFake(focusPoint);
                Vector3 p2 = transform.parent.position;
                Vector3 dif = p2 - p1;
                // The camera's parent is placed on the line from the focus point through its
                // current position, at focusDistance, so it keeps its direction from the point
                // while the distance changes.
                dif = dif.normalized * focusDistance;
                transform.parent.position = p1 + dif;
                transform.LookAt(p1);
                // Returning here skips mouse look entirely while orbiting.
                return;
            }
            Vector2 sens;
            Vector2 smoothing;
            bool smooth;
            if (defaultSmoothness)
            {
                var savedSettings = SavedVariables.Get;
                sens = new Vector2(savedSettings.MouseSensitivityX, savedSettings.MouseSensitivityY);
                smoothing = new Vector2(savedSettings.MouseSmoothingX, savedSettings.MouseSmoothingY);
                smooth = savedSettings.MouseSmoothingOn;
            }
            else
            {
                smooth = true;
                sens = new Vector2(variables.SpecialSensitivityX, variables.SpecialSensitivityY);
                smoothing = new Vector2(variables.SpecialSmoothingX, variables.SpecialSmoothingY);
            }
            Quaternion targetOrientation = Quaternion.Euler(targetDirection);
            var delta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));
            if (smooth)
            {
                delta = Vector2.Scale(delta, sens);
                // The lerp factor is deltaTime divided by smoothing. At 60 fps with smoothing 0.1
                // it is about 0.17, so each frame moves a sixth of the way toward the raw delta.
                // Mathf.Lerp clamps the factor at 1, so very small smoothing values stop
                // smoothing.
                _smoothMouse.x = Mathf.Lerp(_smoothMouse.x, delta.x, Time.deltaTime / smoothing.x);
                _smoothMouse.y = Mathf.Lerp(_smoothMouse.y, delta.y, Time.deltaTime / smoothing.y);
                _mouseAbsolute += _smoothMouse;
            }
            else
            {
                _mouseAbsolute += Vector2.Scale(delta, sens);
            }
            if (clampInDegrees.x < 360f)
            {
                _mouseAbsolute.x = Mathf.Clamp(_mouseAbsolute.x, -clampInDegrees.x * 0.5f, clampInDegrees.x * 0.5f);
            }
            if (clampInDegrees.y < 360f)
            {
                _mouseAbsolute.y = Mathf.Clamp(_mouseAbsolute.y, -clampInDegrees.y * 0.5f, clampInDegrees.y * 0.5f);
            }
            // Pitch turns about the base orientation's right axis, and yaw is then applied about
            // world up expressed in local space, so yaw stays horizontal whatever the pitch.
            var pitchRotation = Quaternion.AngleAxis(-_mouseAbsolute.y, targetOrientation * Vector3.right);
            transform.localRotation = pitchRotation * targetOrientation;
            var yawRotation = Quaternion.AngleAxis(_mouseAbsolute.x, transform.InverseTransformDirection(Vector3.up));
            transform.localRotation *= yawRotation;
        }
    }
}
