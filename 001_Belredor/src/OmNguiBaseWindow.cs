using UnityEngine;
using Torteza.Resource;

public class OmNguiBaseWindow : MonoBehaviour
{

	// 유니티 에니메이션 사용.
	public	Animator		animator;
	private	int				stateOpened;

	// object is initialized.
	protected bool			isInitialized;
	// object is closing.
	protected bool			isClosing;
	// callback when object is closed.
	protected System.Action	callbackClose;



	// Use this for initialization
	void Start ()
	{
		Initialize ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		UpdateBase ();
	}

	/// <summary>
	/// Updates the base.
	/// </summary>
	protected void						UpdateBase()
	{
		if (animator != null)
		{
			// Check done processing of closing
			if (isClosing)
			{
				// Compares against the hash of "WindowClosing", so close finishes once the
				// animator reaches that state.
				if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == stateOpened)
				{
					OnCloseFinish();

					isClosing = false;
				}

				// The close callback runs on the first Update after Close, without waiting for the
				// closing state, and only once since it is cleared.
				if (callbackClose != null)
				{
					callbackClose ();
					callbackClose = null;
				}
			}
		}
	}

	/// <summary>
	/// Initialize setting.
	/// </summary>
	protected void						Initialize()
	{
		// Guards against repeated setup; Start always calls it.
		if (isInitialized)
			return;

		if (animator == null)
		{
			animator	= GetComponent<Animator>();
		}

		if (animator == null)
		{
			// With no Animator present, one is added with the shared window controller, so Open
			// and Close need its states "WindowOpen" and "WindowClose".
			animator	= gameObject.AddComponent<Animator> ();
			animator.runtimeAnimatorController = ResourceManager.LoadLocalAsset("anim2d/WindowAnimator") as RuntimeAnimatorController;
		}

		stateOpened			= Animator.StringToHash ("WindowClosing");

		isInitialized		= true;
	}

	/// <summary>
	/// Open this window.
	/// </summary>
	public virtual void					Open(System.Action _callbackClose)
	{
		callbackClose		= _callbackClose;

		if (animator != null)
		{
			// activate object
			gameObject.SetActive (true);

			// Play state "WindowOpen"
			animator.Play ("WindowOpen");
		}
	}

	/// <summary>
	/// Close this window.
	/// </summary>
	public virtual void					Close()
	{
		// if object has animator(or mecanim) is start closing and wait that
		if (animator != null)
		{
			animator.Play ("WindowClose");
			isClosing		= true;
		}
	}

	/// <summary>
	/// Determines whether this instance is opened.
	/// </summary>
	public bool							IsOpened()
	{
		// Despite the name, this is true only while the animator is in the "WindowClosing" state.
		if (animator != null)
			if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == stateOpened)
				return true;

		return false;
	}


	/// <summary>
	/// Called when this window is closed.
	/// </summary>
	public virtual void					OnCloseFinish()
	{
	}

}
