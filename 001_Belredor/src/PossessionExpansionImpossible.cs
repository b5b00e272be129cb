/*
 * Yes on the impossible-expansion page switches back to the expansion popup page.
 */
using UnityEngine;

public class PossessionExpansionImpossible : MonoBehaviour{

  [SerializeField]
  private PossessionExpansion Expansion;

  public void OnBtnYes()
  {
    Expansion.ChangePage(PossessionExpansion.Page.EXPANSION_POPUP);
  }
}
