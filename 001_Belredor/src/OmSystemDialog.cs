/*
 * A modal yes/no dialog driven by an Animator. Open fills in text and buttons for one of three
 * dialog types, plays the Open clip and sets state to Open. Update moves Open to Playing and Close
 * to End once the animator reaches its Stop or End clip. The button handlers run the stored
 * callback and then start Close.
 */
using UnityEngine;

/// <summary>
/// システムダイアログ
/// </summary>
public class OmSystemDialog : MonoBehaviour
{
	public enum Type
	{
		ExitApp,
		StopDownload,
		ExitTutorial,
	}
	
	/// <summary>
	/// The dialog's animation phase starts at End, so IsClosed is true before the first Open.
	/// </summary>
	private enum State
	{
		Open,
		Playing,
		Close,
		End,
	}
	public Animator animator;	// 自身が持つ要素
	public UIWidget bgWidget;	// 自身が持つ要素
	public UILabel textLabelLine1;
	public UILabel textLabelLine2;
	public UISprite yesSprite;
	public UISprite noSprite;
	private BoxCollider bgCollider3d;
	private BoxCollider2D bgCollider2d;
	private System.Action callbackOk;
	private System.Action callbackCancel;
	/// <summary>
	/// Hashes of the Stop and End animator state names, compared with layer 0's shortNameHash to
	/// detect that the open or close animation has settled.
	/// </summary>
	private int animatorPlayingHash;
	private int animatorCloseHash;

	private State state = State.End;
	
	private static OmSystemDialog instance = null;
	
	/// <summary>
	/// Local positions: the yes button sits right at (100, -75) and the no button sits left at
	/// (-100, -75).
	/// </summary>
	private const float BUTTON_LEFT_X = -100.0f;
	private const float BUTTON_RIGHT_X = 100.0f;
	private const float BUTTON_Y = -75.0f;
	
	
	/// <summary>
	/// インスタンスの取得
	/// </summary>
	/// <returns>The instance.</returns>
	public static OmSystemDialog GetInstance()
	{
		return OmSystemDialog.instance;
	}
	
	// Use this for initialization
	void Awake()
	{
		if (this.animator == null)
		{
			this.animator = this.GetComponent<Animator>();
		}
		this.animatorPlayingHash = Animator.StringToHash("Stop");
		this.animatorCloseHash = Animator.StringToHash("End");
		
		if (this.animator == null)
		{
			this.animator = GetComponent<Animator>();
		}
		
		// Every Awake overwrites the static instance, so with several dialogs GetInstance returns
		// the last one to wake, and null before any has.
		OmSystemDialog.instance = this;
	}
	
	// Use this for initialization
	void Start()
	{
	}
	
	/// <summary>
	/// ダイアログを表示する
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="_callbackOk">Callback ok.</param>
	/// <param name="_callbackCancel">Callback cancel.</param>
	public void Open(Type type, System.Action _callbackOk = null, System.Action _callbackCancel = null)
	{
		this.callbackOk = _callbackOk;
		this.callbackCancel = _callbackCancel;
		
		// 背景部分にColliderを追加する
		// 255(UIレイヤー)で固定して表示されるのでその前で保護する
		if (this.bgWidget != null && (this.bgCollider2d == null && this.bgCollider3d == null))
		{
			this.bgCollider2d = this.bgWidget.GetComponent<BoxCollider2D>();
			this.bgCollider3d = this.bgWidget.GetComponent<BoxCollider>();
			if (bgCollider2d == null && bgCollider3d == null)
			{
				// Objects on the 2D UI layer get a BoxCollider2D and others get a 3D BoxCollider,
				// both 1200 by 1200 (the 3D one 1 deep).
				if (this.bgWidget.gameObject.layer == LayerMask.NameToLayer("2D UI"))
				{
					BoxCollider2D element = this.bgWidget.gameObject.AddComponent<BoxCollider2D>();
					element.size = new Vector2(1200f, 1200f);
					bgCollider2d = element;
				}
				else
				{
					BoxCollider element = this.bgWidget.gameObject.AddComponent<BoxCollider>();
					element.size = new Vector3(1200f, 1200f, 1f);
					bgCollider3d = element;
				}
			}
		}
		
		// いったんすべて非表示にする
		UIButton yesSpriteButton = null;
		UIButton noSpriteButton = null;
		if (this.yesSprite != null)
		{
			yesSpriteButton = this.yesSprite.GetComponent<UIButton>();
			this.yesSprite.gameObject.SetActive(false);
		}
		if (this.noSprite != null)
		{
			noSpriteButton = this.noSprite.GetComponent<UIButton>();
			this.noSprite.gameObject.SetActive(false);
		}
		this.textLabelLine1.text = string.Empty;
		this.textLabelLine2.text = string.Empty;
		
		switch (type)
		{
		case Type.ExitApp:
			if (this.textLabelLine1 != null &&
				this.yesSprite != null &&
				this.noSprite != null)
			{
				this.textLabelLine1.text = Torteza.Localize.GetWord("system_dialog_exit_app_message");
				this.yesSprite.gameObject.SetActive(true);
				this.yesSprite.transform.localPosition = new Vector3(BUTTON_RIGHT_X, BUTTON_Y, 0.0f);
				// The UIButton's normal and pressed sprite names are set together with the sprite,
				// so the press swap uses the matching pair.
				this.yesSprite.spriteName = "btn_end";
				yesSpriteButton.normalSprite = "btn_end";
				yesSpriteButton.pressedSprite = "btn_end_run";
				
				this.noSprite.gameObject.SetActive(true);
				this.noSprite.transform.localPosition = new Vector3(BUTTON_LEFT_X, BUTTON_Y, 0.0f);
			}
			break;
		case Type.StopDownload:
			if (this.textLabelLine2 != null &&
				this.yesSprite != null &&
				this.noSprite != null)
			{
				this.textLabelLine2.text = Torteza.Localize.GetWord("system_dialog_stop_download_message");
				this.yesSprite.gameObject.SetActive(true);
				this.yesSprite.spriteName = "btn_title";
				yesSpriteButton.normalSprite = "btn_title";
				yesSpriteButton.pressedSprite = "btn_title_run";
				this.yesSprite.transform.localPosition = new Vector3(BUTTON_RIGHT_X, BUTTON_Y, 0.0f);
				
				this.noSprite.gameObject.SetActive(true);
				this.noSprite.transform.localPosition = new Vector3(BUTTON_LEFT_X, BUTTON_Y, 0.0f);
			}
			break;
		case Type.ExitTutorial:
			if (this.textLabelLine2 != null &&
				this.yesSprite != null &&
				this.noSprite != null)
			{
				this.textLabelLine2.text = Torteza.Localize.GetWord("system_dialog_exit_tutorial_message");
				this.yesSprite.gameObject.SetActive(true);
				this.yesSprite.transform.localPosition = new Vector3(BUTTON_RIGHT_X, BUTTON_Y, 0.0f);
				this.yesSprite.spriteName = "btn_title";
				yesSpriteButton.normalSprite = "btn_title";
				yesSpriteButton.pressedSprite = "btn_title_run";
				
				this.noSprite.gameObject.SetActive(true);
				this.noSprite.transform.localPosition = new Vector3(BUTTON_LEFT_X, BUTTON_Y, 0.0f);
			}
			break;
		default:
			break;
		}
		
		// Without an Animator, state is left unchanged, though the callbacks and labels have
		// already been replaced.
		if (this.animator != null)
		{
            gameObject.SetActive(true);
			this.animator.Play("Open");
			this.state = State.Open;
		}
	}
	
	/// <summary>
	/// 閉じる
	/// </summary>
	public void Close()
	{
		if (this.animator != null)
		{
			// Close only starts the clip; state becomes End later, in Update, once the animator
			// reaches End.
			this.animator.Play("Close");
			this.state = State.Close;
		}
	}

	/// <summary>
	/// 即座に閉じる
	/// </summary>
	public void CloseNow()
	{
		// Jumps to the End animation and sets state to End straight away.
		if (this.animator != null)
		{
			this.animator.Play("End");
			this.state = State.End;
		}
	}


	/// <summary>
	/// YESが押されたとき
	/// </summary>
	public void OnSelectedYes()
	{
		if (this.callbackOk != null)
		{
			// The callback runs before Close, so if it calls Open, this Close then plays over that
			// Open.
			this.callbackOk();
		}
		
		Close();
	}

	/// <summary>
	/// NOが押されたとき
	/// </summary>
	public void OnSelectedNo()
	{
		if (this.callbackCancel != null)
		{
			this.callbackCancel();
		}
		
		Close();
	}

	/// <summary>
	/// OPEN状態
	/// </summary>
	/// <returns><c>true</c>, if opened was ised, <c>false</c> otherwise.</returns>
	public bool IsOpened()
	{
		// Playing is reported either from the state set by Update or directly when layer 0's
		// current clip has the Stop hash.
		if (this.state == State.Playing)
		{
			return true;
		}
		
		if (this.animator != null)
		{
			if (this.animator.GetCurrentAnimatorStateInfo(0).shortNameHash == this.animatorPlayingHash)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// CLOSE状態
	/// </summary>
	/// <returns><c>true</c>, if closed was ised, <c>false</c> otherwise.</returns>
	public bool IsClosed()
	{
		// After CloseNow, state is already End, so this reports closed at once.
		if (this.state == State.End)
		{
			return true;
		}
		
		if (this.animator != null)
		{
			if (this.animator.GetCurrentAnimatorStateInfo(0).shortNameHash == this.animatorCloseHash)
			{
				return true;
			}
		}
		return false;
	}
	
	// Update is called once per frame
	void Update()
	{
		// Only Open and Close change here; Playing and End stay until Open, Close or CloseNow sets
		// another state.
		switch (this.state)
		{
		case State.Open:
			if (this.IsOpened())
			{
				this.state = State.Playing;
			}
			break;
		case State.Close:
			if (this.IsClosed())
			{
				this.state = State.End;
			}
			break;
		default:
			break;
		}
	}
}
