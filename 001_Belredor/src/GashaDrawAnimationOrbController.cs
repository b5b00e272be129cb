/*
 * Drives one orb: it hides the default image, plays a flash clip and, when that clip ends, hides
 * the flash and shows the matching looping blink. OrbBlink picks red clips only when both flags
 * are true, and OrbRedBlink recolors an orb that is already lit. The endDel field holds the End
 * handler currently attached, so OrbRedBlink can detach it before attaching its own.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;

public class GashaDrawAnimationOrbController : MonoBehaviour
{
	private const string ORB_RED_FLASH = "orb_red_flash";

	private const string ORB_RED_LOOP = "orb_red_roop";

	private const string ORB_WHITE_FLASH = "orb_white_flash";

	private const string ORB_WHITE_LOOP = "orb_white_roop";

	[SerializeField]
	private GameObject orbDefault;

	[SerializeField]
	private SkeletonAnimation orbFlash;

	[SerializeField]
	private SkeletonAnimation orbBlink;

	private AnimationState.StartEndDelegate endDel;

	/// <summary>
	/// redPattern without redFlash plays the same white clips as the plain white case; only both
	/// flags give red.
	/// </summary>
	public void OrbBlink(bool redPattern, bool redFlash = false)
	{
		orbDefault.gameObject.SetActive(false);
		if (!redPattern)
		{
			orbFlash.AnimationName = "orb_white_flash";
			orbBlink.AnimationName = "orb_white_roop";
		}
		else if (redFlash)
		{
			orbFlash.AnimationName = "orb_red_flash";
			orbBlink.AnimationName = "orb_red_roop";
		}
		else
		{
			orbFlash.AnimationName = "orb_white_flash";
			orbBlink.AnimationName = "orb_white_roop";
		}
		// Kept in a field so OrbRedBlink can remove this exact handler later.
		endDel = delegate
		{
			orbFlash.gameObject.SetActive(false);
			orbBlink.gameObject.SetActive(true);
		};
		orbFlash.gameObject.SetActive(true);
		orbFlash.state.End += endDel;
		AnimationState.EventDelegate eventDel = GameManager.OnSpineEventSound;
		// The new delegate compares equal to one added earlier from the same method, so removing
		// first keeps a single sound subscription.
		orbFlash.state.Event -= eventDel;
		orbFlash.state.Event += eventDel;
	}

	public void OrbRedBlink()
	{
		// Detaching the previous handler leaves only one End handler on the flash state.
		orbFlash.state.End -= endDel;
		// The blink is hidden so the red flash plays first; the new End handler then shows the red
		// loop.
		orbBlink.gameObject.SetActive(false);
		orbFlash.AnimationName = "orb_red_flash";
		orbBlink.AnimationName = "orb_red_roop";
		endDel = delegate
		{
			orbFlash.gameObject.SetActive(false);
			orbBlink.gameObject.SetActive(true);
		};
		orbFlash.gameObject.SetActive(true);
		orbFlash.state.End += endDel;
		AnimationState.EventDelegate eventDel = GameManager.OnSpineEventSound;
		orbFlash.state.Event -= eventDel;
		orbFlash.state.Event += eventDel;
	}
}
