/*
 * Plays the two-phase draw presentation: ReadyToPlayAnimation takes the scene's result list,
 * SettingAnimation rolls a flash pattern and a character pattern from the highest rarity, fades in
 * and starts PlayTriggerAnimation. Each tap goes through OnOrbFlashTrigger and lights one orb via
 * OrbFlash, and the fifth tap releases PlayTriggerAnimation to play the flash, loop and end clips.
 * The end clip's End event, or a later tap, runs Co_OnEndTriggerAnimation, which swaps to the
 * result view, loads the item icons and starts PlayResultAnimation. That coroutine fades the
 * rotating flashes, optionally plays the fever clip, then fades to black and hands control back
 * through sceneGasha.EndDrawAnimation. Flags such as triggerEnd, resultStarted and allFlashFaded
 * are set by taps or Spine End callbacks and polled by the coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using Gui;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;

public class GashaDrawAnimation : MonoBehaviour
{
	private enum FlashPattern
	{
		AllWhite = 0,
		RandomRed = 1
	}

	private enum KitsunekoPattern
	{
		NoArrival = 0,
		NoJump = 1,
		NormalJump = 2,
		JumpAfterWait = 3
	}

	private enum BackgroundAnimationState
	{
		BeginWait = 0,
		Start = 1,
		TriggerWait = 2,
		Flash = 3,
		Loop = 4,
		End = 5
	}

	private const string GASHA_WAIT = "gasya_bg";

	private const string GASHA_START = "gasya_start";

	private const string GASHA_FLASH = "gasya_flash";

	private const string GASHA_LOOP = "gasya_bg_roop";

	private const string GASHA_SINGLE_END = "gasya_single_end";

	private const string GASHA_MULTI_END = "gasya_10ren_end";

	private const string ORB_RED_FLASH = "orb_red_flash";

	private const string ORB_RED_LOOP = "orb_red_roop";

	private const string ORB_WHITE_FLASH = "orb_white_flash";

	private const string ORB_WHITE_LOOP = "orb_white_roop";

	private const string KITSUNEKO_NO_JUMP = "kitsuneko_gasha_walk";

	private const string KITSUNEKO_JUMP = "kitsuneko_gasha_jump1";

	private const string KITSUNEKO_WAIT_JUMP = "kitsuneko_gasha_jump2";

	private const string TEXT_FIVE_TAP = "gasya_tap_animation";

	private const string TEXT_SKIP = "gasya_skip_animation";

	private const string RESULT_RED_LOOP = "red_roop";

	private const string RESULT_RED_FADE = "red_fade";

	private const string RESULT_WHITE_LOOP = "white_roop";

	private const string RESULT_WHITE_FADE = "white_fade";

	private const string RESULT_START_FEVER = "gasya_kakuhen";

	[HeaderAttribute("前半演出")]
	[SerializeField]
	private GameObject triggerAnimationObject;

	[SerializeField]
	private UIButton triggerObject;

	[SerializeField]
	private SkeletonAnimation backgroundAnimation;

	[SerializeField]
	private List<GashaDrawAnimationOrbController> orbAnimation;

	[SerializeField]
	private SkeletonAnimation kitsunekoAnimation;

	[SerializeField]
	private SkeletonAnimation actionSupportAnimation;

	[HeaderAttribute("後半演出")]
	[SerializeField]
	private GameObject resultAnimationObject;

	[SerializeField]
	private SkeletonAnimation startFeverAnimation;

	[HeaderAttribute("1連用リザルト")]
	[SerializeField]
	private GameObject singleResultObject;

	[SerializeField]
	private UITexture getGashaResultTexture_single;

	[SerializeField]
	private SkeletonAnimation rotateFlashAnimation_single;

	[SerializeField]
	private SkeletonAnimation newIconAnimation_single;

	[HeaderAttribute("10連用リザルト")]
	[SerializeField]
	private GameObject multiResultObject;

	[SerializeField]
	private List<UITexture> getGashaResultTexture_multi;

	[SerializeField]
	private List<SkeletonAnimation> rotateFlashAnimation_multi;

	[SerializeField]
	private List<SkeletonAnimation> newIconAnimation_multi;

	/// <summary>
	/// Per-tap thresholds for where red starts: entry i-1 belongs to tap i, and each tap gets its
	/// own roll in order, so the first tap that passes wins; tap 1's threshold of 0 never passes
	/// because GetRandom returns 1 to 100, and tap 2 passes on a roll of 1 to 5.
	/// </summary>
	private int[] redFlashProb = new int[5] { 0, 5, 50, 70, 10 };

	private SceneGasha sceneGasha;

	private List<GashaResultItem> resultList;

	/// <summary>
	/// One dictionary is reused for every icon load and is cleared first each time, because Add
	/// throws on a key that is already present.
	/// </summary>
	private IDictionary iconInfo = new Dictionary<string, object>();

	private FlashPattern flashPattern;

	private KitsunekoPattern kitsunekoPattern;

	/// <summary>
	/// Count of orb taps so far; after the increment it is the 1-based tap number, so orbAnimation
	/// is indexed with it minus one.
	/// </summary>
	private int triggeredCount;

	private int animationEndCount;

	/// <summary>
	/// Tap number (1 to 5) on which the orbs turn red; 0 means no tap passed its roll.
	/// </summary>
	private int redFlashTiming;

	private bool startFever;

	private bool triggerEnd;

	private bool resultStarted;

	private bool isMultiDrew;

	/// <summary>
	/// Set by the End callback of the last flash fade; PlayResultAnimation polls it before moving
	/// on.
	/// </summary>
	private bool allFlashFaded;

	private AnimationState.StartEndDelegate endDel;

	private AnimationState.EventDelegate eventDel;

	/// <summary>
	/// Entry point; sceneGasha.gashaResult must already hold the draw results, since the rest of
	/// the class reads only this list.
	/// </summary>
	public void ReadyToPlayAnimation(SceneGasha _scene)
	{
		sceneGasha = _scene;
		resultList = sceneGasha.gashaResult.gashaResultItem;
		triggerAnimationObject.SetActive(true);
		resultAnimationObject.SetActive(false);
		StartCoroutine(SettingAnimation());
	}

	private IEnumerator SettingAnimation()
	{
		// Taps stay off until the start clip ends, when the handler in PlayTriggerAnimation
		// enables them.
		triggerObject.isEnabled = false;
		// Starting at 1 means rarities of 1 or lower leave the maximum at 1.
		int maxRarity = 1;
		foreach (GashaResultItem data in resultList)
		{
			if (data.rarity > maxRarity)
			{
				maxRarity = data.rarity;
			}
		}
		isMultiDrew = resultList.Count > 1;
		backgroundAnimation.AnimationName = "gasya_bg";
		// A top rarity of 3 or lower always gives white orbs and no character.
		if (maxRarity <= 3)
		{
			flashPattern = FlashPattern.AllWhite;
			kitsunekoPattern = KitsunekoPattern.NoArrival;
		}
		else
		{
			// A roll of 1 to 50, a 50% chance, keeps all orbs white even for high rarity.
			int flashChecker = GetRandom();
			if (flashChecker <= 50)
			{
				flashPattern = FlashPattern.AllWhite;
			}
			else
			{
				flashPattern = FlashPattern.RandomRed;
				for (int i = 1; i <= 5; i++)
				{
					int redFlashChecker = GetRandom();
					if (redFlashChecker <= redFlashProb[i - 1])
					{
						redFlashTiming = i;
						break;
					}
				}
				// If no tap passed its roll, the red pattern falls back to all white.
				if (redFlashTiming == 0)
				{
					flashPattern = FlashPattern.AllWhite;
				}
			}
			// Rolls of 96 to 100, a 5% chance, mean the character does not appear.
			int arriveChecker = GetRandom();
			if (arriveChecker >= 96)
			{
				kitsunekoPattern = KitsunekoPattern.NoArrival;
			}
			else if (maxRarity == 4)
			{
				kitsunekoPattern = KitsunekoPattern.NoJump;
			}
			else
			{
				int kitsunekoAnimChecker = GetRandom();
				if (kitsunekoAnimChecker <= 5)
				{
					kitsunekoPattern = KitsunekoPattern.NoJump;
				}
				else if (kitsunekoAnimChecker >= 6 && kitsunekoAnimChecker <= 85)
				{
					kitsunekoPattern = KitsunekoPattern.NormalJump;
				}
				else
				{
					kitsunekoPattern = KitsunekoPattern.JumpAfterWait;
				}
			}
		}
		// The trigger phase starts only after the fade-in finishes.
		GameManager.PlayFade(GameManager.Fade.BlackIn, 0.3f, null);
		while (GameManager.IsPlayingFade())
		{
			yield return null;
		}
		StartCoroutine(PlayTriggerAnimation());
	}

	private int GetRandom()
	{
		// Random.Range with ints excludes the upper bound, giving 0 to 99; adding 1 gives 1 to
		// 100, so a threshold of n passes with an n% chance.
		return Random.Range(0, 100) + 1;
	}

	/// <summary>
	/// Adapts Spine's End callback signature to the coroutine.
	/// </summary>
	private void OnEndTriggerAnimation(AnimationState state, int trackIndex)
	{
		StartCoroutine(Co_OnEndTriggerAnimation());
	}

	private IEnumerator Co_OnEndTriggerAnimation()
	{
		// The skip tap and the end animation both lead here; only the first starts the result
		// phase.
		if (resultStarted)
		{
			yield break;
		}
		resultStarted = true;
		// Fading to white hides the swap from the trigger view to the result view.
		GameManager.PlayFade(GameManager.Fade.WhiteOut, 0.3f, null);
		while (GameManager.IsPlayingFade())
		{
			yield return null;
		}
		triggerAnimationObject.SetActive(false);
		resultAnimationObject.SetActive(true);
		if (isMultiDrew)
		{
			singleResultObject.SetActive(false);
			multiResultObject.SetActive(true);
		}
		else
		{
			multiResultObject.SetActive(false);
			singleResultObject.SetActive(true);
		}
		// The single branch reads only element 0; the multi branch indexes the three multi lists
		// with the result index, so each list needs at least as many entries as there are results.
		if (resultList.Count <= 1)
		{
			OmIconTextureAttach attach = getGashaResultTexture_single.GetComponent<OmIconTextureAttach>();
			if (attach != null)
			{
				iconInfo.Clear();
				iconInfo.Add("item_type", 1);
				iconInfo.Add("item_id", resultList[0].itemId);
				iconInfo.Add("mng_id", resultList[0].manageId);
				iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
				iconInfo.Add("avatar_category", resultList[0].equipmentType);
				iconInfo.Add("rarity", resultList[0].rarity);
				attach.Load(iconInfo);
			}
			rotateFlashAnimation_single.loop = true;
			// Rarity 4 or higher gets the red loop; PlayResultAnimation later maps this loop name
			// to the matching fade.
			rotateFlashAnimation_single.AnimationName = ((resultList[0].rarity >= 4) ? "red_roop" : "white_roop");
			// Any single result with the flag turns on the fever clip for the whole draw.
			if (resultList[0].isStartFever)
			{
				startFever = true;
			}
		}
		else
		{
			for (int i = 0; i < resultList.Count; i++)
			{
				OmIconTextureAttach attach2 = getGashaResultTexture_multi[i].GetComponent<OmIconTextureAttach>();
				if (attach2 != null)
				{
					iconInfo.Clear();
					iconInfo.Add("item_type", 1);
					iconInfo.Add("item_id", resultList[i].itemId);
					iconInfo.Add("mng_id", resultList[i].manageId);
					iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
					iconInfo.Add("avatar_category", resultList[i].equipmentType);
					iconInfo.Add("rarity", resultList[i].rarity);
					attach2.Load(iconInfo);
				}
				rotateFlashAnimation_multi[i].loop = true;
				rotateFlashAnimation_multi[i].AnimationName = ((resultList[i].rarity >= 4) ? "red_roop" : "white_roop");
				if (resultList[i].isStartFever)
				{
					startFever = true;
				}
			}
		}
		GameManager.PlayFade(GameManager.Fade.WhiteIn, 0.3f, null);
		while (GameManager.IsPlayingFade())
		{
			yield return null;
		}
		StartCoroutine(PlayResultAnimation());
	}

	/// <summary>
	/// Direct and Spine-callback entry points both fade to black and call EndDrawAnimation only
	/// once the fade completes.
	/// </summary>
	private void OnEndResultAnimation()
	{
		Co_OnEndResultAnimation();
	}

	private void OnEndResultAnimationDelegate(AnimationState state, int trackIndex)
	{
		Co_OnEndResultAnimation();
	}

	private void Co_OnEndResultAnimation()
	{
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.3f, delegate
		{
			sceneGasha.EndDrawAnimation();
		});
	}

	/// <summary>
	/// Button handler: taps one to five light orbs, and after the fifth, once triggerEnd is set, a
	/// tap skips to the result phase.
	/// </summary>
	public void OnOrbFlashTrigger()
	{
		if (!triggerEnd)
		{
			triggeredCount++;
			if (triggeredCount == 5)
			{
				// Disabling the button on the fifth tap blocks further taps until
				// PlayTriggerAnimation re-enables it as a skip button.
				triggerObject.isEnabled = false;
			}
			OrbFlash();
		}
		else
		{
			StartCoroutine(Co_OnEndTriggerAnimation());
		}
	}

	private IEnumerator PlayTriggerAnimation()
	{
		// When the start clip ends, taps are enabled and the support prompt is shown.
		AnimationState.StartEndDelegate endDel_Start = delegate
		{
			triggerObject.isEnabled = true;
			actionSupportAnimation.gameObject.SetActive(true);
		};
		// Keeping the sound handler in a field lets the later removals match it, since delegates
		// built from the same method and target compare equal.
		eventDel = GameManager.OnSpineEventSound;
		backgroundAnimation.AnimationName = "gasya_start";
		backgroundAnimation.state.End += endDel_Start;
		backgroundAnimation.state.Event += eventDel;
		// Waits here until OrbFlash sets triggerEnd on the fifth tap.
		while (!triggerEnd)
		{
			yield return null;
		}
		// The prompt switches to the skip text and the button comes back as a skip button.
		actionSupportAnimation.AnimationName = "gasya_skip_animation";
		triggerObject.isEnabled = true;
		backgroundAnimation.AnimationName = "gasya_flash";
		// When the flash clip ends, the background switches to its looping clip.
		AnimationState.StartEndDelegate endDel_flash = delegate
		{
			backgroundAnimation.loop = true;
			backgroundAnimation.AnimationName = "gasya_bg_roop";
		};
		backgroundAnimation.state.End += endDel_flash;
		// Removing before adding keeps at most one copy of the sound handler on this state's
		// Event.
		backgroundAnimation.state.Event -= eventDel;
		backgroundAnimation.state.Event += eventDel;
		// The loop runs 2.75 seconds when the character appears and 2 seconds otherwise before the
		// end clip.
		float waitTime = 0f;
		if (kitsunekoPattern != KitsunekoPattern.NoArrival)
		{
			waitTime = 2.75f;
			switch (kitsunekoPattern)
			{
			case KitsunekoPattern.NoJump:
				kitsunekoAnimation.AnimationName = "kitsuneko_gasha_walk";
				break;
			case KitsunekoPattern.NormalJump:
				kitsunekoAnimation.AnimationName = "kitsuneko_gasha_jump1";
				break;
			case KitsunekoPattern.JumpAfterWait:
				kitsunekoAnimation.AnimationName = "kitsuneko_gasha_jump2";
				break;
			default:
				kitsunekoAnimation.AnimationName = "kitsuneko_gasha_walk";
				break;
			}
			kitsunekoAnimation.state.Event += eventDel;
		}
		else
		{
			waitTime = 2f;
		}
		yield return new WaitForSeconds(waitTime);
		// Turning loop off lets the end clip play once so its End event fires.
		backgroundAnimation.loop = false;
		string endAnimName = string.Empty;
		if (isMultiDrew)
		{
			endAnimName = "gasya_10ren_end";
		}
		else
		{
			endAnimName = "gasya_single_end";
		}
		backgroundAnimation.AnimationName = endAnimName;
		// The end clip's End event starts the result phase unless a skip tap already did.
		AnimationState.StartEndDelegate endDel_end = OnEndTriggerAnimation;
		backgroundAnimation.state.End += endDel_end;
		backgroundAnimation.state.Event -= eventDel;
		backgroundAnimation.state.Event += eventDel;
	}

	private IEnumerator PlayResultAnimation()
	{
		// Flashes rotate for 1.5 seconds before they fade.
		yield return new WaitForSeconds(1.5f);
		if (singleResultObject.activeSelf)
		{
			rotateFlashAnimation_single.loop = false;
			if (rotateFlashAnimation_single.AnimationName == "white_roop")
			{
				rotateFlashAnimation_single.AnimationName = "white_fade";
			}
			else if (rotateFlashAnimation_single.AnimationName == "red_roop")
			{
				rotateFlashAnimation_single.AnimationName = "red_fade";
			}
			// When the fade ends, the new marker is shown only for a new item and the wait below
			// is released.
			AnimationState.StartEndDelegate endDel_fade = delegate
			{
				newIconAnimation_single.gameObject.SetActive(resultList[0].isNew);
				allFlashFaded = true;
			};
			rotateFlashAnimation_single.state.End += endDel_fade;
			rotateFlashAnimation_single.state.Event += eventDel;
		}
		else if (multiResultObject.activeSelf)
		{
			// Fades are staggered 0.2 seconds apart, so ten results take about 2 seconds to start
			// all fades.
			for (int i = 0; i < resultList.Count; i++)
			{
				MultiRotateFlashAnimChange(i);
				yield return new WaitForSeconds(0.2f);
			}
		}
		// Waits for the fade to finish, then holds for another second.
		while (!allFlashFaded)
		{
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		// With fever, the draw ends when the fever clip's End fires; without it, the draw ends at
		// once.
		if (startFever)
		{
			startFeverAnimation.gameObject.SetActive(true);
			AnimationState.StartEndDelegate endDel_fever = OnEndResultAnimationDelegate;
			startFeverAnimation.state.End += endDel_fever;
		}
		else
		{
			OnEndResultAnimation();
		}
	}

	/// <summary>
	/// Swaps one tile's loop for its fade; index is captured per call, so each End handler updates
	/// its own tile.
	/// </summary>
	private void MultiRotateFlashAnimChange(int index)
	{
		rotateFlashAnimation_multi[index].loop = false;
		if (rotateFlashAnimation_multi[index].AnimationName == "white_roop")
		{
			rotateFlashAnimation_multi[index].AnimationName = "white_fade";
		}
		else if (rotateFlashAnimation_multi[index].AnimationName == "red_roop")
		{
			rotateFlashAnimation_multi[index].AnimationName = "red_fade";
		}
		AnimationState.StartEndDelegate endDel_fade = delegate
		{
			newIconAnimation_multi[index].gameObject.SetActive(resultList[index].isNew);
			// Only the tile with the last index releases the wait; with ten results that is index
			// 9.
			if (index >= resultList.Count - 1)
			{
				allFlashFaded = true;
			}
		};
		rotateFlashAnimation_multi[index].state.End += endDel_fade;
		rotateFlashAnimation_multi[index].state.Event += eventDel;
	}

	/// <summary>
	/// AllWhite lights each orb white; with RandomRed, taps before redFlashTiming light white and
	/// taps from it onward light red.
	/// </summary>
	private void OrbFlash()
	{
		if (flashPattern == FlashPattern.AllWhite)
		{
			orbAnimation[triggeredCount - 1].OrbBlink(false);
		}
		else
		{
			if (triggeredCount >= redFlashTiming)
			{
				orbAnimation[triggeredCount - 1].OrbBlink(true, true);
			}
			else
			{
				orbAnimation[triggeredCount - 1].OrbBlink(true);
			}
			// On the red tap, earlier orbs turn red too: with redFlashTiming 3, tap 3 recolors
			// taps 2 and 1, and taps 4 and 5 light red directly.
			if (triggeredCount == redFlashTiming)
			{
				for (int pastCount = triggeredCount - 1; pastCount > 0; pastCount--)
				{
					PastOrbFlashRed(pastCount);
				}
			}
		}
		// The fifth tap ends the trigger phase.
		if (triggeredCount >= 5)
		{
			triggerEnd = true;
		}
	}

	/// <summary>
	/// Takes a 1-based tap number, so it subtracts one to index the orb list.
	/// </summary>
	private void PastOrbFlashRed(int index)
	{
		orbAnimation[index - 1].OrbRedBlink();
	}
}
