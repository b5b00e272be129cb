/*
 * Debug scene that lists twelve tutorial panel ids as clickable labels and shows the chosen panel.
 * Start clones the template label once per entry, binds each clone's click to a handler named by
 * string, and then destroys the template. Each handler asks the TutorialPanelController singleton
 * to show a fixed panel number, 1 to 12 in menu order, and passes the transform of the scene's
 * panel.
 */
using UnityEngine;
using System.Collections.Generic;
using Torteza;

/// <summary>
/// チュートリアルパネルデバッグシーン
/// </summary>
public class SceneDebugTutorialPanel : NativeBaseScene
{
    /// <summary>
    /// Must be assigned in the inspector, because every panel handler dereferences panel.transform.
    /// </summary>
    public UIPanel panel;

    public Transform menuRoot;

    public UILabel baseLabel;

    float menuY = 0;

    public List<UILabel> labelList = new List<UILabel>();
    
    [SerializeField]
    List<UIToggle> serverToggleList = new List<UIToggle>();


    protected override void InitializeScene(bool isAutoLogin)
    {
        base.InitializeScene(isAutoLogin);
    }

    public override void DestroyScene()
    {
        base.DestroyScene();
    }

    void InitializeMenu()
    {
        // Entry order matches the panel numbers that the handlers pass, from 1 here to 12 for the
        // last entry.
        AddMenuLabel("PANEL_ID_ABILITY_BORD", "OnPanelIdAbilityBord");
        AddMenuLabel("PANEL_ID_EQUIPMENT", "OnPanelIdEquipment");
        AddMenuLabel("PANEL_ID_BUILDUP", "OnPanelIdBuildup");
        AddMenuLabel("PANEL_ID_PROMOTER", "OnPanelIdPromoter");
        AddMenuLabel("PANEL_ID_BATTLE_SELECT", "OnPanelIdBattleSelect");
        AddMenuLabel("PANEL_ID_SOLO_BATTLE", "OnPanelIdSoloBattle");
        AddMenuLabel("PANEL_ID_MULTI_BATTLE", "OnPanelIdMultiBattle");
        AddMenuLabel("PANEL_ID_ACHIEVEMENT", "OnPanelIdAchievement");
        AddMenuLabel("PANEL_ID_PROPOSE_GAUGE", "OnPanelIdProposeGauge");
        AddMenuLabel("PANEL_ID_GACHA_1", "OnPanelIdGacha1");
        AddMenuLabel("PANEL_ID_GACHA_2", "OnPanelIdGacha2");
        AddMenuLabel("PANEL_ID_KITSUNEKO", "OnPanelIdKituneko");

        //ベースになったラベルを削除
        if (baseLabel != null)
        {
            // Removed only after all entries are cloned, since AddMenuLabel reads the template and
            // its height.
            GameObject.Destroy(baseLabel.gameObject);
            baseLabel = null;
        }
    }

    void AddMenuLabel(string labelName, string callbackMethod)
    {
        GameObject label = GameObject.Instantiate(baseLabel.gameObject) as GameObject;
        label.transform.parent = menuRoot;
        label.transform.localScale = Vector3.one;
        label.transform.localPosition = new Vector3(0, menuY, 0);
        UILabel uiLabel = label.GetComponent<UILabel>();
        uiLabel.name = labelName;
        uiLabel.text = labelName;

        // A null or empty callback yields a label with no click handler; every entry added above
        // supplies one.
        if (!string.IsNullOrEmpty(callbackMethod)) {
            UIEventTrigger eventTrigger = label.GetComponent<UIEventTrigger> ();
            // If the template already holds a UIEventTrigger, the clone keeps it and no callback
            // is added.
            if (eventTrigger == null) {
                eventTrigger = label.AddComponent<UIEventTrigger> ();
                EventDelegate eventDelegate = new EventDelegate (this, callbackMethod);
                eventTrigger.onClick.Add (eventDelegate);
            }
        }

        labelList.Add(uiLabel);

        // Moves the next entry down by the template height plus 10; with a height of 30, entries
        // land at y = 0, -40, -80.
        menuY -= (baseLabel.height + 10);
    }

    // Use this for initialization
    void Start () {
        //メニュー生成
        if (menuRoot != null && baseLabel != null) {
            InitializeMenu ();
        }
    }
	
	// Update is called once per frame
	void Update () {
	}

    void OnPanelIdAbilityBord() 	{
        // Panel number 1 belongs to the first menu entry; the handlers below continue in the same
        // sequence up to 12.
        TutorialPanelController.getInstance ().setTutorialPanel (1, panel.transform);
    }

    void OnPanelIdEquipment() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (2,panel.transform);
    }
    void OnPanelIdBuildup() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (3,panel.transform);
    }
    void OnPanelIdPromoter() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (4,panel.transform);
    }
    void OnPanelIdBattleSelect() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (5,panel.transform);
    }
    void OnPanelIdSoloBattle() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (6,panel.transform);
    }
    void OnPanelIdMultiBattle() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (7,panel.transform);
    }
    void OnPanelIdAchievement() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (8,panel.transform);
    }
    void OnPanelIdProposeGauge() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (9,panel.transform);
    }
    void OnPanelIdGacha1() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (10,panel.transform);
    }
    void OnPanelIdGacha2() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (11,panel.transform);
    }
    void OnPanelIdKituneko() 	{
        TutorialPanelController.getInstance ().setTutorialPanel (12,panel.transform);
    }
}
