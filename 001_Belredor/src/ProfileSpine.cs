/*
 * Loads a user's avatar Spine as a child of this object and shows it. AccessSprite starts a
 * coroutine that sends the avatar user-info request once the account is logged on and polls until
 * the response arrives. SetSprite then builds the sprite from the parsed data, keeps it hidden
 * until its avatar parts report loaded, and finally shows it idling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Account;
using Web;
using Belredor.UnitySpine;
using Belredor.Data;

public class ProfileSpine :MonoBehaviour
{
	public const string DEFAULT_PREFAB_PATH = "Prefabs/Scene/Header/Profile/Profile";

    [SerializeField]
    private Profile Profi;

    [HideInInspector]
    public SpinePlayerSprite loadPlayerSprite;
    private IDictionary currentUserInfo;
    private string myUserId = string.Empty;
    private Torteza.Net.ApiConnect ConnectApiSprite = new Torteza.Net.ApiConnect();
    private bool apiAccessSpriteFlag = false;

    // 自分のキャラクター設定からスパインを持ってくる
    public void AccessSprite(int userId) {
        myUserId = userId.ToString();

        ConnectApiSprite = new Torteza.Net.ApiConnect();
        StartCoroutine(ApiAccessSprite(myUserId));
    }

    IEnumerator ApiAccessSprite(string userId)
    {
        // The flag lets the request go out only once per run and only after login; until then,
        // each fixed step just checks again.
        apiAccessSpriteFlag = true;
        while(true)
        {
            yield return new WaitForFixedUpdate();

            if (ConnectApiSprite.IsDone)
            {
                currentUserInfo = MiniJSON.Json.Deserialize(ConnectApiSprite.ResponseJson) as IDictionary;
                break;
            }
            else
            {
                if (Account.Controller.IsLogon() == true && apiAccessSpriteFlag == true)
                {
                    apiAccessSpriteFlag = false;
                    ConnectApiSprite.Init(ApiUrl.API_ID.AVATAR_USER_INFO, true);
                    ConnectApiSprite.AddPostParam("user_id", userId );
                    ConnectApiSprite.Start(false, true);
                }
            }
        }
        StartCoroutine(SetSprite());
    }

    /// <summary>
    /// Assumes currentUserInfo already holds the response. Head parts follow the shared Profile's
    /// isShowHeadParts, so Profi must be set before loading finishes.
    /// </summary>
    IEnumerator SetSprite()
    {
        PlayerData data = new PlayerData();
        data.Parse(currentUserInfo);

        loadPlayerSprite = SpinePlayerSprite.Create(data, this.gameObject.transform);
        loadPlayerSprite.LoadWeaponSkeletonData();
        loadPlayerSprite.Layer = 8;

        // Stays hidden from creation so that partly loaded parts are not drawn.
        loadPlayerSprite.SetVisible(false);

        while(true)
        {
            yield return null;
            if (loadPlayerSprite.IsDoneAvatar())
            {
                loadPlayerSprite.SetEditPartsVisible(true);
                loadPlayerSprite.SetVisibleHead(Profi.ProfileParam.isShowHeadParts);

                loadPlayerSprite.SetVisible(true);
                loadPlayerSprite.PlayLobbyIdling();

                break;
            }
        }
    }
}
