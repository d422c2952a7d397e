/*
 * Remembers the cursor lock the game asked for, and CheckState puts it back whenever Unity's
 * actual lock state has drifted away from that request.
 */
using UnityEngine;

public static class CursorWrapper
{
	static CursorLockMode desiredState;

	public static bool IsLocked
	{
		// Reports the requested state, not the live Cursor.lockState.
		get { return desiredState != CursorLockMode.None; }
	}

	public static void SetLock(bool state)
	{
		if (state)
		{
			Lock();
		}
		else
		{
			Unlock();
		}
	}

	public static void Lock()
	{
		desiredState = Cursor.lockState = CursorLockMode.Locked;
	}

	public static void Unlock()
	{
		desiredState = Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
	}

    public static void CheckState()
	{
		if (Cursor.lockState != desiredState)
		{
			Cursor.lockState = desiredState;
		}
	}
}
