using UnityEngine;

/// <summary>
/// 탭클릭시 이미지 변화가 필요한 경우 사용. 좌우 버튼클릭시 이미지 선택 상태 변화시
///  => OmNguiBaseTabSync.cs
/// </summary>
public class OmNguiBaseTab : MonoBehaviour
{
	public	bool		selected;

	/// <summary>
	/// Selects the tab.
	/// </summary>
	public virtual void SetSelected (bool _selected)
	{
		// Only stores the flag; subclasses override to change visuals.
		selected = _selected;
	}
}
