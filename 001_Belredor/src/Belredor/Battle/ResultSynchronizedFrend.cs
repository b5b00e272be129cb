/*
 * Shows the paired-character result panel for the entry returned by GetMyselfFrendTargetResult,
 * and fills a friend-bonus label. SetBattleResultData starts two avatar-data requests for the
 * pair. Update polls the requests each frame, turns each successful response into a hidden Spine
 * sprite, and reveals and animates both sprites once both avatars have loaded. SetVisible(true)
 * arms a mark animation that starts after any fade ends. Switching to the other-results component
 * uses a 0.5 s iTween slide to x = -960. isPlayingResult blocks a second slide, and the completion
 * callbacks drive each next step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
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
  public class ResultSynchronizedFrend : MonoBehaviour
  {
    /// <summary>
    /// Local scale applied to each created sprite on all three axes.
    /// </summary>
    private const float SPINE_SCALE = 2.0f;

    /// <summary>
    /// Motion started without looping on both sprites at once.
    /// </summary>
    private const string SPINE_MOTION = "common_synchroresult_1_w";

    /// <summary>
    /// x = -960 is where the panel rests while the other results are open; the open slide starts
    /// here and ends at 0.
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

    [SerializeField]
    private UILabel frendBonus;


    private SpinePlayerSprite findLeftSprite;
    private SpinePlayerSprite findRightSprite;


    /// <summary>
    /// In-flight requests. Each one is nulled as soon as it reports IsDone, so a failed request is
    /// dropped rather than retried each frame.
    /// </summary>
    private ApiConnect leftCaharaApi = null;
    private ApiConnect rightCaharaApi = null;


    private BattleResultData resultData;

    private bool isDoneOtherData = false;
    /// <summary>
    /// Prevents Update from showing and animating the sprites more than once.
    /// </summary>
    private bool isDoneSpine = false;
    /// <summary>
    /// Blocks a second slide until the running tween's callback clears it.
    /// </summary>
    private bool isPlayingResult = false;
    /// <summary>
    /// Set when the panel is shown; cleared by Update after it starts the mark animation.
    /// </summary>
    private bool isStartMark = false;

    /// <summary>
    /// Becomes true when the mark's shrink tween finishes.
    /// </summary>
    public bool isFindMarkAnimationEnd = false;

    void Awake()
    {
      if (findMarkSprite != null)
      {
        // The mark starts hidden and is activated only when its animation begins.
        isFindMarkAnimationEnd = false;
        findMarkSprite.gameObject.SetActive(false);
      }
    }


    public void SetBattleResultData(BattleResultData _resultData, bool isTutorial = false)
    {
      resultData = _resultData;

      BattleResultData.SynchroResult synchroResult = resultData.GetMyselfFrendTargetResult();


      // The pair's avatar data is fetched only while neither sprite exists. The null checks on the
      // two requests stop duplicates while a request is still pending.
      if (findLeftSprite == null && findRightSprite == null)
      {
        string id_1 = "";
        string id_2 = "";
        synchroResult.GetPairCharacterIds(out id_1, out id_2, isTutorial);

        int char_type_1 = 0;
        int char_type_2 = 0;
        // Character types are posted only for tutorial requests.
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

          // Completion is picked up by ProcessLeftApi on a later frame.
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

      // The pair view and the other component are updated on every call, not just the first.
      if (pairView != null)
      {
        pairView.SetPairData(synchroResult);
      }


      if (otherComponent != null)
      {
        otherComponent.SetBattleResultData(resultData);
      }

      if ( frendBonus != null )
      {
        // Substitutes the bonus into the label's current text. For example, "Bonus {friend_bonus}"
        // with a bonus of 3 becomes "Bonus 3". The placeholder is gone after the first call, so a
        // later call leaves the text unchanged.
        string bonus_str = frendBonus.text.Replace("{friend_bonus}", resultData.getFriendBonus().ToString() ); 

        frendBonus.text = bonus_str;


      }

    }

    public void SetVisible(bool _visible)
    {
      this.gameObject.SetActive(_visible);


      // The mark is armed only if currentObj is set and _visible is true.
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
        // The other-results component is always deactivated here; it is opened only by
        // OnCompleteClose.
        otherComponent.gameObject.SetActive(false);
      }
    }

    public void EnabledProposeButton()
    {
      if (proposeButton != null)
      {
        // The disabled tint is white here and gray in DisableProposeButton.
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
      // Returns without moving while another slide is running.
      if (isPlayingResult)
      {
        return;
      }

      this.transform.localPosition = new Vector3(MOVE_RIGHT_POS_X, 0f, 0f);
      // The oncomplete value is a method name looked up on this GameObject, so renaming
      // OnCompleteOpen breaks the callback.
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
    /// Slides this panel out first; the other component is opened only from OnCompleteClose.
    /// </summary>
    public void OnOpenResultOther()
    {
      PlayCloseMyselfResult();
    }

    /// <summary>
    /// Hooked up as otherComponent.CallbackBack so leaving the other results slides this panel back
    /// in.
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
      // Runs after this panel is fully at -960. The callback is registered so the other component
      // can bring this panel back.
      otherComponent.Open(false);
      otherComponent.CallbackBack = OnCloseOtherResult;
    }


    private void PlayFindMarkAnimation()
    {
      findMarkSprite.gameObject.SetActive(true);
      // The mark shrinks from scale 6 to 1 in x and y over 0.3 s, and z remains 6. On completion
      // iTween calls OnEndFindMarkAnimation on this GameObject.
      findMarkSprite.transform.localScale = new Vector3(6, 6, 6);
      iTween.ScaleTo(findMarkSprite.gameObject, iTween.Hash("x", 1f, "y", 1f, "islocal", true, "easetype", "easeOutQuad", "time", 0.3f, "oncomplete", "OnEndFindMarkAnimation", "oncompletetarget", this.gameObject));
    }

    public bool IsDispOther()
    {
      // Reads the other component's own activeSelf flag.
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
    /// Polled every frame. On success it parses the JSON into PlayerData and creates the left
    /// sprite. The request is cleared whatever the outcome, and a failure leaves findLeftSprite
    /// null, which keeps Update from ever showing the pair.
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

            // The sprite is hidden at layer 0 with no weapon until Update reveals it at layer 2.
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
      // Waits until both sprites exist and both avatars are loaded, so the pair appears together.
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

          // Low-spec devices free unreferenced assets after both avatars are loaded.
          if( AppConfig.isLowSpec )
          {
            UnityEngine.Resources.UnloadUnusedAssets();

          }

          isDoneSpine = true;
        }
      }

      // The armed mark waits until no fade is playing, then starts exactly once.
      if (isStartMark && (!GameManager.IsPlayingFade()))
      {
        PlayFindMarkAnimation();

        isStartMark = false;
      }
    }
  }
}
