using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Chat;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// Chat popup that shows received lines and hides itself after timeTillFade seconds without
	/// input or new text.
	/// </summary>
	public class ChatBox : Popup
	{
		const int height = 223; // The height of the chatbox
		const float timeTillFade = 6.0f; // Time till the chatbox fades

		static ChatBox _instance; // Instance
		Queue<GameObject> textsActive = new Queue<GameObject>(); // Currently active texts
		Stack<GameObject> textsInactive = new Stack<GameObject>(); // Unused text objects
		double activateTime; // Time the chatbox got activate, texts don't reset opaicty colors if this is set. Used for fading
		bool isTyping;
		int disabledFrame;

		[SerializeField]
		GameObject textPrototype; // Prototype object

		[SerializeField]
		UnityEngine.UI.VerticalLayoutGroup layoutGroup; // Layout group

		[SerializeField]
		RectTransform textParent; // Transform all child text UI is attached to

		[SerializeField]
		InputField inputField;

		public ChatBox()
		{

		}

		// Simple singleton
		static ChatBox Instance
		{
			get
			{
				if(_instance == null && InGameMenu.Instance != null)
					_instance = InGameMenu.Instance.GetComponentInChildren<ChatBox>(true);
				return _instance;
			}
		}
		public static bool IsTyping
		{
			get
			{
				if(Instance == null)
					return false;
				// Also reports typing on the frame the box closed, so the key that submitted or
				// closed chat is not handled again as game input that frame.
				return Instance.isTyping | Instance.disabledFrame == Time.frameCount;
			}
		}
		public bool ClosedRecently
		{
			get
			{
				return disabledFrame == Time.frameCount;
			}
		}

		// Setting text
		public static void AddText(Welremex.ByteReader data)
		{
			if(Instance != null)
			{
				// The type byte is read only to advance past it.
				data.ReadU8(); // Type
				Instance.InternalAddText(data.ReadString());
			}
		}
		public static void AddText(string text)
		{
			if(Instance != null)
				Instance.InternalAddText(text);
		}
		public static void SendText(string text)
		{
			// Handle commands
			if(Chat.Chat.TryIfCommand(text))
				return;
			
			// Post to server
			// Write packet
			using(Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
			{
				// Packet is the Chat message id followed by the text.
				builder.Write((ushort)General.Networking.ServerMessageType.Chat);
				builder.Write(text);
				ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
		}
		void InternalAddText(string text)
		{
			// Generat or grab new child text
			GameObject newText;
			// Reuses hidden lines before creating new ones.
			if(this.textsInactive.Count == 0)
				newText = GameObject.Instantiate(this.textPrototype, this.textParent);
			else
				newText = this.textsInactive.Pop();
			
			// Set text
			Text textComp = newText.GetComponent<Text>();
			textComp.text = text;
			
			// Set parenting
			newText.transform.SetAsLastSibling();
			
			// Make sure localscale is on 1.0
			newText.transform.localScale = Vector3.one;
			
			// Make sure enabled
			newText.SetActive(true);
			
			// Track
			this.textsActive.Enqueue(newText);
			
			// Reset time
			activateTime = Welremex.Time.SecondsSinceStartDouble;

			// Reactive if deactivated
			this.gameObject.SetActive(true);
		}

		public override string GetPopupIdentifier()
		{
			return "ChatBox";
		}
		public override bool TrySetPopupState(bool state)
		{
			// Returning early keeps the cursor lock and input focus unchanged when nothing
			// changes.
			if(state == this.gameObject.activeSelf)
				return true;
			
			this.gameObject.SetActive(state);
			this.inputField.interactable = state;

			// Set cursor
			GameManager.SetCursorLock(!state);

			this.isTyping = state;

			if(state)
				this.inputField.ActivateInputField();
			else
			{
				this.inputField.DeactivateInputField();
				// Recorded so IsTyping stays true for the rest of this frame.
				disabledFrame = Time.frameCount;
			}

			return true;
		}

		[SerializeField]
		void OnSubmit(string text)
		{
			// Empty submissions just close the input without sending.
			if(!string.IsNullOrEmpty(text))
			{
				SendText(text);
				// Restarts the fade timer so the box stays visible after sending.
				activateTime = Welremex.Time.SecondsSinceStartDouble;
			}

			this.inputField.text = string.Empty;
			this.isTyping = false;
			this.disabledFrame = Time.frameCount;
			this.inputField.interactable = false;

			GameManager.SetCursorLock(true);

			InGameMenu.Instance.TryClosePopups();
		}

		[SerializeField]
		void Update()
		{
			// Test sizes
			if(this.layoutGroup.preferredHeight > height)
			{
				GameObject oldText = textsActive.Dequeue();
				oldText.SetActive(false);
				this.textsInactive.Push(oldText);
			}
			
			// If we're typing remove fading
			if(isTyping)
				return;
			
			// Fade stuff
			double curSeconds = Welremex.Time.SecondsSinceStartDouble;
			// Hidden after 6 seconds since the last line or send; while typing this is skipped.
			if(curSeconds - activateTime >= timeTillFade)
			{
				this.gameObject.SetActive(false);
				disabledFrame = Time.frameCount;
				isTyping = false;
			}
		}
	}
}
