/*
 * Starts a singleplayer game one step per frame. It shows a message, starts the client listening
 * with OnConnectionComplete as its callback, shows a second message, and then launches the server
 * process once. Each message step returns before the work that follows, so the text gets a frame
 * to be drawn.
 */
namespace Scenes.ConnectionScreen
{
	using Welremex;
	using Monitor = System.Threading.Monitor;
	using UnityEngine;
	using UnityEngine.UI;
	
	public class ConnectionScreenSingleplayer : MonoBehaviour
	{
		private void Update()
		{
			if (ConnectionScreenStatic.PendingConnectionType != ConnectionType.Singleplayer)
				return;
			if (!showedStartingListening)
			{
				SetProgress("Start listening for singeplayer server...");
				showedStartingListening = true;
				return;
			}
			if (!didStartingListening)
			{
				ClientWrapper.InitializeAsSinglePlayer(OnConnectionComplete);
				didStartingListening = true;
				return;
			}
			if (!showedStartingServer)
			{
				SetProgress("Starting up server...");
				showedStartingServer = true;
				return;
			}
			if (didStartingServer)
				return;
			// World settings go to the server as command-line arguments, and boolean values print
			// as True or False.
			GameManager.StartServer($"-batchmode -nographics -world={WorldGenerationSettings.GetWorldName()} -seed={WorldGenerationSettings.GetSeed()} -monsterson={WorldGenerationSettings.MonstersEnabled} -initialSettings={WorldGenerationSettings.InitialSettings} -monstersday={WorldGenerationSettings.MonstersDayTime} -monstersdouble={WorldGenerationSettings.MonstersDoubled}");
			didStartingServer = true;
		}

		private void SetProgress(string message)
		{
			progressText.text = message;
			Log.Write(message);
		}

		private void OnConnectionComplete()
		{
			progressText.text = "Connected, waiting for world data";
			ConnectionScreenStatic.OnConnectionComplete();
		}

		[SerializeField] private Text progressText;

		private bool showedStartingServer;
		private bool didStartingServer;
		private bool showedStartingListening;
		private bool didStartingListening;
	}
}
