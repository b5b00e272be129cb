/*
 * Lets the player choose a child's gender and then enter a name, passing each choice to the
 * tutorial scene. Boot starts the BGM and reads the tutorial step to decide which panel opens. At
 * step 500 it opens on name entry; at any other step it opens on gender choice with a tutorial
 * panel. SelectGender and the name-length checks keep each decide button disabled until its input
 * is usable. CallBackKey maps the back key onto whichever action the visible panel allows.
 */
using UnityEngine;

/// <summary>
/// 子供の性別と名前の登録
/// </summary>
public class ChangeGenerationTutorialUserSetting : MonoBehaviour {
	private SceneChangeGenerationTutorial1 scene;

	[SerializeField, Header("性別選択")]
	private GameObject selectGenderObject;
	[SerializeField] private GameObject genderManSelected;
	[SerializeField] private GameObject genderWomanSelected;
	[SerializeField] private UIButton decideGenderButton;

	[SerializeField, Header("名前入力")]
	private GameObject registUserNameObject;
	[SerializeField] private UIInput nameInputObject;
	[SerializeField] private UILabel inputNameLabel;
	[SerializeField] private UIButton decideUserNameButton;

	private Belredor.Data.PlayerData.PlayerSex selectedGender;

	private GameObject tutorialPanel;	// 性別選択チュートリアル説明用

	public void Boot(SceneChangeGenerationTutorial1 _scene) {
		scene = _scene;
		// 育児編のBGMを設定する
		Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_05);
		
		int tutorialStep = OmGlobalValues.GetInstance().GetTutorialStep();
		switch(tutorialStep) {
		// At tutorial step 500 the gender has already been chosen, so the screen opens directly on
		// name entry.
		case 500:
			selectGenderObject.SetActive(false);
			registUserNameObject.SetActive(true);
			ChangeViewToNameSelect();
			break;
		default:
			selectGenderObject.SetActive(true);
			registUserNameObject.SetActive(false);

			tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(
				-6,
				this.gameObject.transform,
				() => {
					// Clearing the reference when the panel closes stops CallBackKey from routing
					// the back key to a panel that is gone.
					tutorialPanel = null;
				},
				null,
				null,
				true
			);
			break;
		}

		// selectedGender is still its default here, which keeps the decide button disabled until a
		// gender is tapped when that default is None.
		SelectGender(selectedGender);
	}

	public void ChangeViewToNameSelect() {
		selectGenderObject.SetActive(false);
		registUserNameObject.SetActive(true);
		// This uses the same threshold as InputUserName: a length of 1 or less disables the
		// button, so "A" is refused and "AB" is accepted.
		if(nameInputObject.value.Length <= 1) {
			decideUserNameButton.isEnabled = false;
		}
		else {
			decideUserNameButton.isEnabled = true;
		}

	}

	public void InputUserName() {
        // The raw input passes through InputTextChecker.StringCheck and is written back before the
        // length test, so the test counts the checked text.
        nameInputObject.value = InputTextChecker.StringCheck(nameInputObject.value);
        inputNameLabel.text = nameInputObject.value;

		if(nameInputObject.value.Length < 2) {
			decideUserNameButton.isEnabled = false;
		}
		else {
			decideUserNameButton.isEnabled = true;
		}
	}

	private void SelectGender(Belredor.Data.PlayerData.PlayerSex gender) {
		selectedGender = gender;
		genderManSelected.SetActive(selectedGender == Belredor.Data.PlayerData.PlayerSex.Man);
		genderWomanSelected.SetActive(selectedGender == Belredor.Data.PlayerData.PlayerSex.Woman);
		// The None sex keeps the decide button off.
		if(selectedGender == Belredor.Data.PlayerData.PlayerSex.None) {
			decideGenderButton.isEnabled = false;
		}
		else {
			decideGenderButton.isEnabled = true;
		}
		
	}


	public void OnSelectMan() {
		SelectGender(Belredor.Data.PlayerData.PlayerSex.Man);
	}

	public void OnSelectWoman() {
		SelectGender(Belredor.Data.PlayerData.PlayerSex.Woman);
	}

	public void OnGenderDecideButton() {
		// The scene receives whatever selectedGender holds. The button is only enabled when that
		// value is not None.
		scene.DecideGender(selectedGender);
	}

	public void OnUserNameDecideButton() {
		scene.DecideUserName(nameInputObject.value);
	}

    /// <summary>
    /// Handles the back key in priority order: first a back-key-capable dialog on the tutorial
    /// panel, then the gender decide button, then the name decide button. It returns true when one
    /// of them acted and false when nothing was handled.
    /// </summary>
    public bool CallBackKey()
    {
        if (null != tutorialPanel)
        {
            OmModalDialog modalDialog = tutorialPanel.GetComponent<OmModalDialog>();
            if (null != modalDialog && modalDialog.isBackKey())
            {
                // Answering yes closes the tutorial panel. Its close callback then clears
                // tutorialPanel, so the next back key reaches the gender panel.
                modalDialog.OnSelectedYes();
                return true;
            }
        }


        // Only the visible panel is considered, and a disabled decide button leaves the key
        // unhandled.
        if (selectGenderObject.activeSelf)
        {
            if (decideGenderButton.isEnabled)
            {
                OnGenderDecideButton();
                return true;
            }
        }
        else if (registUserNameObject.activeSelf)
        {
            if (decideUserNameButton.isEnabled)
            {
                OnUserNameDecideButton();
                return true;
            }
        }
        return false;
    }
}
