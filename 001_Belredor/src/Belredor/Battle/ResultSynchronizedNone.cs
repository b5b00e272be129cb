/*
 * Shows the player's own Spine sprite in place of a pair and forwards the result data to the
 * other-results component. The first SetVisible call with currentObj assigned creates the sprite
 * hidden from the player data held in OmGlobalValues. Update later shows the sprite and plays the
 * no-result motion once its avatar has loaded. The panel slides to x = -960 and back with iTween;
 * isPlaying blocks overlapping slides, and the completion callback opens the other component.
 */
using UnityEngine;
using MiniJSON;
using Belredor.Data;
using Belredor.UnitySpine;

using Torteza.Net;
using Torteza;

using Web;
using Belredor;


namespace Belredor.Battle
{
  public class ResultSynchronizedNone : MonoBehaviour
  {
    /// <summary>
    /// Local scale for the player's sprite, larger than the 2.0 used by the pair panels.
    /// </summary>
    private const float MYSELF_SCALE = 2.5f;

    private const string MYSELF_NONE_MOTION = "common_synchroresult_non";

    private const float MOVE_RIGHT_POS_X = -960;
    private const float MOVE_SECONDS = 0.5f;


    [SerializeField]
    private GameObject currentObj;

    [SerializeField]
    private ResultSynchronizedOther otherComponent;

    [SerializeField]
    private Transform myselfSpineRoot;

    private SpinePlayerSprite sprite;

    /// <summary>
    /// Latches once the sprite has been shown and animated.
    /// </summary>
    public bool isDoneSpine = false;

    private bool isPlaying = false;


    public void SetBattleResultData(BattleResultData _resultData, bool isTutorial = false)
    {
      // Only forwards the data; this panel makes no requests of its own.
      if (otherComponent != null)
      {
        otherComponent.SetBattleResultData(_resultData);
      }
    }

    public void SetVisible(bool _visible)
    {
      this.gameObject.SetActive(_visible);


      if (currentObj != null)
      {
        currentObj.SetActive(_visible);

        // The sprite is created once, and later SetVisible calls reuse it.
        if (sprite == null)
        {
          sprite = SpinePlayerSprite.Create(OmGlobalValues.GetInstance().GetMyselfPlayerData(), myselfSpineRoot);

          sprite.gameObject.SetActive(true);
          sprite.Layer = 0;
          sprite.transform.parent = myselfSpineRoot;
          sprite.SetGameObjectLayer(myselfSpineRoot.gameObject.layer);

          sprite.transform.localPosition = Vector3.zero;
          // The sprite is placed at the root's origin at 2.5x, hidden and without its weapon,
          // until Update reveals it.
          sprite.transform.localScale = new Vector3(MYSELF_SCALE, MYSELF_SCALE, MYSELF_SCALE);

          sprite.LoadCommonSkeletonData();

          sprite.SetVisibleWeapon(false);
          sprite.SetVisible(false);
        }

      }

      if (otherComponent != null)
      {
        // Always hidden here; OnCompleteClose is the only place it is opened.
        otherComponent.gameObject.SetActive(false);
      }
    }

    private void PlayOpen()
    {
      if (isPlaying)
      {
        return;
      }

      this.transform.localPosition = new Vector3(MOVE_RIGHT_POS_X, 0f, 0f);
      // iTween calls OnCompleteOpen by name on this GameObject, which clears isPlaying.
      iTween.MoveTo(this.gameObject, iTween.Hash("x", 0f, "islocal", true, "easetype", "easeOutQuad", "time", MOVE_SECONDS, "oncomplete", "OnCompleteOpen", "oncompletetarget", this.gameObject));

      isPlaying = true;
    }
    private void PlayClose()
    {
      if (isPlaying)
      {
        return;
      }

      this.transform.localPosition = Vector3.zero;
      iTween.MoveTo(this.gameObject, iTween.Hash("x", MOVE_RIGHT_POS_X, "islocal", true, "easetype", "easeOutQuad", "time", MOVE_SECONDS, "oncomplete", "OnCompleteClose", "oncompletetarget", this.gameObject));

      isPlaying = true;
    }


    public void OnOpenResultOther()
    {
      PlayClose();
    }

    private void OnCloseOtherResult()
    {
      PlayOpen();
    }

    public void OnCompleteOpen()
    {
      isPlaying = false;
    }
    /// <summary>
    /// Clears the slide guard, opens the other component, and registers OnCloseOtherResult so
    /// backing out slides this panel in again.
    /// </summary>
    public void OnCompleteClose()
    {
      isPlaying = false;
      otherComponent.Open(false);
      otherComponent.CallbackBack = OnCloseOtherResult;
    }

    public bool IsDispOther()
    {
      return otherComponent.gameObject.activeSelf;
    }

    public void OtherBackKey()
    {
      otherComponent.OnBack();
    }

    // Use this for initialization
    void Start()
    {


    }



    // Update is called once per frame
    void Update()
    {
      // Once the avatar has loaded, plays the motion once without looping, moves the sprite to
      // layer 1 and shows it, all in one frame.
      if (!isDoneSpine && sprite != null)
      {
        if (sprite.IsDoneAvatar())
        {
          sprite.PlayAnimation(MYSELF_NONE_MOTION, false);
          sprite.Layer = 1;
          sprite.SetVisible(true);

          isDoneSpine = true;
        }
      }
    }
  }
}
