/*
 * Plays the honeymoon wave banner's start, boss and win cues. Each override stops when no sprite
 * is set, activates the object, re-enables the hit collider if present, and plays a Spine
 * animation and a sound effect. The player table and move-end callback are accepted but not used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.SocketIO;
using Belredor.Data;

namespace Belredor.Battle
{
	public class HoneymoonWaveController : BattleWaveController {
		private const int ANIMATION_WIN = 0;
		private const int ANIMATION_START = 1;

		public void Start () {

		}

		/// <summary>
		/// Start and boss cues share animation index 1 and differ only in their sound effect; win
		/// uses index 0.
		/// </summary>
		public override void PlayStart (Dictionary<int, Belredor.UnitySpine.SpineBattlePlayerSprite> playerSpineTable = null, Action onMoveEnd = null)
		{
			if (sprite == null) return;
			gameObject.SetActive(true);
			if (hitCollider != null) hitCollider.enabled = true;
			PlaySpineAnimationAt(ANIMATION_START, AnimationState.End);
			Sound.GetInstance().PlaySE(Sound.SE_ID.ID_21, -1);

		}
	
		public override void PlayBoss(Dictionary<int, Belredor.UnitySpine.SpineBattlePlayerSprite> playerSpineTable = null, Action onMoveEnd = null)
		{
			if (sprite == null) return;
			gameObject.SetActive(true);
			if (hitCollider != null) hitCollider.enabled = true;
			PlaySpineAnimationAt(ANIMATION_START, AnimationState.End);
			Sound.GetInstance().PlaySE(Sound.SE_ID.ID_25, -1);
		}
	
		public override void PlayWin()
		{
			if (sprite == null) return;
			gameObject.SetActive(true);
			PlaySpineAnimationAt(ANIMATION_WIN, AnimationState.End);
			if (hitCollider != null) hitCollider.enabled = true;
			Sound.GetInstance().PlaySE(Sound.SE_ID.ID_23, -1);
		}
	}
}
