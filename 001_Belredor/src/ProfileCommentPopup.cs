/*
 * Edits the self-introduction shown in the profile. It loads the text from the shared Profile
 * data, filters the input as it changes, and enables the decide button from two characters. On
 * confirm it hands the text to Profile's request, which calls ConfirmComment on success; OnClose
 * restores the label to the last confirmed comment.
 */
using UnityEngine;
using Torteza;

public class ProfileCommentPopup : MonoBehaviour
{
	private const int INPUT_MAX = 15;
	private const int INPUT_MIN = 2;
	
	[SerializeField]
	private Profile Profi;
	
	[SerializeField]
	private UILabel CommentLabel;
    [SerializeField]
    private UIInput CommentInput;
    [SerializeField]
    private UILabel InputLabel;
    [SerializeField]
    private UIButton decideButton;

	private string startComment;

	public void CommentPopupUpdate()
	{
        CommentInput.value = Profi.ProfileParam.selfIntroduction;
        InputLabel.text = Profi.ProfileParam.selfIntroduction;
        // startComment is what OnClose restores; only this method and ConfirmComment change it.
        startComment = Profi.ProfileParam.selfIntroduction;
        if(startComment.Length < 2)
        {
            decideButton.isEnabled = false;
        }
        else
        {
            decideButton.isEnabled = true;
        }
	}

	public void boot()
	{
        CommentPopupUpdate();
	}

    public void InputComment()
    {
        // Filters the text before both the label and the button check use it.
        CommentInput.value = InputTextChecker.StringCheck(CommentInput.value);
        
        if (InputLabel.text != CommentInput.value)
        {
            InputLabel.text = CommentInput.value;
        }
        
        if(InputLabel.text.Length < 2)
        {
            decideButton.isEnabled = false;
        }
        else
        {
            decideButton.isEnabled = true;
        }
    }

	public void OnBtnYes()
	{
		// Checks the displayed label for 2 to 15 characters, e.g. 16 characters skips the request
		// and just closes.
		if ( INPUT_MIN <= InputLabel.text.Length && InputLabel.text.Length <= INPUT_MAX )
		{
			Profi.AccessCommentInput( CommentInput.value );
		}
		else // 万が一対処
		{
			OnClose();
		}
	}

	public void OnClose()
	{
        InputLabel.text = startComment;
		CommentInput.value = string.Empty;
		Profi.ClosePopup( Profile.Popup.COMMENT_POPUP );
	}
    
    public void ConfirmComment(string comment)
    {
        startComment = comment;
        InputLabel.text = comment;
        CommentLabel.text = comment;
        // Writes the confirmed text back into the shared profile data, so the next popup update
        // loads it.
        Profi.ProfileParam.selfIntroduction = comment;
    }

}
