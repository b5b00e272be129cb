/*
 * One row in the stage list, filled from SceneMultiSelect.AreaList at the index given to Init. The
 * scene is found by the object name in SceneMultiSelectName, and if it is missing the row stays
 * blank and touches do nothing. A touch makes that area the selection, fills the confirmation page
 * and switches to it.
 */
using UnityEngine;
using Torteza.Resource;

public class MultiSelectStageItem : MonoBehaviour{
    /// <summary>
    /// Index into MultiSelect.AreaList; it is also the row's position in the list.
    /// </summary>
    private int myListNumber;

    /// <summary>
    /// Set only when Init finds the scene object and its SceneMultiSelect component.
    /// </summary>
    private SceneMultiSelect    MultiSelect;
    public UILabel          Name;           
    public UILabel          Stamina;       
    public UILabel          Wave;
    public UISprite[]       Attribute;
    /// <summary>
    /// Indexed by attribute value; 0 and 1 give empty sprite names.
    /// </summary>
    private string[] attributeSprite =  new string[] { 
                                                                    string.Empty, 
                                                                    string.Empty,
                                                                    "icon_att_fire", 
                                                                    "icon_att_water", 
                                                                    "icon_att_wood", 
                                                                    "icon_att_metal", 
                                                                    "icon_att_earth" 
                                                                };                          // 属性IconのSprite名
    public GameObject       IconClear;
    public GameObject       IconNew;
    /// <summary>
    /// Name of the object that holds SceneMultiSelect, looked up with GameObject.Find.
    /// </summary>
    public string           SceneMultiSelectName = "SceneRoot";
    /// <summary>
    /// Narrower than the confirmation page's spacing of 64.
    /// </summary>
    private float attributeIconSpace = 58;                        // 属性Icon間の空白

    /// <summary>
    /// Rows are freshly cloned by MultiSelectStageSelect.Init, so the icons start from the
    /// template's positions.
    /// </summary>
    public void Init(int ListNumber)
    {
        myListNumber = ListNumber;

        // ノードの取得
        GameObject SceneData = GameObject.Find(SceneMultiSelectName);
        if (SceneData)
        {   // コンポーネントの取得
            SceneMultiSelect SM = SceneData.GetComponent<SceneMultiSelect>();
            if (SM)
            {   // 登録
                MultiSelect = SM;

                Name.text = MultiSelect.AreaList[myListNumber].name;
                Stamina.text = MultiSelect.AreaList[myListNumber].stamina.ToString();
                Wave.text = MultiSelect.AreaList[myListNumber].waveSize.ToString();

                float start = 0;
                if (MultiSelect.AreaList[ListNumber].Attributes.Count > 0)
                {
                    // With 3 attributes, start = (2 * 58) / 2 = 58, shifting the icons by -58, 0
                    // and 58 from their template x.
                    start = ((MultiSelect.AreaList[ListNumber].Attributes.Count - 1) * attributeIconSpace) / 2;
                }
                // 属性
                for (int i = 0; i < MultiSelect.AreaList[ListNumber].Attributes.Count; i++)
                {
                    Attribute[i].gameObject.SetActive(true);
                    Attribute[i].spriteName = attributeSprite[MultiSelect.AreaList[ListNumber].Attributes[i]];
                    Attribute[i].gameObject.transform.localPosition = new Vector3(Attribute[i].gameObject.transform.localPosition.x - start + (attributeIconSpace * i), Attribute[i].gameObject.transform.localPosition.y, Attribute[i].gameObject.transform.localPosition.z);
                }

                // The clear badge takes priority: a cleared area never shows NEW even when isNew
                // is 1.
                if (MultiSelect.AreaList[ListNumber].isClear == 1)
                {
                    IconClear.SetActive(true);
                    IconNew.SetActive(false);
                }
                else if (MultiSelect.AreaList[ListNumber].isNew == 1)
                {
                    IconClear.SetActive(false);
                    IconNew.SetActive(true);
                }
                else
                {
                    IconClear.SetActive(false);
                    IconNew.SetActive(false);
                }

            }
        }
    }

    public void StageItemTouch(){
        if(MultiSelect)
        {
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01,-1f);
            // SelectArea must be set before Confirmation.Init, which reads it, and the page is
            // shown only after it is filled.
            MultiSelect.SelectArea = MultiSelect.AreaList[myListNumber];

            MultiSelect.Confirmation.Init();
            MultiSelect.ChengePage(SceneMultiSelect.Page.CONFIRMATION);
        }
    }
}
