/*
 * Edits the player's name with the same flow as the comment popup, limited to 2 to 9 characters.
 * It loads the name from the shared Profile data, filters the input, and on confirm sends it
 * through Profile. ConfirmName, called after a successful request, updates both labels and the
 * shared data and empties the input.
 */
using UnityEngine;
using Torteza;

public class ProfileNamePopup : MonoBehaviour
{
	private const int INPUT_MAX		= 9;
	private const int INPUT_MIN		= 2;
	
	[SerializeField]
	private Profile Profi;
	
	[SerializeField]
	private UILabel PleyerName;
    [SerializeField]
    private UIInput NameInput;
    [SerializeField]
    private UILabel InputLabel;
    [SerializeField]
    private UIButton decideButton;

    private string startName;

	public void NamePopupUpdate()
	{
        NameInput.value = Profi.ProfileParam.name;
        InputLabel.text = Profi.ProfileParam.name;
        // startName is what OnClose restores; only this method and ConfirmName change it.
        startName = Profi.ProfileParam.name;
        if(startName.Length < 2)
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
        NamePopupUpdate();
	}
    
    public void InputName()
    {
        NameInput.value = InputTextChecker.StringCheck(NameInput.value);
        
        if (InputLabel.text != NameInput.value)
        {
            InputLabel.text = NameInput.value;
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
		// This checks the input value rather than the label, e.g. a 10-character name closes
		// without sending.
		if ( INPUT_MIN <= NameInput.value.Length && NameInput.value.Length <= INPUT_MAX )
		{
			Profi.AccessNameInput( NameInput.value );
		}
		else // 万が一対処
		{
			OnClose();
		}
	}
    
	public void OnClose()
	{
        InputLabel.text = startName;
        NameInput.value = string.Empty;
        
		Profi.ClosePopup( Profile.Popup.NAME_POPUP );
	}
    
    public void ConfirmName(string name)
    {
        startName = name;
        InputLabel.text = name;
        PleyerName.text = name;
        Profi.ProfileParam.name = name;
        // Empties the input after confirmation, as OnClose does; the next boot refills it from the
        // profile data.
        NameInput.value = string.Empty;
    }
}
