/*
 * One editable row of the limits popup. It shows the first result's icon, a slider and a text
 * field, and sends every user edit to the server as a SetCraftingLimit message carrying the result
 * type and the limit. The slider maps positions 0 to 50 onto counts through an exponential curve,
 * and 2000000000 is the no-limit value, shown as "Inf". isSelfChange is raised while code moves
 * the slider, so SetLimit(float) ignores that change and sends nothing.
 */
using System;
using Welremex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame
{
	public class PopupCraftingLimitItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public void SetGUI(PopupCraftingLimit.Limit limit)
		{
			this.limit = limit;
			Texture2D image;
			if (!ItemTypesClient.IconData.TryGetValue(ItemTypes.IndexLookup.GetName(limit.Results[0].Type), out image))
			{
				image = ItemTypesClient.IconError;
			}
			this.UsedImage.texture = image;
			this.SetSlider(limit.limit);
			this.SetText(limit.limit);
		}

		public void SetLimit(float amount)
		{
			if (!this.isSelfChange)
			{
				this.limit.limit = PopupCraftingLimitItem.SliderToValue(amount);
				this.SetText(this.limit.limit);
				this.ApplyLimit();
			}
		}

		/// <summary>
		/// Negative numbers become 0, and text starting with "inf" in any letter case sets the
		/// no-limit value. Anything else restores the field to the current limit without sending.
		/// </summary>
		public void SetLimit(string amount)
		{
			int value;
			if (int.TryParse(amount, out value))
			{
				if (value < 0)
				{
					value = 0;
				}
				this.SetSlider(value);
				this.SetText(value);
				this.limit.limit = value;
				this.ApplyLimit();
				return;
			}
			if (amount.ToLower().StartsWith("inf"))
			{
				this.SetSlider(2000000000);
				this.SetText(2000000000);
				this.limit.limit = 2000000000;
				this.ApplyLimit();
				return;
			}
			this.SetText(this.limit.limit);
		}

		private void ApplyLimit()
		{
			using (ByteBuilder byteBuilder = ByteBuilder.Get())
			{
				byteBuilder.Write((ushort)General.Networking.ServerMessageType.SetCraftingLimit);
				byteBuilder.Write(this.limit.Results[0].Type);
				byteBuilder.Write(this.limit.limit);
				ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
		}

		private void SetSlider(int amount)
		{
			this.isSelfChange = true;
			this.UsedSlider.value = PopupCraftingLimitItem.ValueToSlider(amount);
			this.isSelfChange = false;
		}

		private void SetText(int amount)
		{
			if (amount == 2000000000)
			{
				this.UsedInput.text = "Inf";
				return;
			}
			this.UsedInput.text = amount.ToString();
		}

		/// <summary>
		/// Positions below 0.01 give 0 and positions above 49.99 give no limit. In between,
		/// position 1 gives round(1.666·e^0.26 + 3.1) = 5 and position 49 gives 1111.
		/// </summary>
		private static int SliderToValue(float v)
		{
			if (v - 0.01f < 0f)
			{
				return 0;
			}
			if (v + 0.01f > SliderRange)
			{
				return 2000000000;
			}
			return Mathf.RoundToInt(1.666f * Mathf.Exp(0.13f * (v + 1f)) + 3.1f);
		}

		/// <summary>
		/// Finds the smallest whole slider position whose value reaches v. Example: 100 maps to 31,
		/// since position 30 gives 97 and 31 gives 110. Any finite value above 1111 stops at 50,
		/// the no-limit position, while the stored limit keeps the typed number.
		/// </summary>
		private static float ValueToSlider(int v)
		{
			if (v < 0)
			{
				return 0f;
			}
			if (v == 2000000000)
			{
				return SliderRange;
			}
			int step = 0;
			while (PopupCraftingLimitItem.SliderToValue(step) < v)
			{
				step++;
			}
			return step;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			InventoryHover.Set(this.limit);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			InventoryHover.ResetHover();
		}

		private const float SliderRange = 50f;

		[SerializeField]
		private RawImage UsedImage;

		[SerializeField]
		private Slider UsedSlider;

		[SerializeField]
		private InputField UsedInput;

		private PopupCraftingLimit.Limit limit;

		private bool isSelfChange;
	}
}
