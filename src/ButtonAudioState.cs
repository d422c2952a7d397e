/*
 * Plays the browse sound when an animator enters this state, but only while the game is focused.
 */
using UnityEngine;

public class ButtonAudioState : StateMachineBehaviour {
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (GameManager.IsFocused) {
			AudioManager.Play("buttonBrowse");
		}
	}
}
