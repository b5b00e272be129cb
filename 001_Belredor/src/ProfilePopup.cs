/*
 * Fills the profile popup from the shared Profile component's ProfileParam and handles its two
 * buttons. ProfilePopupUpdate first picks the own-profile or other-user layout by comparing the
 * viewed user ID with the logged-in one. It then writes identity, stats, skill, attribute and
 * weapon points into the labels. The avatar-change button closes the header menu and fades to
 * black before it switches scenes and destroys the Profile object; the matching-word button hands
 * off to Profile.
 */
using UnityEngine;
using System;
using Account;
using Web;

public class ProfilePopup :MonoBehaviour
{
    /// <summary>
    /// Attribute ids that route AttributeList entries to their labels; any other id falls to the
    /// default case and is ignored.
    /// </summary>
    private const int FireNumber = 2;
    private const int WaterNumber = 3;
    private const int WoodNumber = 4;
    private const int MetalNumber = 5;
    private const int SoilNumber = 6;

    /// <summary>
    /// Source of every displayed value; the methods here read it without null checks, so it must be
    /// assigned in the inspector.
    /// </summary>
    [SerializeField]
    private Profile Profi;

    // 自分と他人の切り替え
    [SerializeField, Header("自分と他人とでの表示の切り替え")]
    private GameObject NameButton;

    [SerializeField]
    private GameObject CommentButton;

    [SerializeField]
    private GameObject AvatarChangeButton;

    [SerializeField]
    private GameObject Matching;

    // 他の結果によって変わる座標の基準
    [SerializeField]
    private GameObject SpineRoot;

    [SerializeField]
    private GameObject Slide;

    /// <summary>
    /// Its height switches between 1050 for the own profile and 964 for another user, so the window
    /// shrinks by 86 when the edit controls are hidden.
    /// </summary>
    [SerializeField]
    private UISprite Window;

    /// <summary>
    /// 自分のユーザー情報を見たときのスライドのY座標
    /// </summary>
    private float myUserSlideY;

    /// <summary>
    /// 自分のユーザー情報を見たときのスパインのY座標
    /// </summary>
    private float myUserSpineRootY = 138.0f;


    /// <summary>
    /// 自分のユーザー情報を見たときの情報表示ウィンドウのサイズ
    /// </summary>
    private int myUserSizeY = 1050;

    [SerializeField, Header("名前")]
    private UILabel UserID;

    [SerializeField]
    private UILabel Runk;

    [SerializeField]
    private UILabel PleyerName;

    // コメント
    [SerializeField, Header("コメント")]
    private UILabel CommentLabel;


    // ステータス
    [Header("ステータス"), SerializeField]
    private UILabel TotalPower;

    [SerializeField]
    private UILabel Attack;

    [SerializeField]
    private UILabel JuAttack;

    [SerializeField]
    private UILabel Diffence;

    [SerializeField]
    private UILabel JuDiffence;

    [SerializeField]
    private UILabel HP;

    /// <summary>
    /// 秘伝スキルアイコン
    /// </summary>
    [SerializeField, Header("秘伝スキル")]
    private UISprite Icon;

    [SerializeField]
    private UILabel SkillName;

    // 属性
    [SerializeField, Header("属性")]
    private UILabel FirePt;

    [SerializeField]
    private UILabel WoodPt;

    [SerializeField]
    private UILabel WaterPt;

    [SerializeField]
    private UILabel MetalPt;

    [SerializeField]
    private UILabel SoilPt;

    // 武器
    [SerializeField, Header("武器")]
    private UILabel Twohanded;

    [SerializeField]
    private UILabel Fight;

    [SerializeField]
    private UILabel Polearm;

    [SerializeField]
    private UILabel Magic;

    [SerializeField]
    private UILabel Double;

    /// <summary>
    /// 他人のユーザー情報を見たときのスパインのY座標
    /// </summary>
    private float UserSpineRootY = 100.0f;

    /// <summary>
    /// 他人のユーザー情報を見たときのスライドのY座標
    /// </summary>
    private float UserSlideY = -46.0f;

    /// <summary>
    /// 他人のユーザー情報を見たときの情報表示ウィンドウのサイズ
    /// </summary>
    private int UserSizeY = 964;

    // 出会い
    [Header("出会いの言"), SerializeField]
    public UILabel MatchingLabel;


    /// <summary>
    /// Must run after Profi.ProfileParam is filled, since it only writes labels and positions and
    /// fetches nothing. For the own profile, the four edit controls are shown, the spine root goes
    /// to y 138, the slide to y 0 (myUserSlideY keeps its default) and the window to 1050. For
    /// another user, the controls are hidden, the spine root goes to 100, the slide to -46 and the
    /// window to 964.
    /// </summary>
    public void ProfilePopupUpdate()
    {
        // Only y is replaced with an absolute value and x and z are kept, so calling this
        // repeatedly does not make the layout drift.
        if (Profi.ProfileParam.myUserID == Profile.GetUserID())
        {
            // 自分のプロフィール
            NameButton.SetActive(true);
            CommentButton.SetActive(true);
            AvatarChangeButton.SetActive(true);
            Matching.SetActive(true);
            SpineRoot.transform.localPosition = new Vector3(SpineRoot.transform.localPosition.x, myUserSpineRootY, SpineRoot.transform.localPosition.z);
            Slide.transform.localPosition = new Vector3(Slide.transform.localPosition.x, myUserSlideY, Slide.transform.localPosition.z);
            Window.height = myUserSizeY;
        }

        else
        {
            // 他人のプロフィール
            NameButton.SetActive(false);
            CommentButton.SetActive(false);
            AvatarChangeButton.SetActive(false);
            Matching.SetActive(false);
            SpineRoot.transform.localPosition = new Vector3(SpineRoot.transform.localPosition.x, UserSpineRootY, SpineRoot.transform.localPosition.z);
            Slide.transform.localPosition = new Vector3(Slide.transform.localPosition.x, UserSlideY, Slide.transform.localPosition.z);
            Window.height = UserSizeY;
        }

        // ユーザーID
        UserID.text = Profi.ProfileParam.userID.ToString();

        // 世代
        Runk.text = Profi.ProfileParam.generationCnt.ToString() + "代目";

        // 名前
        PleyerName.text = Profi.ProfileParam.name;

        // コメント
        CommentLabel.text = Profi.ProfileParam.selfIntroduction.ToString();

        // 総合得点
        TotalPower.text = Profi.ProfileParam.totalPower.ToString();

        // 攻撃力
        Attack.text = Profi.ProfileParam.atk.ToString();

        JuAttack.text = Profi.ProfileParam.mAtk.ToString();

        // 守備力
        Diffence.text = Profi.ProfileParam.def.ToString();

        JuDiffence.text = Profi.ProfileParam.mDef.ToString();

        // 体力
        HP.text = Profi.ProfileParam.hp.ToString();

        // スキルアイコン
        Icon.spriteName = GetAttributeIcon(Profi.ProfileParam.PersonList.id);

        // 秘伝スキル名
        SkillName.text = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.PersonAbility, Profi.ProfileParam.PersonList.id.ToString());

        // 相性のためにfor文
        for (int i = 0; i < Profi.ProfileParam.AttributeList.Count; i++)
        {
            // Each entry's id picks the label, and ids outside 2 to 6 are skipped. A label whose
            // id is absent keeps its previous text, so a reused popup can still show the last
            // user's value.
            switch (Profi.ProfileParam.AttributeList[i].id)
            {
                case FireNumber:
                    FirePt.text = Profi.ProfileParam.AttributeList[i].pnt.ToString();
                    break;

                case WaterNumber:
                    WaterPt.text = Profi.ProfileParam.AttributeList[i].pnt.ToString();
                    break;

                case WoodNumber:
                    WoodPt.text = Profi.ProfileParam.AttributeList[i].pnt.ToString();
                    break;

                case MetalNumber:
                    MetalPt.text = Profi.ProfileParam.AttributeList[i].pnt.ToString();
                    break;

                case SoilNumber:
                    SoilPt.text = Profi.ProfileParam.AttributeList[i].pnt.ToString();
                    break;

                default:
                    break;
            }
        }

        // Same routing for weapon proficiency, keyed by type 1 to 5 (two-handed, fight, polearm,
        // magic, double); other types are ignored and leave their labels unchanged.
        for (int i = 0; i < Profi.ProfileParam.DexterityList.Count; i++)
        {
            switch(Profi.ProfileParam.DexterityList[i].type)
            {
                case 1:
                    Twohanded.text = Profi.ProfileParam.DexterityList[i].pnt.ToString();
                    break;

                case 2:
                    Fight.text = Profi.ProfileParam.DexterityList[i].pnt.ToString();
                    break;

                case 3:
                    Polearm.text = Profi.ProfileParam.DexterityList[i].pnt.ToString();
                    break;

                case 4:
                    Magic.text = Profi.ProfileParam.DexterityList[i].pnt.ToString();
                    break;

                case 5:
                    Double.text = Profi.ProfileParam.DexterityList[i].pnt.ToString();
                    break;

                default:
                    break;
            }
        }


        // 出会い
        MatchingLabel.text = Profi.ProfileParam.userCode;
    }

    // 属性によってアイコンを変化
    private string GetAttributeIcon(int id)
    {
        // Ids come in blocks of eight per element, with the last two of each block marked rare: 1
        // to 8 fire, 9 to 16 water, 17 to 24 wood, 25 to 32 metal, 33 to 40 earth, and 41 and 42
        // none. For example, 15 gives icon_attribute_water_rare and 10 gives icon_attribute_water.
        // An id of 0 or 43 matches no block and returns the bare prefix icon_attribute_.
        string iconName = "icon_attribute_";

        // 火
        if ((id >= 1) && (id <= 8))
        {
            iconName += "fire";

            if ((id == 7) || (id == 8))
            {
                iconName += "_rare";
            }
        }

        // 水
        if ((id >= 9) && (id <= 16))
        {
            iconName += "water";

            if ((id == 15) || (id == 16))
            {
                iconName += "_rare";
            }
        }

        // 木
        if ((id >= 17) && (id <= 24))
        {
            iconName += "wood";

            if ((id == 23) || (id == 24))
            {
                iconName += "_rare";
            }
        }

        // 金
        if ((id >= 25) && (id <= 32))
        {
            iconName += "metal";

            if ((id == 31) || (id == 32))
            {
                iconName += "_rare";
            }
        }

        // 地
        if ((id >= 33) && (id <= 40))
        {
            iconName += "earth";

            if ((id == 39) || (id == 40))
            {
                iconName += "_rare";
            }
        }

        if ((id == 41) || (id == 42))
        {
            iconName += "none";
        }

        return iconName;
    }

    /// <summary>
    /// 出会いの言を編集するボタン
    /// </summary>
    public void OnBtnUpdate()
    {
        Profi.AccessMatchingInput();
    }

    /// <summary>
    /// アバターの着せ替えボタン
    /// </summary>
    public void OnAvatarChangeButton()
    {
        // Resets the header menu to its list page and closes it, then ends any running fade so the
        // 0.15 s black-out starts from a clean state. The black-out's callback performs the scene
        // change.
        Header.GetInstance().HeaderMenuObj.GetComponent<HeaderMenu> ().ChangePage (HeaderMenu.Page.MENU_LIST);
        Header.GetInstance().HeaderMenuObj.GetComponent<HeaderMenu> ().MenuClose();
        GameManager.EndFade();
        GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeSceneAvatar);
    }

    private void ChengeSceneAvatar()
    {
        // Runs as the black-out's completion callback, so the scene change itself uses no fade. It
        // then destroys the Profile object, which removes this popup's data source.
        GameManager.ChangeScene(GameManager.Scene.Avatar, GameManager.Fade.None, 0.5f, 0,true);
        Destroy( Profi.gameObject );
    }
}
