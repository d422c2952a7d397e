/*
 * Converts Unity's cursor lock mode and visibility into CursorState flags and back, writing each
 * Cursor property only when its flag differs from the current state.
 */
using UnityEngine;

namespace Welremex
{
	public static class CursorWrapper
	{
		public static CursorState State
		{
			get
			{
				// Each property contributes its own flag, so a locked and visible cursor yields
				// both Locked and Visible.
				return ((Cursor.lockState == CursorLockMode.Locked) ? CursorState.Locked : CursorState.None) | ((!Cursor.visible) ? CursorState.None : CursorState.Visible);
			}
		}

		public static void SetState(CursorState state)
		{
			CursorState current = CursorWrapper.State;
			// Only the Locked bit is compared, so a Confined cursor reads as unlocked, and a
			// request without Locked leaves it Confined.
			if ((current & CursorState.Locked) != (state & CursorState.Locked))
			{
				Cursor.lockState = (((state & CursorState.Locked) != 0) ? CursorLockMode.Locked : CursorLockMode.None);
			}
			if ((current & CursorState.Visible) != (state & CursorState.Visible))
			{
				Cursor.visible = ((state & CursorState.Visible) != 0);
			}
		}
	}
}
