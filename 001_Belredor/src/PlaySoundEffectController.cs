/*
 * Plays the sound effect whose numeric ID is set in the Inspector.
 */
using UnityEngine;

public class PlaySoundEffectController : MonoBehaviour
{
	[SerializeField]
	private int playSeId;

	public void OnPlaySE() {
		Sound.GetInstance().PlaySE((Sound.SE_ID)playSeId, -1f);
	}
}
