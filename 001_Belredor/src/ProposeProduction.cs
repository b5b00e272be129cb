/*
 * Plays a proposal cutscene as a state machine that Update advances. A caller sets up the sprites
 * with SetupSuccessPlayers or SetupFailedPlayers, calls Play, then polls IsEndSuccess or
 * IsEndFailed. The player's sprite walks in by iTween, and the tween callbacks plus checks for
 * finished animations move the state on. After a three-second loop, the success branch walks the
 * target in, plays the joy animations, the success effect and, outside tutorials, an Animator
 * window. The failed branch plays the failure effect and then shows a menu. The skip button jumps
 * ahead from the stage that is running.
 */
using UnityEngine;
using System.Collections;
using Belredor.UnitySpine;

public class ProposeProduction : MonoBehaviour {
	
	public UIButton skipButton;
	public Transform spineRoot;
	public SpineProductionUtility bgUtil;
	public SpineProductionUtility loopUtil;
	public SpineProductionUtility successUtil;
    public GameObject successWindowBg;
	public SpineProductionUtility failedUtil;
	public GameObject failedMenuGameObj;
	public bool isTutorial = false;
	
	private Animator productionAnimator;

	private SpinePlayerSprite myselfSprite;
	private SpinePlayerSprite taregetSprite;
	
	/// <summary>
	/// Only Play leaves None, and only while still in None, so a second Play is ignored. In
	/// MyselfPlayerIn and TargetPlayerIn, Update waits and iTween callbacks advance the state.
	/// </summary>
	private State state = State.None;
	
	/// <summary>
	/// This is the countdown for the loop stages: it is set to LOOP_SECONDS and reduced by the
	/// frame time. At 60 frames per second, 3 seconds take about 180 frames.
	/// </summary>
	private float waitSeconds = 0f;
	
	/// <summary>
	/// The setup method called last decides this value, and ToLoopAnimation reads it to choose the
	/// branch.
	/// </summary>
	private bool isSuccess = true;
	
	#region 定数
	private enum State
	{
		None = 0,
		MyselfPlayerIn,
		StartAnimationLoop,
		SuccessLoopPlaying,
		TargetPlayerIn,
		JoyAnimation,
		SuccessProduction,
        SuccessWindow,
        SuccessEnd,
		FailedLoopPlaying,
		FailedProduction,
		FailedEnd,
	}
	
	private static Vector3 MYSELF_SCALE = new Vector3(1.8F, 1.8F, 1.8F);
	/// <summary>
	/// Each walk starts 300 units beyond its end point, so a 3-second linear walk moves at 100
	/// units per second. The target's negative x scale mirrors it to face the player's sprite.
	/// </summary>
	private static Vector3 MYSELF_START_POS = new Vector3(-500f, -350f, 0f);
	private static Vector3 MYSELF_END_POS = new Vector3(-200f, -350f, 0f);
	private static Vector3 TARGET_SUCCESS_START_POS = new Vector3(500f, -350f, 0f);
	private static Vector3 TARGET_SUCCESS_END_POS = new Vector3(200f, -350f, 0f);
	private static Vector3 TARGET_SCALE = new Vector3(-1.8F, 1.8F, 1.8F);
	
	private static float LOOP_SECONDS = 3f;
	
	private static string WALK_ANIMATION = "common_propose_walk_m";
	private static string START_ANIMATION = "common_propose_propose_start_m";
	private static string LOOP_ANIMATION = "common_propose_propose_loop_m";
	private static string JOY_ANIMATION = "common_propose_glad_m";
	private static string SORROW_ANIMATION = "common_propose_sad_m";
	
	#endregion 
	
	#region メソッド
	void Start()
	{
		if(bgUtil != null) {
			bgUtil.SetVisible(true);
			bgUtil.PlayAnimationAt(0, true);
		}
		if(loopUtil != null) {
			loopUtil.SetVisible(false);
		}
		if(successUtil != null) {
			successUtil.SetVisible(false);
		}
		if(failedUtil != null) {
			failedUtil.SetVisible(false);
		}
        if(failedMenuGameObj != null) {
            failedMenuGameObj.SetActive(false);
        }
		
		productionAnimator = this.GetComponent<Animator>();
	}
	
	void Update()
	{
		switch(state) {
		case State.MyselfPlayerIn:
			break;
		case State.StartAnimationLoop:
			if(!myselfSprite.IsPlayingAnimation()) {
				ToLoopAnimation();
			}
			break;
		case State.SuccessLoopPlaying:
			waitSeconds -= Time.deltaTime;
			if(waitSeconds <= 0f) {
				// From here OnCompleteTargetInAnimation, not Update, moves the state on to
				// JoyAnimation.
				PlayTargetPlayerIn();
				state = State.TargetPlayerIn;
			}
			break;
		case State.JoyAnimation:
			if(!taregetSprite.IsPlayingAnimation()) {
				ShowSuccessProduction();
				state = State.SuccessProduction;
			}
			break;
		case State.SuccessProduction:
			// A tutorial ends here. Otherwise the window background is shown and the Animator
			// plays "HoneymoonOpen", and SuccessWindow lasts until the "HoneymoonEnd" state is
			// reached.
			if(!IsPlayingSuccess()) {
				if(isTutorial) {
					state = State.SuccessEnd;
				}
				else {
					if(productionAnimator != null) {
						if(successWindowBg != null) {
							successWindowBg.gameObject.SetActive(true);
						}
						productionAnimator.Play("HoneymoonOpen");
						state = State.SuccessWindow;
					}
				}
			}
			break;
        case State.SuccessWindow:
            if(!IsPlayingHoneymoonWindow()) {
                state = State.SuccessEnd;
            }
            break;
		case State.FailedLoopPlaying:
			waitSeconds -= Time.deltaTime;
			if(waitSeconds <= 0f) {
				ShowFailedProduction();
				state = State.FailedProduction;
			}
			break;
		case State.FailedProduction:
			// The end is timed by the failure effect's animation, not by the player's sad
			// animation.
			if(!failedUtil.Sprite.IsPlayingAnimation()) {
                if(failedMenuGameObj != null) {
                    failedMenuGameObj.SetActive(true);
                }
				state = State.FailedEnd;
			}
			break;
		default:
			break;
		}
	}
	
	#region public
	/// <summary>
	/// The target is placed and layered now but stays hidden until its walk begins. Both sprites
	/// use the given GameObject layer and Layer 1.
	/// </summary>
	public void SetupSuccessPlayers(SpinePlayerSprite _myselfSprite, SpinePlayerSprite _targetSprite, int _spineLayer)
	{
		myselfSprite = _myselfSprite;
		taregetSprite = _targetSprite;
		
		myselfSprite.transform.parent = spineRoot;
		myselfSprite.transform.localPosition = MYSELF_START_POS;
		myselfSprite.transform.localScale = MYSELF_SCALE;
		myselfSprite.SetGameObjectLayer(_spineLayer);
		myselfSprite.Layer = 1;
        myselfSprite.gameObject.SetActive(true);
		myselfSprite.SetVisibleWeapon(false);

		taregetSprite.transform.parent = spineRoot;
		taregetSprite.transform.localPosition = TARGET_SUCCESS_START_POS;
		taregetSprite.transform.localScale = TARGET_SCALE;
		taregetSprite.SetGameObjectLayer(_spineLayer);
		taregetSprite.Layer = 1;
		taregetSprite.SetVisible(false);
		
		isSuccess = true;
	}

	/// <summary>
	/// taregetSprite is left unchanged, and no state on the failed branch reads it.
	/// </summary>
	public void SetupFailedPlayers(SpinePlayerSprite _myselfSprite, int _spineLayer)
	{
		myselfSprite = _myselfSprite;
		
		myselfSprite.transform.parent = spineRoot;
		myselfSprite.transform.localPosition = MYSELF_START_POS;
		myselfSprite.transform.localScale = MYSELF_SCALE;
		myselfSprite.SetGameObjectLayer(_spineLayer);
		myselfSprite.Layer = 1;
        myselfSprite.gameObject.SetActive(true);
		myselfSprite.SetVisibleWeapon(false);
		
		isSuccess = false;
	}
	
	public void Play()
	{
		if(state == State.None) {
			if(skipButton != null) {
				skipButton.gameObject.SetActive(true);
			}
            this.gameObject.SetActive(true);
			PlayMyselfPlayerIn();
			state = State.MyselfPlayerIn;
		}
	}
	#endregion
	
	void StartSuccess()
	{
        if(skipButton != null) {
			skipButton.gameObject.SetActive(true);
		}
        loopUtil.gameObject.SetActive(true);
		loopUtil.SetVisible(true);
		loopUtil.PlayAnimationAt(0, true);
        waitSeconds = LOOP_SECONDS;
		state = State.SuccessLoopPlaying;
	}
	
	public void StartFailed()
	{
		if(skipButton != null) {
			skipButton.gameObject.SetActive(true);
		}
        loopUtil.gameObject.SetActive(true);
		loopUtil.SetVisible(true);
		loopUtil.PlayAnimationAt(0, true);
		waitSeconds = LOOP_SECONDS;
		state = State.FailedLoopPlaying;
	}
	
	void PlayMyselfPlayerIn()
	{
		myselfSprite.SetVisible(true);
		myselfSprite.PlayAnimation(WALK_ANIMATION, true, 1f);
		myselfSprite.SetVisibleWeapon(false);
        iTween.MoveTo(myselfSprite.gameObject, iTween.Hash(
			"x", MYSELF_END_POS.x,
			"y", MYSELF_END_POS.y,
			"z", MYSELF_END_POS.z,
			"islocal", true,
			"time", 3f,
			"easetype", "linear",
			"oncomplete", "OnCompleteMyselfInAnimation",
			"oncompletetarget", this.gameObject));
		// Runs alongside the walk and plays sound ID_18 twice, 1.2 seconds apart.
		StartCoroutine(ProcessMyselfInSound());
	}
	
	private IEnumerator ProcessMyselfInSound()
	{
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_18);
		yield return new WaitForSeconds(1.2f);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_18);
	}
	
	void PlayTargetPlayerIn()
	{
		taregetSprite.SetVisible(true);
		taregetSprite.PlayAnimation(WALK_ANIMATION, true, 1f);
		taregetSprite.SetVisibleWeapon(false);
		iTween.MoveTo(taregetSprite.gameObject, iTween.Hash(
			"x", TARGET_SUCCESS_END_POS.x,
			"y", TARGET_SUCCESS_END_POS.y,
			"z", TARGET_SUCCESS_END_POS.z,
			"islocal", true,
			"time", 3f,
			"easetype", "linear",
			"oncomplete", "OnCompleteTargetInAnimation",
			"oncompletetarget", this.gameObject));
		StartCoroutine(ProcessTargetInSound());
	}
	
	private IEnumerator ProcessTargetInSound()
	{
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_18);
		yield return new WaitForSeconds(1.2f);
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_18);
	}
	
	void ToLoopAnimation()
	{
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_68);
		myselfSprite.PlayAnimation(LOOP_ANIMATION, true, 1f);
		// ToLoopAnimation is reached either when the start animation ends or through skip.
		// Stopping the tween and snapping to MYSELF_END_POS makes a skipped walk end where a
		// finished one would.
		iTween.Stop(myselfSprite.gameObject);
		myselfSprite.transform.localPosition = MYSELF_END_POS;
		if(isSuccess) {
			StartSuccess();
		}
		else {
			StartFailed();
		}
	}
	
	void StartAnimationLoop()
	{
		myselfSprite.PlayAnimation(START_ANIMATION, false, 1f);
	}
	
	void PlayJoyAnimation()
	{
		myselfSprite.PlayAnimation(JOY_ANIMATION, false, 1f);
		taregetSprite.PlayAnimation(JOY_ANIMATION, false, 1f);
	}

	void ShowSuccessProduction()
	{
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_19);
		if(skipButton != null) {
			skipButton.gameObject.SetActive(false);
		}
		if(successUtil != null) {
			successUtil.Sprite.SetVisible(true);
			successUtil.Sprite.PlayAnimationAt(0, false);
		}
		state = State.SuccessProduction;
	}
	
	void ShowFailedProduction()
	{
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_20);
		if(skipButton != null) {
			skipButton.gameObject.SetActive(false);
		}
		if(loopUtil != null) {
			loopUtil.gameObject.SetActive(false);
		}
		if(failedUtil != null) {
			failedUtil.SetVisible(true);
			failedUtil.PlayAnimationAt(0, false);
		}
		myselfSprite.PlayAnimation(SORROW_ANIMATION, false, 1f);
		state = State.FailedProduction;
	}
	
	
	#region  Botton Callback
	public void OnClickSkip()
	{
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
		// Every press plays ID_03. In the success stages, both sprites are left on the last frame
		// of the joy animation, the target is shown at its end position, and the success effect
		// starts. In stages not listed, only the sound plays.
		switch(state) {
		case State.MyselfPlayerIn:
		case State.StartAnimationLoop:
			ToLoopAnimation();
			break;
		case State.SuccessLoopPlaying:
		case State.TargetPlayerIn:
		case State.JoyAnimation:
			myselfSprite.StopAnimationOnLastFrameByName(JOY_ANIMATION);
			iTween.Stop(taregetSprite.gameObject);
			taregetSprite.SetVisible(true);
			taregetSprite.StopAnimationOnLastFrameByName(JOY_ANIMATION);
			taregetSprite.transform.localPosition = TARGET_SUCCESS_END_POS;
			ShowSuccessProduction();
			break;
		case State.FailedLoopPlaying:
			ShowFailedProduction();
			break;
		}
	}
	#endregion
	
	#region iTween Callback
	/// <summary>
	/// iTween calls this by the name given in PlayMyselfPlayerIn's hash, so the method name must
	/// match that string.
	/// </summary>
	public void OnCompleteMyselfInAnimation()
	{
		StartAnimationLoop();
		state = State.StartAnimationLoop;
	}
	
	public void OnCompleteTargetInAnimation()
	{
		PlayJoyAnimation();
		state = State.JoyAnimation;
	}
	#endregion
	
	bool IsPlayingSuccess()
	{
		if(successUtil != null) {
			return successUtil.Sprite.IsPlayingAnimation();
		}
		return true;
	}
	
	public bool IsEndFailed()
	{
		return (state == State.FailedEnd);
	}
	
	public bool IsEndSuccess()
	{
		return (state == State.SuccessEnd);
	}

	/// <summary>
	/// This reads layer 0's current state. Only the state with the short name "HoneymoonEnd" counts
	/// as finished, and without an Animator the result is false.
	/// </summary>
	public bool IsPlayingHoneymoonWindow()
	{
        if(productionAnimator != null) {
			AnimatorStateInfo stateInfo = productionAnimator.GetCurrentAnimatorStateInfo(0);
			int animHash = Animator.StringToHash("HoneymoonEnd");
			if(stateInfo.shortNameHash == animHash) {
				return false;
			}
			return true;
		}
		return false;
	}
	#endregion
}
