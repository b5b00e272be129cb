/*
 * Hosts the equipment upgrade and evolution pages, shows one of them according to the scene's view
 * state, and forwards reload and back-key requests to the page in use.
 */
using UnityEngine;

/// <summary>
/// 装備品強化＆進化のページ.
/// </summary>
public class EquipBuildEvo : MonoBehaviour
{
	/// <summary>
	/// シーン.
	/// </summary>
	private SceneEquipment sceneEquipment;
	
	[SerializeField]
	private EquipBuildUp buildUpObject;
	
	[SerializeField]
	private EquipEvolution evolutionObject;

	/// <summary>
	/// 起動処理.
	/// </summary>
	public void Boot(SceneEquipment _scene, EquipmentDetail _detail)
	{
		// 先に更新する.
		sceneEquipment = _scene;
		// Exactly one child page is activated and booted; for any other view state both pages keep
		// their current active state and neither is booted.
		if (sceneEquipment.GetViewState() == SceneEquipment.ViewState.BuildUp) {
			buildUpObject.gameObject.SetActive(true);
			evolutionObject.gameObject.SetActive(false);
			buildUpObject.Boot(sceneEquipment, _detail);
		} else if (sceneEquipment.GetViewState() == SceneEquipment.ViewState.Evolution) {
			evolutionObject.gameObject.SetActive(true);
			buildUpObject.gameObject.SetActive(false);
			evolutionObject.Boot(sceneEquipment, _detail);
		}
	}

	/// <summary>
	/// リストの更新依頼.
	/// </summary>
	public void CallReloadList()
	{
		// Only the upgrade page has a list to reload; with the evolution page active this does
		// nothing.
		if (buildUpObject.gameObject.activeSelf) {
			EquipBuildUp build = buildUpObject.GetComponent<EquipBuildUp>();
			if (build != null) {
				build.CallReloadList();
			}
		}
	}

	/// <summary>
	/// バックキー呼び出し.
	/// </summary>
	public void CallOnBackKey()
	{
		// Whenever the upgrade page is inactive, the back key goes to the evolution page, whatever
		// the view state is.
		if (buildUpObject.gameObject.activeSelf) {
			EquipBuildUp build = buildUpObject.GetComponent<EquipBuildUp>();
			if (build != null) {
				build.CallOnBackKey();
			}
		} else {
			EquipEvolution evolution = evolutionObject.GetComponent<EquipEvolution>();
			if (evolution != null) {
				evolution.CallOnBackKey();
			}
		}
	}
}
