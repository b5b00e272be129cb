/*
 * Yes on the completion page fetches the confirmation again, returning to a refreshed expansion
 * popup.
 */
using UnityEngine;

public class PossessionExpansionCompletion : MonoBehaviour{

  [SerializeField]
  private PossessionExpansion Expansion;

  public void OnBtnYes()
  {
    Expansion.AccessExpansion();
  }
}
