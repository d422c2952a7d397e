/*
 * Spins a rigidbody wheel about its local x axis from arrow-key input and passes its clamped spin
 * rate to a material's _MotionAmount shader property each frame.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    private static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    public float acceleration;
    public Renderer motionVectorRenderer;
    Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // The shader value is this cap divided by itself: the spin is divided by the same 100 in
        // Update, so full spin maps to ±1 before clamping.
        m_Rigidbody.maxAngularVelocity = 100;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f* acceleration, 0f, 0f), ForceMode.Acceleration);
        else if (Input.GetKey(KeyCode.DownArrow))
            m_Rigidbody.AddRelativeTorque(new Vector3(+1f* acceleration, 0f, 0f), ForceMode.Acceleration);

        // Trace: an angular velocity x of -20 gives 0.2, and one of -50 gives 0.5, which the clamp
        // cuts to 0.25.
        float normalizedMotion = -m_Rigidbody.angularVelocity.x / 100f;

        if (motionVectorRenderer)
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(normalizedMotion, -0.25f, 0.25f)); // Cheap, user-facing normalization
    }
}
