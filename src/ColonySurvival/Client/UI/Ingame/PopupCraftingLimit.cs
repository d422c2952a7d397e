/*
 * Displays a server-supplied list of per-recipe limits for one kind of work, chosen by the static
 * DesiredType, and lets each row edit its limit. Opening through TrySetPopupState sets the header,
 * sends a request and moves the static State to WaitingForServer. The static ReceiveLimits parses
 * the reply into ReceivedLimits only in that state and moves State to WaitingForUI, and the next
 * Update rebuilds the rows and moves it to Active. DisableAll returns State to InActive and runs
 * when a new request starts, when rows are rebuilt and in OnDisable. Rows are pooled between
 * ActiveItems and InactiveItems instead of being destroyed.
 */
using System;
using System.Collections.Generic;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using Welremex;
using Welremex.UI.Localization;
using UnityEngine;

namespace ColonySurvival.Client.UI.Ingame
{
	public class PopupCraftingLimit : Popup
	{
		public override string GetPopupIdentifier()
		{
			return "CraftingLimits";
		}

		public override bool TrySetPopupState(bool state)
		{
			// Acts only on a real change of visibility. Every path of this method returns true, so
			// the popup never refuses a state request.
			if (base.gameObject.activeSelf != state)
			{
				base.gameObject.SetActive(state);
				if (state)
				{
					// Rows or state left from an earlier opening are recycled, and State is reset
					// to InActive before the new request goes out.
					if (PopupCraftingLimit.State != PopupCraftingLimit.EState.InActive)
					{
						this.DisableAll();
					}
					// Each case sets the header phrase and sends a message holding only the
					// request id for that work type. The reply comes back through ReceiveLimits.
					switch (PopupCraftingLimit.DesiredType)
					{
						case PopupCraftingLimit.EDesiredType.Crafting:
							this.HeaderText.SetPhrase("popup.limits.crafting");
							using (ByteBuilder byteBuilder = ByteBuilder.Get())
							{
								byteBuilder.Write((ushort)General.Networking.ServerMessageType.RequestCraftingLimits);
								ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
							}
							break;
						case PopupCraftingLimit.EDesiredType.Baking:
							this.HeaderText.SetPhrase("popup.limits.baking");
							using (ByteBuilder byteBuilder = ByteBuilder.Get())
							{
								byteBuilder.Write((ushort)General.Networking.ServerMessageType.RequestBakingLimits);
								ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
							}
							break;
						case PopupCraftingLimit.EDesiredType.Smelting:
							this.HeaderText.SetPhrase("popup.limits.smelting");
							using (ByteBuilder byteBuilder = ByteBuilder.Get())
							{
								byteBuilder.Write((ushort)General.Networking.ServerMessageType.RequestSmeltingLimits);
								ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
							}
							break;
						case PopupCraftingLimit.EDesiredType.Minting:
							this.HeaderText.SetPhrase("popup.limits.minting");
							using (ByteBuilder byteBuilder = ByteBuilder.Get())
							{
								byteBuilder.Write((ushort)General.Networking.ServerMessageType.RequestMintingLimits);
								ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
							}
							break;
						case PopupCraftingLimit.EDesiredType.Shopping:
							this.HeaderText.SetPhrase("popup.limits.shopping");
							using (ByteBuilder byteBuilder = ByteBuilder.Get())
							{
								byteBuilder.Write((ushort)General.Networking.ServerMessageType.RequestShoppingLimits);
								ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
							}
							break;
						case PopupCraftingLimit.EDesiredType.Grinding:
							this.HeaderText.SetPhrase("popup.limits.grinding");
							using (ByteBuilder byteBuilder = ByteBuilder.Get())
							{
								byteBuilder.Write((ushort)General.Networking.ServerMessageType.RequestGrindingLimits);
								ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
							}
							break;
						// Only an out-of-range DesiredType reaches here. Nothing is sent and State
						// is not moved to WaitingForServer, so no reply is accepted and Update
						// never fills the list.
						default:
							return true;
					}
					// Arms ReceiveLimits; a reply that arrives in any other state is dropped.
					PopupCraftingLimit.State = PopupCraftingLimit.EState.WaitingForServer;
				}
			}
			return true;
		}

		[SerializeField]
		private void Update()
		{
			// Rows are built here, one frame after the static ReceiveLimits stores the data,
			// because ReceiveLimits has no instance to build them on.
			if (PopupCraftingLimit.State == PopupCraftingLimit.EState.WaitingForUI)
			{
				// DisableAll also sets State to InActive, and the assignment below replaces that
				// with Active, so the rows are built only once per reply.
				this.DisableAll();
				for (int i = 0; i < PopupCraftingLimit.ReceivedLimits.Count; i++)
				{
					PopupCraftingLimit.Limit limit = PopupCraftingLimit.ReceivedLimits[i];
					this.GetItem().SetGUI(limit);
				}
				PopupCraftingLimit.State = PopupCraftingLimit.EState.Active;
				base.gameObject.SetActive(true);
			}
		}

		[SerializeField]
		private void OnDisable()
		{
			InventoryHover.ResetHover();
			this.DisableAll();
		}

		/// <summary>
		/// Reuses a pooled row when there is one, skipping entries whose Unity object was destroyed
		/// (they compare equal to null). Otherwise it instantiates ItemPrototype under
		/// ViewContentParent. Either way the row is active and tracked in ActiveItems.
		/// </summary>
		private PopupCraftingLimitItem GetItem()
		{
			while (this.InactiveItems.Count > 0)
			{
				PopupCraftingLimitItem item = this.InactiveItems.Pop();
				if (item != null)
				{
					item.gameObject.SetActive(true);
					this.ActiveItems.Add(item);
					return item;
				}
			}
			GameObject row = UnityEngine.Object.Instantiate<GameObject>(this.ItemPrototype, this.ViewContentParent);
			row.SetActive(true);
			PopupCraftingLimitItem component = row.GetComponent<PopupCraftingLimitItem>();
			this.ActiveItems.Add(component);
			return component;
		}

		/// <summary>
		/// Moves every active row, from the end of the list, into the inactive pool and drops
		/// destroyed ones. It also resets State, so running it while WaitingForServer, for example
		/// when the popup is disabled before the reply arrives, makes that later reply be ignored.
		/// </summary>
		private void DisableAll()
		{
			while (this.ActiveItems.Count > 0)
			{
				PopupCraftingLimitItem item = this.ActiveItems[this.ActiveItems.Count - 1];
				this.ActiveItems.RemoveAt(this.ActiveItems.Count - 1);
				if (item != null)
				{
					item.gameObject.SetActive(false);
					this.InactiveItems.Push(item);
				}
			}
			PopupCraftingLimit.State = PopupCraftingLimit.EState.InActive;
		}

		public void ClosePopup()
		{
			ManagementObject.ClosePopup();
		}

		/// <summary>
		/// Read only when the popup opens, so it must be set before TrySetPopupState(true).
		/// </summary>
		public static void SetDesiredType(PopupCraftingLimit.EDesiredType type)
		{
			PopupCraftingLimit.DesiredType = type;
		}

		/// <summary>
		/// Reply layout, with every count a signed 32-bit int: the number of limits, then for each
		/// limit a requirement count and that many InventoryItem records, a result count and that
		/// many records, and the limit value. Example: 1, 2, two records, 1, one record, 20 gives
		/// one Limit with two requirements, one result and limit 20. A count of zero or less leaves
		/// the list empty but still moves State on.
		/// </summary>
		public static void ReceiveLimits(ByteReader data)
		{
			if (PopupCraftingLimit.State == PopupCraftingLimit.EState.WaitingForServer)
			{
				PopupCraftingLimit.ReceivedLimits.Clear();
				int count = data.ReadS32();
				for (int i = 0; i < count; i++)
				{
					PopupCraftingLimit.Limit item = default(PopupCraftingLimit.Limit);
					int requirementCount = data.ReadS32();
					item.Requirements = new List<InventoryItem>();
					for (int j = 0; j < requirementCount; j++)
					{
						item.Requirements.Add(new InventoryItem(data));
					}
					int resultCount = data.ReadS32();
					item.Results = new List<InventoryItem>();
					for (int k = 0; k < resultCount; k++)
					{
						item.Results.Add(new InventoryItem(data));
					}
					item.limit = data.ReadS32();
					PopupCraftingLimit.ReceivedLimits.Add(item);
				}
				PopupCraftingLimit.State = PopupCraftingLimit.EState.WaitingForUI;
			}
		}

		[SerializeField]
		private LocalizedText HeaderText;

		[SerializeField]
		private GameObject ItemPrototype;

		[SerializeField]
		private Transform ViewContentParent;

		private readonly List<PopupCraftingLimitItem> ActiveItems = new List<PopupCraftingLimitItem>();

		private readonly Stack<PopupCraftingLimitItem> InactiveItems = new Stack<PopupCraftingLimitItem>();

		/// <summary>
		/// These are static, so the chosen type, the request state and the parsed limits live
		/// outside any one popup instance.
		/// </summary>
		private static PopupCraftingLimit.EDesiredType DesiredType = PopupCraftingLimit.EDesiredType.Crafting;

		private static PopupCraftingLimit.EState State = PopupCraftingLimit.EState.InActive;

		private static List<PopupCraftingLimit.Limit> ReceivedLimits = new List<PopupCraftingLimit.Limit>();

		public enum EDesiredType
		{
			Crafting,
			Smelting,
			Baking,
			Minting,
			Shopping,
			Grinding
		}

		/// <summary>
		/// Goes InActive, then WaitingForServer on open, WaitingForUI once a reply is parsed and
		/// Active once rows are built. DisableAll returns it to InActive.
		/// </summary>
		private enum EState
		{
			InActive,
			WaitingForServer,
			WaitingForUI,
			Active
		}

		/// <summary>
		/// One limit entry from the server. The text helpers and PopupCraftingLimitItem read only
		/// Results[0], so Results needs at least one entry.
		/// </summary>
		public struct Limit
		{
			public List<InventoryItem> Requirements;

			public List<InventoryItem> Results;

			public int limit;

			/// <summary>
			/// An amount of exactly 1 gives just the translated name. Any other amount, 0 included,
			/// is appended in parentheses, as in "name (4)".
			/// </summary>
			public string GetResultsText()
			{
				if (this.Results[0].Amount == 1)
				{
					return string.Format("{0}", Locale.GetTypeTranslation(this.Results[0].Type));
				}
				return string.Format("{0} ({1})", Locale.GetTypeTranslation(this.Results[0].Type), this.Results[0].Amount);
			}

			public string GetUsageText()
			{
				return Locale.GetTypeUse(this.Results[0].Type);
			}

			/// <summary>
			/// Builds the text from the last requirement backwards. The last one stands alone, the
			/// second to last is joined to it with the translated "and" phrase, and every earlier
			/// one is joined with a comma. Example: A×2, B×1, C×3 gives "C (3)", then "B and C
			/// (3)", then "A (2), B and C (3)", prefixed by the "needs" phrase. Only amounts above
			/// 1 are shown, and an empty list yields the prefix alone.
			/// </summary>
			public string GetRequirementsText()
			{
				string text = string.Empty;
				string translation = Locale.GetTranslation("popup.inventory.tooltip.and");
				for (int i = this.Requirements.Count - 1; i >= 0; i--)
				{
					if (string.IsNullOrEmpty(text))
					{
						if (this.Requirements[i].Amount > 1)
						{
							text = string.Format("{0} ({1})", Locale.GetTypeTranslation(this.Requirements[i].Type), this.Requirements[i].Amount);
						}
						else
						{
							text = Locale.GetTypeTranslation(this.Requirements[i].Type);
						}
					}
					else if (i == this.Requirements.Count - 2)
					{
						if (this.Requirements[i].Amount > 1)
						{
							text = string.Format("{0} ({1}) {2} {3}", new object[]
							{
								Locale.GetTypeTranslation(this.Requirements[i].Type),
								this.Requirements[i].Amount,
								translation,
								text
							});
						}
						else
						{
							text = string.Format("{0} {1} {2}", Locale.GetTypeTranslation(this.Requirements[i].Type), translation, text);
						}
					}
					else if (this.Requirements[i].Amount > 1)
					{
						text = string.Format("{0} ({1}), {2}", Locale.GetTypeTranslation(this.Requirements[i].Type), this.Requirements[i].Amount, text);
					}
					else
					{
						text = string.Format("{0}, {1}", Locale.GetTypeTranslation(this.Requirements[i].Type), text);
					}
				}
				return Locale.GetTranslation("popup.inventory.tooltip.needs") + text;
			}
		}
	}
}
