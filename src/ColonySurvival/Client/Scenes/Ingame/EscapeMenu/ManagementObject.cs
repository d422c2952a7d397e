/*
 * Runs the escape menu as a small state machine held in static fields. OnLoad moves it from
 * Unloaded to Base, and the Settings and Info buttons load those scenes additively on top while
 * hiding the main buttons. OnEscape, UnloadSubMenu or Clear unload them again. Awake stores the
 * scene's component so the static methods can reach its buttons, which they touch only while a
 * sub-menu is open.
 */
namespace ColonySurvival.Client.Scenes.Ingame.EscapeMenu
{
	using System;
	using Welremex;
	using Welremex.Helpers;
	using UnityEngine.SceneManagement;
	using Monitor = System.Threading.Monitor;
	using UnityEngine;
	
	public class ManagementObject : MonoBehaviour
	{
		public void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// An open sub-menu is unloaded first, which sets the state to Base, so the escape scene is
		/// unloaded in the same call; when the state is already Unloaded nothing happens.
		/// </summary>
		public static void Clear()
		{
			switch (state)
			{
				case EscapeMenuState.Settings:
				case EscapeMenuState.Info:
					UnloadSubMenu();
					break;
			}
			if (state != EscapeMenuState.Base)
				return;
			SceneManager.UnloadSceneAsync("Scenes/EscapeMenu");
			state = EscapeMenuState.Unloaded;
		}

		public static void UnloadSubMenu()
		{
			switch (state)
			{
				case EscapeMenuState.Settings:
					SceneManager.UnloadSceneAsync("Scenes/MainMenu/Settings");
					instance.buttonsParent.SetActive(true);
					state = EscapeMenuState.Base;
					break;
				case EscapeMenuState.Info:
					SceneManager.UnloadSceneAsync("Scenes/MainMenu/Info");
					instance.buttonsParent.SetActive(true);
					state = EscapeMenuState.Base;
					break;
			}
		}

		/// <summary>
		/// Returns false when the key press only closed the Settings or Info sub-menu, and true in
		/// Base or any other state, meaning the caller may go on and close the escape menu.
		/// </summary>
		public static Boolean OnEscape()
		{
			switch (state)
			{
				case EscapeMenuState.Base:
					return true;
				case EscapeMenuState.Settings:
					SceneManager.UnloadSceneAsync("Scenes/MainMenu/Settings");
					instance.buttonsParent.SetActive(true);
					state = EscapeMenuState.Base;
					return false;
				case EscapeMenuState.Info:
					SceneManager.UnloadSceneAsync("Scenes/MainMenu/Info");
					instance.buttonsParent.SetActive(true);
					state = EscapeMenuState.Base;
					return false;
			}
			return true;
		}

		/// <summary>
		/// OnUnload undoes this: it locks the cursor again and sets Unloaded, which makes a later
		/// Clear do nothing.
		/// </summary>
		public static void OnLoad()
		{
			state = EscapeMenuState.Base;
			global::CursorWrapper.Unlock();
			Helper.ForceGarbageCollect();
		}

		public static void OnUnload()
		{
			state = EscapeMenuState.Unloaded;
			global::CursorWrapper.Lock();
			Helper.ForceGarbageCollect();
		}

		public void OnButtonSettings()
		{
			buttonsParent.SetActive(false);
			state = EscapeMenuState.Settings;
			SceneManager.LoadScene("Scenes/MainMenu/Settings", LoadSceneMode.Additive);
		}

		public void OnButtonInfo()
		{
			buttonsParent.SetActive(false);
			state = EscapeMenuState.Info;
			SceneManager.LoadScene("Scenes/MainMenu/Info", LoadSceneMode.Additive);
		}

		public void OnButtonReturnToGame()
		{
			SceneManagerWrapper.UnloadEscapeMenu();
		}

		public void OnButtonReturnToMainMenu()
		{
			GameManager.ReloadToMainMenu();
		}

		public void OnButtonQuitToDesktop()
		{
			General.Application.QueueKill();
		}

		[SerializeField] private GameObject buttonsParent;

		private static ManagementObject instance;
		private static EscapeMenuState  state = EscapeMenuState.Unloaded;
	}
}
