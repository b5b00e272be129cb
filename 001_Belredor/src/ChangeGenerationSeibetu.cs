/*
 * Sets up the gender page of the generation change. Boot stores the shared SceneChangeGeneration,
 * moves the recommend icon over the recommended gender, builds the coloured recommended-bonus text
 * and preselects the recommended gender. The two button handlers write the player's choice into
 * selectedGender on that same scene object. OnNextPage, which the back key also calls, waits for
 * the scene's SetChangeGenerationGender coroutine and then switches to the Staging2 page. Boot
 * must run before any handler, since every handler goes through the scene reference it stores.
 */
using UnityEngine;
using System.Collections;

public class ChangeGenerationSeibetu : MonoBehaviour {
	/// <summary>
	/// Local x positions for the recommend icon: gender 1 uses the negative one and gender 2 the
	/// positive one. Any other value leaves the icon where it was placed.
	/// </summary>
	private const float RECOMMEND_ICON_MAN_X = -114f;
	private const float RECOMMEND_ICON_WOMAN_X = 114f;

	/// <summary>おすすめ報酬に色表記を追加するコードの始端</summary>
	private const string BONUS_COLOR_START = "[CE1E2D]";

	/// <summary>おすすめ報酬に色表記を追加するコードの終端</summary>
	private const string BONUS_COLOR_END = "[-]";

	/// <summary>おすすめ報酬補足説明の色（黒）</summary>
	private const string BONUS_COLOR_BLACK = "[000000]";

	private SceneChangeGeneration ChangeGeneration;
	
	[SerializeField] private UILabel recommendBonusLabel;
	[SerializeField] private GameObject OtokoON;
	[SerializeField] private GameObject OnnaON;
	[SerializeField] private UISprite recommendIcon;
	public void Boot(SceneChangeGeneration _scene) {
		ChangeGeneration = _scene;
		Vector3 pos = recommendIcon.transform.localPosition;
		if (ChangeGeneration.recommendGender == 1) {
			pos.x = RECOMMEND_ICON_MAN_X;
		} else if (ChangeGeneration.recommendGender == 2) {
			pos.x = RECOMMEND_ICON_WOMAN_X;
		}
		recommendIcon.transform.localPosition = pos;
		string bonusBuff = string.Empty;
		// Type 5 gives only the count followed by the money word, so a count of 300 becomes "300"
		// and that word. Type 4 puts the coin word and the count into the reward format. Any other
		// type is cast to ParamType, and its name is looked up by recommendBonusId.
		if (ChangeGeneration.recommendBonusType == 5) {
			bonusBuff = ChangeGeneration.recommendBonusCnt.ToString() + Torteza.Localize.GetWord("param_table_default_game_money");
		} else if (ChangeGeneration.recommendBonusType == 4) {
			bonusBuff = string.Format(Torteza.Localize.GetWord("change_generation_recommend_reward"), Torteza.Localize.GetWord("param_table_default_coin"), ChangeGeneration.recommendBonusCnt);
		} else {
			string name = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)ChangeGeneration.recommendBonusType, ChangeGeneration.recommendBonusId.ToString());
			// A missing name becomes empty, so the format still yields the count.
			if (string.IsNullOrEmpty(name)) { name = string.Empty; }
			bonusBuff = string.Format(Torteza.Localize.GetWord("change_generation_recommend_reward"), name, ChangeGeneration.recommendBonusCnt);
		}
        // The bonus is wrapped in the colour codes and followed by the black code, so any text
        // after it in the outer format shows in black.
        string colorTag = BONUS_COLOR_START + bonusBuff + BONUS_COLOR_END + BONUS_COLOR_BLACK;
        recommendBonusLabel.text = string.Format(Torteza.Localize.GetWord("change_generation_recommend_bonus"), colorTag); ;
		// A value other than 1 or 2 is still stored in selectedGender, but it leaves both markers
		// unchanged.
		SelectGender(ChangeGeneration.recommendGender);
	}
	/// <summary>
	/// Staging2 later casts this stored value directly to the avatar's sex.
	/// </summary>
	private void SelectGender(int Gender) {
		ChangeGeneration.selectedGender = Gender;
		if (ChangeGeneration.selectedGender == 1) {
			OtokoON.SetActive(true);
			OnnaON.SetActive(false);
		} else if (ChangeGeneration.selectedGender == 2) {
			OtokoON.SetActive(false);
			OnnaON.SetActive(true);;
		}
	}
	public void OnSelectOtokoButton() {
		SelectGender(1);
	}
	public void OnSelectOnnaButton() {
		SelectGender(2);
	}
    public void OnNextPage() {
        StartCoroutine(SetNewGenerationGender());
    }

    /// <summary>
    /// Because the coroutine is yielded on, the page change to Staging2 happens only after the
    /// scene's gender coroutine has finished.
    /// </summary>
    IEnumerator SetNewGenerationGender() {
        yield return StartCoroutine(ChangeGeneration.SetChangeGenerationGender());

        ChangeGeneration.ChangePage(SceneChangeGeneration.Page.Staging2);
    }

    public void CallBackKey() {
		OnNextPage();
	}
}
