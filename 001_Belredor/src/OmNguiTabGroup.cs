/*
 * Links the child tabs so that clicking one marks it selected and the rest unselected, then passes
 * the clicked tab on to onSelectedTab.
 */
using UnityEngine;

public class OmNguiTabGroup : MonoBehaviour {
	public EventDelegate onSelectedTab;

	private OmNguiBaseTab[] selectedTabs;

	private void Start ()
	{
		selectedTabs = GetComponentsInChildren<OmNguiBaseTab>();
		if (selectedTabs != null) {
			foreach(OmNguiBaseTab selectedTab in selectedTabs) {
				UIEventTrigger t = selectedTab.gameObject.AddComponent<UIEventTrigger>();
				// The delegate is bound by method name and stores the tab as its argument, so each
				// trigger passes its own tab.
				EventDelegate ed = new EventDelegate(this, "OnSelectedTabItem");
				ed.parameters[0].value = selectedTab;
				t.onClick.Add(ed);
			}
		}
	}

	private void OnSelectedTabItem(OmNguiBaseTab selectedTab)
	{
		foreach(OmNguiBaseTab tab in selectedTabs) {
			if(tab == selectedTab) tab.SetSelected(true);
			else tab.SetSelected(false);
		}
		if(onSelectedTab != null) {
			onSelectedTab.parameters[0].value = selectedTab;
			onSelectedTab.Execute();
		}
	}

	public void SetSelectedAt(int tabIndex)
	{
		// A negative index deselects every tab. Calling this before Start, or with an index that
		// is too large, does nothing.
		if((selectedTabs != null) && (tabIndex < selectedTabs.Length)) {
			int iTab = 0;
			foreach(OmNguiBaseTab tab in selectedTabs) {
				if(iTab == tabIndex) tab.SetSelected(true);
				else tab.SetSelected(false);
				iTab++;
			}
		}
	}
}
