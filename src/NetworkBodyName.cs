/*
 * Shows a player's name above a networked body. AttachTo clones a name prefab under the body, and
 * each frame the label turns toward the local player.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkBodyName : MonoBehaviour
{
    private static GameObject prefab;

    private void Update()
    {
        LookAtPlayer();
    }

    private void LookAtPlayer()
    {
        Vector3 localPosition = PlayerBody.PositionFake - transform.position;
        // Looks at the point mirrored away from the player, so the label's forward axis points
        // away from the player, the way world-space UI is read.
        transform.LookAt(transform.position - localPosition, Vector3.up);
    }

    public static void AttachTo(GameObject networkBody, string name)
    {
        if (prefab == null)
        {
            prefab = Resources.Load<GameObject>("NetworkBodyNamePrefab");
        }

        GameObject nameObject = Object.Instantiate(prefab);
        nameObject.GetComponentInChildren<Text>(true).text = name;
        nameObject.transform.SetParent(networkBody.transform);
        // Places the label 1.2 units above the body's origin in the body's local space.
        nameObject.transform.localPosition = new Vector3(0, 1.2f, 0);
    }
}
