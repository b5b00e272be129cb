using UnityEngine;
using Torteza.Resource;

public class OmNguiErrorWindow : OmNguiBaseWindow
{
	// error message
	public	UILabel			messageLabel;
	// back ground sprite
	public	UISprite		backButton;

	// Use this for initialization
	void Start ()
	{
		// This Start hides the base class's, so the base setup runs here.
		Initialize ();

		if (backButton != null)
		{
			UIEventTrigger	trigger	= backButton.gameObject.GetComponent<UIEventTrigger>();
			// Adds the click handler only when it creates the trigger; an existing trigger gets no
			// handler.
			if (trigger == null)
			{
				trigger	= backButton.gameObject.AddComponent<UIEventTrigger>();
				// add click event of back button
				EventDelegate		evt		= new EventDelegate(this, "OnClickToBack");
				trigger.onClick.Add	(evt);
			}
		}
	}

	void	OnClickToBack()
	{
	}

	/// <summary>
	/// Open the specified message and callback.
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="callback">Callback.</param>
	public	void		Open(string message, System.Action callback)
	{
		// Opens first, so the animation starts even if the message is empty.
		base.Open(callback);

		if (messageLabel != null)
		{
			string	value	= message;
			// A null or empty message leaves the previous label text in place.
			if (!string.IsNullOrEmpty (value))
				messageLabel.text		= value;
		}

	}
}
