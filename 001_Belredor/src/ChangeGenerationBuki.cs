/*
 * Button handler that tells the shared SceneChangeGeneration page controller to switch to its
 * Shikiban page when OnNextPage is invoked.
 */
using UnityEngine;

public class ChangeGenerationBuki : MonoBehaviour {

	[SerializeField]
    private SceneChangeGeneration	ChangeGeneration	= null;
	
	
	//----------------------------------------------------------------------------
	// Use this for initialization
	private void Start(){
	}
	
	//=====================================
	/// <summary>
	/// ボタンタッチした際の処理.
	/// </summary>
	public void OnNextPage(){
        ChangeGeneration.ChangePage(SceneChangeGeneration.Page.Shikiban);
    }
}
