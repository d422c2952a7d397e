/*
 * Makes the TempObjects scene active when it starts, so GameObjects created at runtime are placed
 * in that scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ColonySurvival.Client.Scenes
{
    public class TempObjectsEnabler : MonoBehaviour
    {
        void Start()
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("TempObjects"));
        }
    }
}
