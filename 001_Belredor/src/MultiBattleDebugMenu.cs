/*
 * Debug buttons for the multiplayer battle screen. Two buttons toggle the background effect and
 * the background menu, and each menu entry swaps the background texture by number. The chosen
 * entry's label turns yellow and the previously chosen one returns to the default color.
 */
using System;
using UnityEngine;
using Belredor.Data;
using Torteza.Resource;

/// <summary>
/// マルチバトルのデバッグメニュークラス
/// </summary>
public class MultiBattleDebugMenu : MonoBehaviour
{
    // 定数
    // ----------------------------------------------------
    private static Color DEFAULT_COLOR = new Color(0.24313726f, 1f, 0f);

    private static Color SELECT_COLOR = Color.yellow;

    /// <summary>リソースパス</summary>
    private const string RESOURCE_PATH = "Atlas/MultiBattle/Bg";

    // メンバー変数
    // ----------------------------------------------------

    /// <summary>出現城背景入力メニュールートオブジェクト</summary>
    public GameObject bgMenuRootObj;

    /// <summary>背景用の画像</summary>
    public UITexture bgTexture;

    /// <summary>背景エフェクトオブジェクト</summary>
    public GameObject bgEffectObj;

    /// <summary>選択しているラベル</summary>
    public UILabel selectLabel;


    // 呼ばれる各種メソッド達
    // ----------------------------------------------------

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    // 背景エフェクトボタン
    public void OnToggleBgEffect()
    {
        if (bgEffectObj != null)
        {
            // Each press flips the object's own active flag; with a null reference the button does
            // nothing.
            bgEffectObj.SetActive(!bgEffectObj.activeSelf);
        }
    }

    // 背景メニューボタン
    public void OnToggleBgMenu()
    {
        if (bgMenuRootObj != null)
        {
            bgMenuRootObj.SetActive(!bgMenuRootObj.activeSelf);
        }
    }

    // 背景を変更する
    public void OnChangeBg(GameObject selectObj)
    {
        if (bgTexture == null)
        {
            return;
        }

        string menuStr = selectObj.name;

        // Menu object names carry the id, so Menu3 gives 3. A name that does not parse leaves both
        // the highlight and the texture unchanged.
        string idStr = menuStr.Replace("Menu", string.Empty);
        int id = 0;


        UILabel label = selectObj.GetComponent<UILabel>();

        if (int.TryParse(idStr, out id))
        {
            // The highlight moves only when selectLabel already points at a label; if it starts
            // null, highlighting never begins.
            if (selectLabel != null && label != null)
            {
                selectLabel.color = DEFAULT_COLOR;
                label.color = SELECT_COLOR;
                selectLabel = label;
            }

            // D2 pads to at least two digits: id 3 loads Atlas/MultiBattle/Bg/castle_03, and id 12
            // loads castle_12.
            string fileName = string.Format("castle_{0:D2}", id);
            string resourcePath = RESOURCE_PATH + "/" + fileName;

            bgTexture.mainTexture = ResourceManager.LoadLocalImage(resourcePath, false);
        }

    }
}
