/*
 * Shows the paired-character result panel for the entry returned by GetMyselfProposeTargetResult.
 * SetBattleResultData starts two ApiConnect requests, one for each character ID. Update polls both
 * requests every frame and builds a hidden Spine sprite from each successful response. Once both
 * avatars report loaded, Update shows the two sprites together and plays one motion.
 * SetVisible(true) arms the mark animation, which waits until no fade is playing. Opening the
 * other-results component slides this panel to x = -960 with iTween, and isPlayingResult blocks
 * overlapping slides.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using MiniJSON;
using Belredor.Data;
using Belredor.UnitySpine;

using Torteza.Net;
using static Web.ApiUrl;
using Torteza;

using Web;
using Belredor;


namespace Belredor.Battle
{
  public class ResultSynchronizedFind : MonoBehaviour
  {
    /// <summary>
    /// Uniform local scale given to both created sprites.
    /// </summary>
    private const float SPINE_SCALE = 2.0f;

    /// <summary>
    /// Motion played once (loop false) on both sprites in the same frame.
    /// </summary>
    private const string SPINE_MOTION = "common_synchroresult_1_w";

    /// <summary>
    /// Local x for the slid-away position: closing tweens from 0 to -960, and opening snaps to -960
    /// and tweens back to 0, each over MOVE_SECONDS.
    /// </summary>
    private const float MOVE_RIGHT_POS_X = -960;
    private const float MOVE_SECONDS = 0.5f;

    [SerializeField]
    private ResultSynchronizedOther otherComponent;

    [SerializeField]
    private GameObject currentObj;

    [SerializeField]
    private UIButton proposeButton;
    [SerializeField]
    private UIButton otherResultButton;

    [SerializeField]
    private UISprite findMarkSprite;

    [SerializeField]
    private Transform playerLeftSpineRoot;
    [SerializeField]
    private Transform playerRightSpineRoot;


    [SerializeField]
    private ResultSynchronizedPairView pairView;



    private SpinePlayerSprite findLeftSprite;
    private SpinePlayerSprite findRightSprite;


    /// <summary>
    /// A request is non-null only while in flight. ProcessLeftApi and ProcessRightApi null it as
    /// soon as IsDone, whether the request succeeded or not.
    /// </summary>
    private ApiConnect leftCaharaApi = null;
    private ApiConnect rightCaharaApi = null;


    private BattleResultData resultData;

    private bool isDoneOtherData = false;
    /// <summary>
    /// Latches after both sprites are shown, so Update reveals and animates them only once.
    /// </summary>
    private bool isDoneSpine = false;
    /// <summary>
    /// True from the start of a slide tween until its oncomplete callback. Both slide methods
    /// return early while it is set.
    /// </summary>
    private bool isPlayingResult = false;
    /// <summary>
    /// Armed by SetVisible(true) and consumed by Update, which starts the mark animation at most
    /// once per arming.
    /// </summary>
    private bool isStartMark = false;

    /// <summary>
    /// Set by the scale tween's completion callback; Awake clears it.
    /// </summary>
    public bool isFindMarkAnimationEnd = false;

    void Awake()
    {
      // The mark stays hidden until PlayFindMarkAnimation activates it.
      if (findMarkSprite != null)
      {
        isFindMarkAnimationEnd = false;
        findMarkSprite.gameObject.SetActive(false);
      }
    }


    public void SetBattleResultData(BattleResultData _resultData, bool isTutorial = false)
    {
      resultData = _resultData;

      BattleResultData.SynchroResult synchroResult = resultData.GetMyselfProposeTargetResult();


      // Requests go out only while neither sprite exists, and each null check prevents a duplicate
      // request while one is pending. Later calls only refresh pairView and otherComponent.
      if (findLeftSprite == null && findRightSprite == null)
      {
        string id_1 = "";
        string id_2 = "";
        synchroResult.GetPairCharacterIds(out id_1, out id_2, isTutorial);

        int char_type_1 = 0;
        int char_type_2 = 0;
        // The types are sent only in the tutorial branch; the non-tutorial requests send the
        // character ID alone.
        synchroResult.GetPairCharacterTypes(out char_type_1, out char_type_2);

        if (leftCaharaApi == null)
        {
          leftCaharaApi = new ApiConnect();

          if (isTutorial)
          {
            //チュートリアルバトル
            leftCaharaApi.Init(API_ID.TUTORIAL_BATTLE_USER_INFO, true);
            leftCaharaApi.AddPostParam("user_id", id_1);
            leftCaharaApi.AddPostParam("user_type", char_type_1);
          }
          else
          {
            leftCaharaApi.Init(API_ID.AVATAR_CACHE_INFO, true);
            leftCaharaApi.AddPostParam("character_id", id_1);
          }

          // The response is read later by ProcessLeftApi, which Update calls every frame until
          // IsDone.
          leftCaharaApi.Start();
        }


        if (rightCaharaApi == null)
        {
          rightCaharaApi = new ApiConnect();

          if (isTutorial)
          {
            //チュートリアルバトル
            rightCaharaApi.Init(API_ID.TUTORIAL_BATTLE_USER_INFO, true);
            rightCaharaApi.AddPostParam("user_id", id_2);
            rightCaharaApi.AddPostParam("user_type", char_type_2);
          }
          else
          {
            rightCaharaApi.Init(API_ID.AVATAR_CACHE_INFO, true);
            rightCaharaApi.AddPostParam("character_id", id_2);
          }

          rightCaharaApi.Start();
        }


      }

      // Runs on every call, even when the sprites already exist.
      if (pairView != null)
      {
        pairView.SetPairData(synchroResult);
      }


      if (otherComponent != null)
      {
        otherComponent.SetBattleResultData(resultData);
      }
    }

    public void SetVisible(bool _visible)
    {
      this.gameObject.SetActive(_visible);


      // The mark is armed only when currentObj is assigned and the panel is being shown.
      if (currentObj != null)
      {
        currentObj.SetActive(_visible);

        if (_visible)
        {
          isStartMark = true;
        }
      }

      if (otherComponent != null)
      {
        // The other-results component is hidden whatever _visible is; only OnCompleteClose opens
        // it.
        otherComponent.gameObject.SetActive(false);
      }
    }

    public void EnabledProposeButton()
    {
      if (proposeButton != null)
      {
        // The disabled tint is reset to white here and set to gray in DisableProposeButton.
        proposeButton.disabledColor = Color.white;
        proposeButton.isEnabled = true;
      }
    }
    public void DisableProposeButton()
    {
      if (proposeButton != null)
      {
        proposeButton.disabledColor = Color.gray;
        proposeButton.isEnabled = false;
      }
    }


    public void DisableOtherResultButton()
    {
      if (otherResultButton != null)
      {
        otherResultButton.isEnabled = false;
      }
    }


    private void PlayOpenMyselfResult()
    {
      if (isPlayingResult)
      {
        return;
      }

      this.transform.localPosition = new Vector3(MOVE_RIGHT_POS_X, 0f, 0f);
      // iTween calls OnCompleteOpen by name on this GameObject, so the string must match the
      // method name.
      iTween.MoveTo(this.gameObject, iTween.Hash("x", 0f, "islocal", true, "easetype", "easeOutQuad", "time", MOVE_SECONDS, "oncomplete", "OnCompleteOpen", "oncompletetarget", this.gameObject));

      isPlayingResult = true;
    }

    private void PlayCloseMyselfResult()
    {
      if (isPlayingResult)
      {
        return;
      }

      this.transform.localPosition = Vector3.zero;
      iTween.MoveTo(this.gameObject, iTween.Hash("x", MOVE_RIGHT_POS_X, "islocal", true, "easetype", "easeOutQuad", "time", MOVE_SECONDS, "oncomplete", "OnCompleteClose", "oncompletetarget", this.gameObject));

      isPlayingResult = true;
    }

    public void OnEndFindMarkAnimation()
    {
      isFindMarkAnimationEnd = true;
    }

    /// <summary>
    /// Starts the hand-off to the other results by sliding this panel out; the other component
    /// opens only when that slide finishes.
    /// </summary>
    public void OnOpenResultOther()
    {
      PlayCloseMyselfResult();
    }

    /// <summary>
    /// Registered as otherComponent.CallbackBack, so the other component's back path slides this
    /// panel back to x = 0.
    /// </summary>
    private void OnCloseOtherResult()
    {
      PlayOpenMyselfResult();
    }

    public void OnCompleteOpen()
    {
      isPlayingResult = false;
    }
    public void OnCompleteClose()
    {
      isPlayingResult = false;
      // Opens the other component only after this panel has reached -960, then registers the
      // return callback.
      otherComponent.Open(false);
      otherComponent.CallbackBack = OnCloseOtherResult;
    }


    private void PlayFindMarkAnimation()
    {
      findMarkSprite.gameObject.SetActive(true);
      // The mark starts at scale 6 and shrinks to 1 in x and y over 0.3 s; z is not tweened and
      // stays at 6.
      findMarkSprite.transform.localScale = new Vector3(6, 6, 6);
      iTween.ScaleTo(findMarkSprite.gameObject, iTween.Hash("x", 1f, "y", 1f, "islocal", true, "easetype", "easeOutQuad", "time", 0.3f, "oncomplete", "OnEndFindMarkAnimation", "oncompletetarget", this.gameObject));
    }

    public bool IsDispOther()
    {
      // Checks activeSelf, the component's own active flag, not whether it is active in the
      // hierarchy.
      return otherComponent.gameObject.activeSelf;
    }

    internal void OtherBackKey()
    {
      otherComponent.OnBack();
    }

    // Use this for initialization
    void Start()
    {


    }

    /// <summary>
    /// Once the request is done, builds the sprite only on success, then drops the request either
    /// way. After a failure findLeftSprite stays null, so Update never plays the motion unless
    /// SetBattleResultData runs again while both sprites are still null.
    /// </summary>
    private void ProcessLeftApi()
    {
      if (leftCaharaApi != null)
      {
        if (leftCaharaApi.IsDone)
        {
          if (leftCaharaApi.State == ApiConnect.STATE_SUCCESS)
          {
            PlayerData data = new PlayerData();
            var body_dict = Json.Deserialize(leftCaharaApi.ResponseJson) as IDictionary;
            data.Parse(body_dict);

            // The sprite is created at layer 0 with its weapon hidden and the sprite itself
            // invisible. Update raises it to layer 2 and shows it once its avatar is loaded.
            findLeftSprite = SpinePlayerSprite.Create(data, playerLeftSpineRoot);
            findLeftSprite.gameObject.SetActive(true);
            findLeftSprite.Layer = 0;
            findLeftSprite.transform.localScale = new Vector3(SPINE_SCALE, SPINE_SCALE, SPINE_SCALE);

            findLeftSprite.LoadCommonSkeletonData();

            findLeftSprite.SetVisibleWeapon(false);
            findLeftSprite.SetVisible(false);
          }

          leftCaharaApi = null;
        }
      }
    }
    private void ProcessRightApi()
    {
      if (rightCaharaApi != null)
      {
        if (rightCaharaApi.IsDone)
        {
          if (rightCaharaApi.State == ApiConnect.STATE_SUCCESS)
          {
            PlayerData data = new PlayerData();
            var body_dict = Json.Deserialize(rightCaharaApi.ResponseJson) as IDictionary;
            data.Parse(body_dict);

            findRightSprite = SpinePlayerSprite.Create(data, playerRightSpineRoot);
            findRightSprite.gameObject.SetActive(true);
            findRightSprite.Layer = 0;
            findRightSprite.transform.localScale = new Vector3(SPINE_SCALE, SPINE_SCALE, SPINE_SCALE);
            findRightSprite.LoadCommonSkeletonData();

            findRightSprite.SetVisibleWeapon(false);
            findRightSprite.SetVisible(false);
          }

          rightCaharaApi = null;
        }
      }
    }



    // Update is called once per frame
    void Update()
    {
      ProcessLeftApi();
      ProcessRightApi();
      // Both sprites must exist and report IsDoneAvatar, so they appear and start the motion in
      // the same frame.
      if (!isDoneSpine && findLeftSprite != null && findRightSprite != null)
      {
        if (findLeftSprite.IsDoneAvatar()
          && findRightSprite.IsDoneAvatar())
        {
          findLeftSprite.Layer = 2;
          findLeftSprite.SetVisible(true);
          findLeftSprite.PlayAnimation(SPINE_MOTION, false);

          findRightSprite.Layer = 2;
          findRightSprite.SetVisible(true);
          findRightSprite.PlayAnimation(SPINE_MOTION, false);

          // On low-spec devices, releases unreferenced assets once both avatars have loaded.
          if( AppConfig.isLowSpec )
          {
            UnityEngine.Resources.UnloadUnusedAssets();

          }

          isDoneSpine = true;
        }
      }

      // Holds the armed mark until GameManager reports no fade, then plays it once.
      if (isStartMark && (!GameManager.IsPlayingFade()))
      {
        PlayFindMarkAnimation();

        isStartMark = false;
      }
    }
  }
}
