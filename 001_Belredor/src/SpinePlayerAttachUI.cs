/*
 * Drives the UI attached to a player's Spine sprite. It covers a name label tinted by the player's
 * sex, a switch between the default and matching status views, the synchro up and countdown effect
 * animations, and a timed stamp popup. Start hides the stamp and records the starting local
 * position, and Update runs UpdateUI only after SetPlayerData has supplied data. OpenStamp starts
 * iTween tweens whose callbacks fade the stamp in and, when the move completes, set the timer that
 * UpdateUI counts down to CloseStamp. Pause disables the component, which also halts Update and so
 * the stamp timer.
 */
using Belredor.Data;
using Belredor.UnitySpine;
using System.Collections;
using UnityEngine;

public class SpinePlayerAttachUI : SpineBaseAttachUI
{
	public enum Mode
	{
		Battle,
		Lobby
	}

	private const int SYNCHRO_PERCENT_S = 5;

	private const int SYNCHRO_PERCENT_M = 7;

	private const int SYNCHRO_PERCENT_L = 10;

	public const float STAMP_VIEW_DEFAULT_SECONDS = 3f;

	private const float STAMP_OPEN_ANIM_SECONDS = 0.2f;

	private const float LOBBY_STAMP_START_POS_Y = 240f;

	private const float LOBBY_STAMP_OPEN_MOVE_Y = 80f;

	private const float BATTLE_STAMP_START_POS_Y = 120f;

	private const float BATTLE_STAMP_OPEN_MOVE_Y = 40f;

	[SerializeField]
	private UIPanel layerPanel;

	[SerializeField]
	private SpinePlayerAttachUI.Mode mode = SpinePlayerAttachUI.Mode.Lobby;

	[SerializeField]
	private Transform defaultStatusRoot;

	[SerializeField]
	private Transform matchingStatusRoot;

	[SerializeField]
	private SpineProductionUtility synchroBaseUtil;

	[SerializeField]
	private SpineProductionUtility synchroCountUtil;

	[SerializeField]
	private UISprite stampRootSprite;

	[SerializeField]
	private UISprite stampIconSprite;

	/// <summary>
	/// Seconds left before the shown stamp closes; zero or less means no countdown runs. It is
	/// loaded from maxViewTime only when the open move tween completes.
	/// </summary>
	[SerializeField]
	private float stampViewTime;

	private Vector3 syncDefPos = Vector3.zero;

	/// <summary>
	/// Start positions of the stamp in each mode; the open tween raises them by the mode's move, so
	/// a lobby stamp ends at y 320 and a battle stamp at x 50, y 160.
	/// </summary>
	private Vector3 lobbyStampDefPos = new Vector3(0f, LOBBY_STAMP_START_POS_Y, 0f);

	private Vector3 battleStampDefPos = new Vector3(50f, BATTLE_STAMP_START_POS_Y, 0f);

	protected PlayerData playerData;

	/// <summary>
	/// Holds Vector3.one until Start records the real local position, so GetInitializeLocalPosition
	/// returns that value if called earlier.
	/// </summary>
	protected Vector3 initLocalPos = Vector3.one;

	private bool isUpdateOnce;

	private float maxViewTime;

	private Coroutine syncCountCoroutine;

	private UIPanel matchingPanel;

	private void Start()
	{
		if (stampRootSprite != null)
		{
			stampRootSprite.gameObject.SetActive(false);
		}
		if (matchingStatusRoot != null)
		{
			// The matching panel is looked up only here, so SetLayer calls made before Start leave
			// its sorting order unchanged.
			matchingPanel = matchingStatusRoot.gameObject.GetComponent<UIPanel>();
		}
		initLocalPos = base.transform.localPosition;
		isUpdateOnce = true;
	}

	private void Update()
	{
		if (playerData != null)
		{
			UpdateUI();
			isUpdateOnce = false;
		}
	}

	public virtual void Pause()
	{
		if (synchroCountUtil != null)
		{
			synchroCountUtil.Sprite.PauseMotion();
		}
		base.enabled = false;
	}

	public virtual void Resume()
	{
		if (synchroCountUtil != null)
		{
			synchroCountUtil.Sprite.ResumeMotion();
		}
		base.enabled = true;
	}

	public Vector3 GetInitializeLocalPosition()
	{
		return initLocalPos;
	}

	/// <summary>
	/// Counts the stamp timer down by frame time and closes the stamp when it crosses zero; with
	/// 0.01 left and a 0.016 frame, it reaches -0.006, closes, and is clamped to 0, so later frames
	/// return early.
	/// </summary>
	protected virtual void UpdateUI()
	{
		if (!(stampViewTime > 0f))
		{
			return;
		}
		stampViewTime -= Time.deltaTime;
		if (!(stampViewTime > 0f))
		{
			CloseStamp();
			stampViewTime = 0f;
		}
	}

	public void SetMode(SpinePlayerAttachUI.Mode _mode)
	{
		mode = _mode;
	}

	public void SetMatchingStatus(SpinePlayerSprite.MatchingStatus _status)
	{
		// Both roots must be assigned, otherwise neither view is toggled.
		if (defaultStatusRoot != null && matchingStatusRoot != null)
		{
			switch (_status)
			{
			case SpinePlayerSprite.MatchingStatus.WaitMatching:
				defaultStatusRoot.gameObject.SetActive(false);
				matchingStatusRoot.gameObject.SetActive(true);
				break;
			default:
				defaultStatusRoot.gameObject.SetActive(true);
				matchingStatusRoot.gameObject.SetActive(false);
				break;
			}
		}
	}

	public virtual void SetPlayerData(PlayerData _playerData)
	{
		playerData = _playerData;
		// With a null or empty name the label falls back to "No Name"; men get a blue outline
		// colour, every other value pink.
		if (playerData != null && nameLabel != null)
		{
			nameLabel.text = string.Copy(playerData.PlayerName);
			if (string.IsNullOrEmpty(nameLabel.text))
			{
				nameLabel.text = "No Name";
			}
			if (playerData.Sex == PlayerData.PlayerSex.Man)
			{
				nameLabel.effectColor = new Color(0f, 114f / 255f, 1f);
			}
			else
			{
				nameLabel.effectColor = new Color(251f / 255f, 0f, 165f / 255f);
			}
		}
		isUpdateOnce = true;
	}

	public void SetVisibleName(bool visible)
	{
		if (nameLabel != null)
		{
			nameLabel.gameObject.SetActive(visible);
		}
	}

	public virtual void SetLayer(int layer)
	{
		if (layerPanel != null)
		{
			layerPanel.sortingOrder = layer;
		}
		if (matchingPanel != null)
		{
			matchingPanel.sortingOrder = layer;
		}
	}

	public void PlaySynchronizedUp(int animationNumber)
	{
		if (synchroBaseUtil == null)
		{
			return;
		}
		// Each call clones the base effect under the same parent, with its position and the
		// sprite's scale, so several effects can overlap; each clone destroys itself when its
		// animation ends.
		GameObject synchroObj = UnityEngine.Object.Instantiate(synchroBaseUtil.Sprite.gameObject);
		synchroObj.transform.parent = synchroBaseUtil.transform.parent;
		synchroObj.transform.localPosition = synchroBaseUtil.transform.localPosition;
		synchroObj.transform.localScale = synchroBaseUtil.Sprite.transform.localScale;
		SpineProductionSprite synchroSprite = synchroObj.GetComponent<SpineProductionSprite>();
		synchroSprite.SetVisible(true);
		synchroSprite.PlayAnimationAt(animationNumber, false);
		StartCoroutine(ProcessSynchronizedUp(synchroSprite));
	}

	private IEnumerator ProcessSynchronizedUp(SpineProductionSprite sprite)
	{
		// Yields before the first check so the animation gets a frame to start, then polls once
		// per frame.
		while (true)
		{
			yield return null;
			if (!sprite.IsPlayingAnimation())
			{
				UnityEngine.Object.Destroy(sprite.gameObject);
				yield break;
			}
		}
	}

	public void PlaySynchronizedCountDownStart()
	{
		if (synchroCountUtil != null)
		{
			synchroCountUtil.Sprite.SetActive(true);
			synchroCountUtil.Sprite.SetVisible(true);
			synchroCountUtil.Sprite.PlayAnimationAt(0, false);
			// The handle lets StopSynchronizedCount cancel the countdown before it ends.
			syncCountCoroutine = StartCoroutine(ProcessSynchronizedCount());
		}
	}

	public void StopSynchronizedCount()
	{
		// Does nothing once the countdown finished on its own, since the coroutine has already
		// cleared the handle and hidden the sprite.
		if (syncCountCoroutine != null)
		{
			StopCoroutine(syncCountCoroutine);
			syncCountCoroutine = null;
			synchroCountUtil.Sprite.SetVisible(false);
			synchroCountUtil.Sprite.SetActive(false);
		}
	}

	private IEnumerator ProcessSynchronizedCount()
	{
		while (true)
		{
			yield return null;
			if (!synchroCountUtil.Sprite.IsPlayingAnimation())
			{
				break;
			}
		}
		synchroCountUtil.Sprite.SetVisible(false);
		synchroCountUtil.Sprite.SetActive(false);
		syncCountCoroutine = null;
	}

	public bool IsPlayingSynchronizedUp()
	{
		return false;
	}

	public virtual void PlaySynchronizedGaugeMax()
	{
	}

	public void OpenStamp(int stampNumber, PlayerData.PlayerSex sex, float seconds)
	{
		// Closing first stops any earlier stamp's tweens before the new one starts.
		CloseStamp();
		if (stampRootSprite == null || stampIconSprite == null)
		{
			return;
		}
		maxViewTime = seconds;
		// The icon name is built from the number, for example 12 gives "stamp_12".
		string spriteName = $"stamp_{stampNumber}";
		stampIconSprite.spriteName = spriteName;
		if (sex == PlayerData.PlayerSex.Man)
		{
			stampRootSprite.spriteName = "bg_stamp_man";
		}
		else
		{
			stampRootSprite.spriteName = "bg_stamp_woman";
		}
		stampRootSprite.gameObject.SetActive(true);
		float openMoveY = 0f;
		switch (mode)
		{
		case Mode.Battle:
			stampRootSprite.transform.localPosition = battleStampDefPos;
			openMoveY = BATTLE_STAMP_OPEN_MOVE_Y;
			break;
		default:
			stampRootSprite.transform.localPosition = lobbyStampDefPos;
			openMoveY = LOBBY_STAMP_OPEN_MOVE_Y;
			break;
		}
		// The stamp starts fully transparent at the mode's start position; two 0.2 second tweens
		// then run together, one moving it up by openMoveY and one raising alpha from 0 to 1
		// through OnUpdateOpenStamp.
		stampRootSprite.alpha = 0f;
		iTween.MoveTo(stampRootSprite.gameObject, iTween.Hash("y", stampRootSprite.transform.localPosition.y + openMoveY, "easetype", "linear", "islocal", true, "time", STAMP_OPEN_ANIM_SECONDS, "oncomplete", "OnCompleteOpenStamp", "oncompletetarget", base.gameObject));
		iTween.ValueTo(stampRootSprite.gameObject, iTween.Hash("from", 0f, "to", 1f, "easetype", "linear", "time", STAMP_OPEN_ANIM_SECONDS, "onupdate", "OnUpdateOpenStamp", "onupdatetarget", base.gameObject));
	}

	public void CloseStamp()
	{
		if (stampRootSprite != null)
		{
			stampRootSprite.gameObject.SetActive(false);
			// Hiding the stamp and stopping its tweens leaves stampViewTime unchanged.
			iTween.Stop(stampRootSprite.gameObject);
		}
	}

	private void OnCompletePlaySynchronized()
	{
	}

	private void OnUpdtePlaySynchronized(float val)
	{
	}

	private void OnCompleteOpenStamp()
	{
		// Starts the view countdown with the seconds given to OpenStamp, after the 0.2 second open
		// animation.
		stampViewTime = maxViewTime;
	}

	private void OnUpdateOpenStamp(float val)
	{
		stampRootSprite.alpha = val;
	}

	public virtual void ShowEquipmentStatus(bool isEnter)
	{
	}

	public virtual void ShowMyselfMark()
	{
	}
}
