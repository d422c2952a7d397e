/*
 * Plays the shared button click sound from an instance method, so it can be wired to a UI event on
 * a scene object.
 */
namespace ColonySurvival.Client.Scenes
{
	using Welremex;
	using Monitor = System.Threading.Monitor;
	using UnityEngine;
	
	public class AudioManagerWrapper : MonoBehaviour
	{
		public void PlayButton()
		{
			AudioManager.Play("buttonClick");
		}
	}
}
