/*
 * Fills the honeymoon result screen's two bonus rows, reveals the next button with a scale-in once
 * the result view ends, and then leaves for the generation-change scene. Leaving closes the battle
 * socket and removes this observer, and the back key takes the same path.
 */
using Account;
using Belredor.Data;
using Belredor.Gui;
using UnityEngine;
using Torteza;

public class SceneHoneymoonQuestResult : SceneBaseBattleResult {
    [SerializeField]
    private UILabel boostTitleLabel;
    [SerializeField]
    private UILabel boostBonusLabel;
    [SerializeField]
    private UILabel repaymentTitleLabel;
    [SerializeField]
    private UILabel repaymentBonusLabel;

	protected override void SetResultInfo() {
		base.SetResultInfo();
		
        // When there is no boost bonus, both boost labels are hidden and the repayment labels move
        // into their positions. A repayment of 5 with a boost of 0 therefore shows in the first
        // row without a gap.
        if (resultData.BoostBonusAbilityPoint > 0)
        {
            this.boostBonusLabel.text = string.Format(Localize.GetWord("result_bonus_ability_point"), this.resultData.BoostBonusAbilityPoint);
        }
        else
        {
            this.boostTitleLabel.gameObject.SetActive(false);
            this.boostBonusLabel.gameObject.SetActive(false);
            this.repaymentTitleLabel.transform.localPosition = this.boostTitleLabel.transform.localPosition;
            this.repaymentBonusLabel.transform.localPosition = this.boostBonusLabel.transform.localPosition;
        }
        if (resultData.RepaymentBonusAbilityPoint > 0)
        {
            this.repaymentBonusLabel.text = string.Format(Localize.GetWord("result_bonus_ability_point"), this.resultData.RepaymentBonusAbilityPoint);
        }
        else
        {
            this.repaymentTitleLabel.gameObject.SetActive(false);
            this.repaymentBonusLabel.gameObject.SetActive(false);
        }
	}

	protected override void OnEndResultView() {
		base.OnEndResultView();
        this.ShowToGeneration();
	}
    
    public override void OnToNextFromResult()
    {
        base.OnToNextFromResult();
        Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
        Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
        GameManager.ChangeScene(GameManager.Scene.ChangeGeneration, GameManager.Fade.WhiteOut, 0.5f, 0, true);
    }
    
    //===============================================================
    // オーバーライド
    //===============================================================

    public override void OnBackKey()
    {
        OnToNextFromResult();
    }
    
    //総帥交代出力
    private void ShowToGeneration() {
        // The button is activated at scale zero and grown to 1 over 0.1 s. iTween then calls
        // OnCompleteShowGeneration by name on this object, which enables the press-scale component
        // only after the tween ends.
        this.closeToNextButton.gameObject.SetActive(true);
        this.closeToNextButton.transform.localScale = Vector3.zero;
        iTween.ScaleTo( this.closeToNextButton.gameObject
		               , iTween.Hash(
                                    "x", 1
                                  , "y", 1
                                  , "z", 1
                                  , "time", 0.1f
                                  , "islocal", true
                                  , "oncomplete", "OnCompleteShowGeneration"
                                  , "oncompletetarget", this.gameObject
                                  )
                        );
        // WaitNext is set at once, not when the tween completes.
        this.state = State.WaitNext;
    }
    private void OnCompleteShowGeneration() {
        // The guards let the callback arrive safely after the button or its component is gone.
        if (this.closeToNextButton != null) {
            OmNguiButtonScale buttonScale = closeToNextButton.GetComponent<OmNguiButtonScale>();
            if (buttonScale != null) {
                buttonScale.enabled = true;
            }
        }
    }
}
