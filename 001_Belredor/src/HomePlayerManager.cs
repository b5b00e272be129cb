/// <summary>
/// Shows the home lobby's player avatars, moves them, and keeps the camera and draw order in step
/// with them. Each frame, Update first advances a state machine that fetches the lobby group's user
/// IDs and then loads one avatar at a time, always the local user first. It next moves the camera
/// after the local avatar and then re-sorts the layers of all shown avatars. Socket events enter
/// through AddLobbyPlayer, RemoveLobbyPlayer, MoveForTargetPlayer, OpenStampByUserId and
/// SetEnabledMatchingStatus. groupUserIdList holds the wanted users in load order, and
/// playerSpriteTable holds the avatars already shown.
/// </summary>
public class HomePlayerManager : UnityEngine.MonoBehaviour
{
    public enum State
    {
        Initialize,
        WaitGroupInfoApi,
        WaitPlayerInfoApi,
        WaitLoadPlayer,
        End,
    }

    /// <summary>
    /// Cap on shown avatars on normal devices; Start lowers the effective cap to SPINE_LOW_VIEW_MAX
    /// on low-spec devices.
    /// </summary>
    private const int SPINE_VIEW_MAX = 10;
    private const int SPINE_LOW_VIEW_MAX = 5; // 低スペック用
    /// <summary>
    /// Sorting layer given to the highest avatar in UpdatePlayerLayer; each lower avatar gets 2
    /// more, so its info UI can take the odd value in between.
    /// </summary>
    private const int SPINE_BASE_LAYER = -70;
    private const int STAMP_BASE_LAYER = -30;
    /// <summary>
    /// Walk speed in local units per second; move duration is distance divided by this, so a
    /// 314-unit walk lasts 2 seconds.
    /// </summary>
    private const float MOVE_LENGHT_ONE_SECOND = 157.0f;
    /// <summary>
    /// Vertical walk band; targets on or past either edge are pulled back inside by a random 0.1 to
    /// 1.5 units.
    /// </summary>
    private const float PLAYER_POSITION_Y_MIN = -200.0f;
    private const float PLAYER_POSITION_Y_MAX = 100.0f;
    /// <summary>
    /// Horizontal walk limits; the left limit is shifted right by GameManager.GetAnchorWidth() at
    /// move time.
    /// </summary>
    private const float PLAYER_POSITION_X_MIN = -630.0f;
    private const float PLAYER_POSITION_X_MAX = 660.0f;
    private const string PREFAB_GATE_PATH = "Prefabs/Scene/Lobby/MultiBattleGate";

    [UnityEngine.SerializeField]
    private UnityEngine.Camera playerCamera;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform playerSpineRoot;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform playerShadowRoot;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform playerStampRoot;

    [UnityEngine.SerializeField]
    private float moveSpeed = 0.4f;
    [UnityEngine.SerializeField]
    private float moveMotionTime = 2.375f;
    [UnityEngine.SerializeField]
    private float cameraRangeMax = 530.0f;

    /// <summary>
    /// Serialized so the current loading stage can be seen in the inspector; End means idle until a
    /// player is added or removed.
    /// </summary>
    [UnityEngine.SerializeField]
    private State state;
    /// <summary>
    /// Shared by the group-ID request and each per-player request; only one is in flight at a time,
    /// because the state machine waits on it.
    /// </summary>
    private Torteza.Net.ApiConnect apiConnect;
    /// <summary>
    /// Users to show, in load order; after the group response the local user's ID sits at index 0,
    /// so it is loaded first.
    /// </summary>
    private System.Collections.Generic.List<string> groupUserIdList = new System.Collections.Generic.List<string>();
    /// <summary>
    /// User whose info request is in flight; read in WaitLoadPlayer to tell the local avatar from
    /// other players.
    /// </summary>
    private string currentUserId = string.Empty;
    private System.Collections.IDictionary currentUserInfo;

    private Belredor.UnitySpine.SpinePlayerSprite myselfSprite;
    /// <summary>
    /// Avatar being created but not yet in playerSpriteTable; null between loads.
    /// </summary>
    private Belredor.UnitySpine.SpinePlayerSprite loadPlayerSprite;
    /// <summary>
    /// Set when the user of loadPlayerSprite leaves mid-load, so the finished avatar is destroyed
    /// instead of shown.
    /// </summary>
    private bool isRemoveLoadPlayer = false;
    private System.Collections.Generic.Dictionary<string, Belredor.UnitySpine.SpinePlayerSprite> playerSpriteTable
        = new System.Collections.Generic.Dictionary<string, Belredor.UnitySpine.SpinePlayerSprite>();
    private System.Collections.Generic.Dictionary<Belredor.UnitySpine.SpinePlayerSprite, bool> playerMovingTable
        = new System.Collections.Generic.Dictionary<Belredor.UnitySpine.SpinePlayerSprite, bool>();

    /// <summary>
    /// Array copy of playerSpriteTable's values, sorted in place every frame by UpdatePlayerLayer;
    /// RefreshCachePlayerList must run after every table change.
    /// </summary>
    private Belredor.UnitySpine.SpinePlayerSprite[] cacheSpriteList;

    private System.Action<string> callbackLongPress;
    private System.Action<Belredor.Data.PlayerData> callbackClick;

    private Torteza.Net.ApiConnect myselfInfoConnect;

    /// <summary>
    /// Upper limit on playerSpriteTable.Count checked by ToNextLoadPlayerSprite.
    /// </summary>
    private int playerViewMax = SPINE_VIEW_MAX;

    //=============================================================================
    void Start()
    {
        if (Torteza.AppConfig.isLowSpec)
        {
            playerViewMax = SPINE_LOW_VIEW_MAX;
        }
    }

    //=============================================================================
    void OnDestroy()
    {

    }

    //=============================================================================
    public void UpdateMyselfInfo()
    {
        // Uses its own connection, not apiConnect, so a refresh can run while the loading state
        // machine still uses apiConnect.
        this.myselfInfoConnect = new Torteza.Net.ApiConnect();
        this.myselfInfoConnect.Init(Web.ApiUrl.API_ID.AVATAR_USER_INFO);
        this.myselfInfoConnect.AddPostParam("user_id", Account.Controller.LoginID);
        this.myselfInfoConnect.Start();

        // Assumes myselfSprite already exists; ProcessRequestMyself writes to it when the reply
        // arrives.
        StartCoroutine(this.ProcessRequestMyself());
    }
    //=============================================================================
    private System.Collections.IEnumerator ProcessRequestMyself()
    {
        // Polls once per frame, starting with the next frame. A failed request ends the coroutine
        // with no change.
        while (true)
        {
            yield return null;
            if (this.myselfInfoConnect.IsDone)
            {
                if (this.myselfInfoConnect.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
                {
                    System.Collections.IDictionary jsonData =
                        MiniJSON.Json.Deserialize(this.myselfInfoConnect.ResponseJson) as System.Collections.IDictionary;
                    Belredor.Data.PlayerData newMyselfData = new Belredor.Data.PlayerData();
                    newMyselfData.Parse(jsonData);

                    // Replaces both the avatar's data and the global copy with the fresh data,
                    // then redraws the name and info UI.
                    this.myselfSprite.SetPlayerData(newMyselfData);
                    OmGlobalValues.GetInstance().SetMyselfPlayerData(newMyselfData);

                    this.myselfSprite.UpdatePlayerInfoUI();
                }

                yield break;
            }
        }
    }

    //=============================================================================
    public void UpdateMyself(string _name)
    {
        // Before the local avatar loads, only the global player data is renamed; once it loads,
        // the avatar's own data object is renamed and its UI redrawn.
        if (this.myselfSprite != null)
        {
            // 表示更新
            Belredor.Data.PlayerData myselfPlayer = this.myselfSprite.GetPlayerData();
            myselfPlayer.PlayerName = _name;
            this.myselfSprite.UpdatePlayerInfoUI();
        }
        else
        {
            Belredor.Data.PlayerData myselfPlayer = OmGlobalValues.GetInstance().GetMyselfPlayerData();
            myselfPlayer.PlayerName = _name;
        }
    }

    //=============================================================================
    public void SetCallbackLongPress(System.Action<string> _callback)
    {
        this.callbackLongPress = _callback;
    }

    //=============================================================================
    public void SetCallbackClick(System.Action<Belredor.Data.PlayerData> _callback)
    {
        this.callbackClick = _callback;
    }

    //=============================================================================
    public void SendStampFromMyself(int stampNumber)
    {
        if (this.myselfSprite != null)
        {
            // Shows the stamp locally at once, then broadcasts it; does nothing before the local
            // avatar exists.
            this.myselfSprite.OpenStamp(stampNumber);

            Belredor.Socket.HomeSocketManager.SendStampMessage(stampNumber);
        }
    }

    //=============================================================================
    public void OpenStampByUserId(string userId, int stampNumber)
    {
        // Only avatars already in playerSpriteTable can show stamps; messages for users still
        // loading or over the cap are dropped.
        Belredor.UnitySpine.SpinePlayerSprite targetSprite = this.FindPlayer(userId);
        if(targetSprite != null)
        {
            targetSprite.OpenStamp(stampNumber);
        }
    }

    //=============================================================================
    // private
    //=============================================================================
    private void Initialized()
    {
        // Narrows the camera's follow range by the device anchor width; called once, on leaving
        // Initialize.
        this.cameraRangeMax -= GameManager.GetAnchorWidth();
    }

    //=============================================================================
    private System.Collections.IEnumerator WaitDoneMyselfAvatar()
    {
        while (true)
        {
            yield return null;
            if (this.myselfSprite.IsDoneAvatar())
            {
                this.myselfSprite.SetVisible(true);
                yield break;
            }
        }
    }

    //=============================================================================
    private void RequestLobbyGroupInfo()
    {
        // Requests the current lobby group; IsDoneLobbyGroupInfoApi reads the reply while the
        // state is WaitGroupInfoApi.
        this.apiConnect = new Torteza.Net.ApiConnect();
        this.apiConnect.Init(Web.ApiUrl.API_ID.HOME_GROUP_USER_IDS);
        this.apiConnect.Start();

        this.state = State.WaitGroupInfoApi;
    }
    //=============================================================================
    private bool IsDoneLobbyGroupInfoApi()
    {
        // Returns true only after a successful reply that parses to a dictionary. A failed request
        // sets End and returns false. While the request is pending it returns false, so the caller
        // polls again next frame.
        if (this.apiConnect.IsDone)
        {
            if (this.apiConnect.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
            {
                System.Collections.IDictionary jsonData =
                    MiniJSON.Json.Deserialize(this.apiConnect.ResponseJson) as System.Collections.IDictionary;
                if (jsonData != null)
                {
                    if (jsonData.Contains("lobby_group_users"))
                    {
                        System.Collections.IDictionary lobbyGroupUsers = jsonData["lobby_group_users"] as System.Collections.IDictionary;
                        if (lobbyGroupUsers != null)
                        {
                            // Collects other users' IDs, skipping the local user and duplicates,
                            // then puts the local user at the front. Example: values
                            // {"b","me","c","b"} with login "me" give ["me","b","c"].
                            foreach (string key in lobbyGroupUsers.Keys)
                            {
                                string groupUserId = lobbyGroupUsers[key].ToString();
                                if (!groupUserId.Equals(Account.Controller.LoginID) && !this.groupUserIdList.Contains(groupUserId))
                                {
                                    this.groupUserIdList.Add(groupUserId);
                                }
                            }

                            this.groupUserIdList.Insert(0, Account.Controller.LoginID);
                        }
                    }
                    // The group id is read even when the user list key is missing; -1 is passed on
                    // when "lobby_group" is absent.
                    int homeGroupId = Torteza.JsonAccessor.TryGetValueJ(jsonData, "lobby_group", -1);
                    Belredor.Socket.HomeSocketManager.ChangeHomeGroupId(homeGroupId);

                    return true;
                }
            }
            else
            {
                this.state = State.End;
            }
        }

        return false;
    }

    //=============================================================================
    private void RequestMyselfPlayer()
    {
        string userId = Account.Controller.LoginID;

        this.apiConnect = new Torteza.Net.ApiConnect();
        this.apiConnect.Init(Web.ApiUrl.API_ID.AVATAR_USER_INFO);
        this.apiConnect.AddPostParam("user_id", userId);
        this.apiConnect.Start();

        this.currentUserId = userId;
    }
    //=============================================================================
    private bool RequestLobbyPlayer()
    {
        // Returns false when every listed user already has an avatar. Otherwise it requests the
        // user whose list index equals the number of avatars shown, so the list and table fill in
        // step: after 3 avatars, index 3 loads next.
        if (this.playerSpriteTable.Count >= this.groupUserIdList.Count)
        {
            return false;
        }

        string userId = this.groupUserIdList[this.playerSpriteTable.Count];
        this.apiConnect = new Torteza.Net.ApiConnect();
        this.apiConnect.Init(Web.ApiUrl.API_ID.AVATAR_USER_INFO);
        this.apiConnect.AddPostParam("user_id", userId);
        this.apiConnect.Start();
        this.currentUserId = userId;

        return true;
    }

    //=============================================================================
    public void AddLobbyPlayer(string userId)
    {
        // 同じユーザーが2回通信で飛んでくることがある
        if (this.groupUserIdList.Contains(userId))
        {
            return;
        }
        this.groupUserIdList.Add(userId);

        if (this.state == State.End)
        {
            this.ToNextLoadPlayerSprite();
        }
    }

    //=============================================================================
    public void RemoveLobbyPlayer(string userId)
    {
        // Unknown IDs are ignored. A shown avatar is destroyed and dropped from the table and
        // cache. A user still loading is only flagged, because the WaitLoadPlayer step owns that
        // avatar.
        if (this.groupUserIdList.Contains(userId))
        {
            this.groupUserIdList.Remove(userId);

            if (this.playerSpriteTable.ContainsKey(userId))
            {
                Belredor.UnitySpine.SpinePlayerSprite removeSprite = this.playerSpriteTable[userId];
                UnityEngine.Object.Destroy(removeSprite.gameObject);

                this.playerSpriteTable.Remove(userId);
                this.RefreshCachePlayerList();
            }
            else if (this.loadPlayerSprite != null && this.loadPlayerSprite.GetPlayerData().UserId.Equals(userId))
            {
                this.isRemoveLoadPlayer = true;
            }

            // When idle, a load is started again so a freed slot under the view cap can be filled
            // by a waiting user.
            if (this.state == State.End)
            {
                this.ToNextLoadPlayerSprite();
            }
            else if (this.loadPlayerSprite != null && this.loadPlayerSprite.GetPlayerData().UserId.Equals(userId))
            {
                // loadPlayerSprite読み込み中に行ったらremoveステータスフラグを立てる
                this.isRemoveLoadPlayer = true;
            }
        }
    }

    //=============================================================================
    private bool IsDoneLobbyPlayerApi()
    {
        // On success stores the parsed reply for LoadPlayerSprite. On failure sets End, which
        // stops loading until AddLobbyPlayer or RemoveLobbyPlayer restarts it.
        if (this.apiConnect.IsDone)
        {
            if (this.apiConnect.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
            {
                this.currentUserInfo = MiniJSON.Json.Deserialize(this.apiConnect.ResponseJson) as System.Collections.IDictionary;
                return true;
            }
            else
            {
                this.state = State.End;
                return false;
            }
        }

        return false;
    }

    //=============================================================================
    private bool IsDoneLobbyPlayer()
    {
        // Finished once the avatar reports its parts are ready; on low-spec devices unused assets
        // are unloaded after each avatar.
        if (this.loadPlayerSprite != null && this.loadPlayerSprite.IsDoneAvatar())
        {
            if (Torteza.AppConfig.isLowSpec)
            {
                //生成完了後に未使用アセット解放
                UnityEngine.Resources.UnloadUnusedAssets();
            }
            return true;
        }

        return false;
    }

    //=============================================================================
    // private
    //=============================================================================
    private void MoveForMyself(UnityEngine.Vector3 targetPos)
    {
        // Moves the local avatar to a tapped point, clamps it into the walk area, and broadcasts
        // the final position. Nothing happens before the local avatar has loaded.
        if (this.myselfSprite == null)
        {
            return;
        }

        // Stops any running tween first, so a new tap replaces the walk in progress instead of
        // stacking a second tween on the object.
        iTween.Stop(this.myselfSprite.gameObject);
        UnityEngine.Vector3 oldPos = this.myselfSprite.transform.localPosition;
        this.myselfSprite.PlayAnimation("th_lobby_walk_m", true, this.moveMotionTime);
        float PLAYER_POSITION_X_MIN_ANCHOR = PLAYER_POSITION_X_MIN + GameManager.GetAnchorWidth();

        // デバイスによって移動範囲が違うので左側画面外はみ出すことを考慮する
        bool isLeftOver = (targetPos.x < PLAYER_POSITION_X_MIN_ANCHOR) ? true : false;

        // Example: with an anchor width of 30 the left limit is -600, so a tap at x = -700 becomes
        // -600 and one at 800 becomes 660.
        targetPos.x = UnityEngine.Mathf.Max(targetPos.x, PLAYER_POSITION_X_MIN_ANCHOR);
        targetPos.x = UnityEngine.Mathf.Min(targetPos.x, PLAYER_POSITION_X_MAX);

        // なるべく丸みのある腰の位置に行かないように
        if (targetPos.y >= PLAYER_POSITION_Y_MAX)
        {
            targetPos.y = PLAYER_POSITION_Y_MAX - UnityEngine.Random.Range(0.1f, 1.5f);
        }
        else if (targetPos.y <= PLAYER_POSITION_Y_MIN)
        {
            targetPos.y = PLAYER_POSITION_Y_MIN + UnityEngine.Random.Range(0.1f, 1.5f);
        }

        // なるべく先端方向の向きを向く
        if (isLeftOver || targetPos.x < this.myselfSprite.transform.localPosition.x)
        {
            this.myselfSprite.transform.localScale = new UnityEngine.Vector3(-1.0f, 1.0f, 1.0f);
        }
        else
        {
            this.myselfSprite.transform.localScale = UnityEngine.Vector3.one;
        }

        // Duration comes from the clamped target, so speed stays constant: from (0,0) to (157,0)
        // takes 1 second.
        float moveSqrt = (oldPos - targetPos).magnitude;
        float moveTime = moveSqrt / MOVE_LENGHT_ONE_SECOND;
        iTween.MoveTo(this.myselfSprite.gameObject, iTween.Hash(
            "x", targetPos.x,
            "y", targetPos.y,
            "z", targetPos.z,
            "islocal", true,
            "time", moveTime,
            "easetype", "linear",
            "oncomplete", "OnCompleteMovePlayer",
            "oncompletetarget", this.gameObject,
            "oncompleteparams", this.myselfSprite));

        // Sends the clamped position, not the tapped one, so other clients receive the same
        // target.
        Belredor.Socket.HomeSocketManager.SendMovePosition(targetPos);
    }

    //=============================================================================
    public void SetEnabledMatchingStatus(string userId, string questName, string userCode, bool matchingEnabled)
    {
        // Enabling stores the quest and code on the avatar's data and shows the waiting status.
        // Disabling makes the avatar visible again and resets its status. Users without a shown
        // avatar are ignored.
        Belredor.UnitySpine.SpinePlayerSprite targetSpine = this.FindPlayer(userId);
        if (targetSpine != null)
        {
            if (matchingEnabled)
            {
                targetSpine.SetMatchingStatus(Belredor.UnitySpine.SpinePlayerSprite.MatchingStatus.WaitMatching);
                targetSpine.GetPlayerData().QuestName = questName;
                targetSpine.GetPlayerData().TargetUserCode = userCode;
            }
            else
            {
                targetSpine.SetVisible(true);
                targetSpine.SetMatchingStatus(Belredor.UnitySpine.SpinePlayerSprite.MatchingStatus.Default);
            }
        }
    }

    //=============================================================================
    public void MoveForTargetPlayer(string userId, UnityEngine.Vector3 targetPos)
    {
        // Moves another player's avatar using the same clamping, facing and timing rules as
        // MoveForMyself, but sends nothing over the socket. Users without a shown avatar are
        // ignored.
        Belredor.UnitySpine.SpinePlayerSprite targetSpine = this.FindPlayer(userId);
        if(targetSpine == null)
        {
            return;
        }

        iTween.Stop(targetSpine.gameObject);
        UnityEngine.Vector3 oldPos = targetSpine.transform.localPosition;
        targetSpine.PlayAnimation("th_lobby_walk_m", true, this.moveMotionTime);
        float PLAYER_POSITION_X_MIN_ANCHOR = PLAYER_POSITION_X_MIN + GameManager.GetAnchorWidth();

        // デバイスによって移動範囲が違うので左側画面外はみ出すことを考慮する
        bool isLeftOver = (targetPos.x < PLAYER_POSITION_X_MIN_ANCHOR) ? true : false;

        targetPos.x = UnityEngine.Mathf.Max(targetPos.x, PLAYER_POSITION_X_MIN_ANCHOR);
        targetPos.x = UnityEngine.Mathf.Min(targetPos.x, PLAYER_POSITION_X_MAX);

        // なるべく丸みのある腰の位置に行かないように
        if (targetPos.y >= PLAYER_POSITION_Y_MAX)
        {
            targetPos.y = PLAYER_POSITION_Y_MAX - UnityEngine.Random.Range(0.1f, 1.5f);
        }
        else if (targetPos.y <= PLAYER_POSITION_Y_MIN)
        {
            targetPos.y = PLAYER_POSITION_Y_MIN + UnityEngine.Random.Range(0.1f, 1.5f);
        }

        // なるべく先端方向の向きを向く
        if (isLeftOver || targetPos.x < targetSpine.transform.localPosition.x)
        {
            targetSpine.transform.localScale = new UnityEngine.Vector3(-1.0f, 1.0f, 1.0f);
        }
        else
        {
            targetSpine.transform.localScale = UnityEngine.Vector3.one;
        }

        float moveSqrt = (oldPos - targetPos).magnitude;
        float moveTime = moveSqrt / MOVE_LENGHT_ONE_SECOND;
        iTween.MoveTo(targetSpine.gameObject, iTween.Hash(
            "x", targetPos.x,
            "y", targetPos.y,
            "z", targetPos.z,
            "islocal", true,
            "time", moveTime,
            "easetype", "linear",
            "oncomplete", "OnCompleteMovePlayer",
            "oncompletetarget", this.gameObject,
            "oncompleteparams", targetSpine));
    }

    //=============================================================================
    private void ToNextLoadPlayerSprite()
    {
        // Stops loading at the view cap; users past the cap stay in groupUserIdList unshown until
        // a removal frees a slot.
        if(this.playerSpriteTable.Count >= this.playerViewMax)
        {
            this.state = State.End;
            return;
        }


        // Moves to WaitPlayerInfoApi when a request was sent, or to End when every listed user is
        // already shown.
        bool requestFlag = this.RequestLobbyPlayer();
        if (requestFlag)
        {
            this.state = State.WaitPlayerInfoApi;
        }
        else
        {
            this.state = State.End;
        }
    }

    //=============================================================================
    private void LoadPlayerSprite()
    {
        // A null reply (a parse result that is not a dictionary) ends loading instead of creating
        // an avatar.
        if (this.currentUserInfo != null)
        {
            Belredor.Data.PlayerData playerData = new Belredor.Data.PlayerData();
            playerData.Parse(this.currentUserInfo);

            // The avatar's info UI goes under the stamp root and its shadow under the shadow root.
            // The current click and long-press callbacks are handed over here, so callbacks set
            // later do not reach avatars already created.
            this.loadPlayerSprite = Belredor.UnitySpine.SpinePlayerSprite.Create(playerData, this.playerSpineRoot);
            this.loadPlayerSprite.LoadWeaponSkeletonData();
            SpinePlayerAttachUI attachPlayerInfoUI = this.loadPlayerSprite.AttachPlayerInfoUI(this.playerStampRoot);
            attachPlayerInfoUI.SetVisibleName(true);
            this.loadPlayerSprite.AttachShadow(this.playerShadowRoot);
            this.loadPlayerSprite.AddCollider2d();
            this.loadPlayerSprite.SetCallbackLongPress(this.callbackLongPress);
            this.loadPlayerSprite.SetCallbackClick(this.callbackClick);

            // Kept hidden until UpdateState shows it after a 0.1 second delay; the removal flag is
            // reset for this new load.
            this.loadPlayerSprite.SetVisible(false);
            this.isRemoveLoadPlayer = false;

            this.state = State.WaitLoadPlayer;
        }
        else
        {
            this.state = State.End;
        }
    }

    //=============================================================================
    private UnityEngine.Vector3 GetRandomPosition()
    {
        UnityEngine.Vector3 targetPos = UnityEngine.Vector3.zero;
        // Other players appear at x in [-400, 200] and y anywhere in the walk band, with z 0.
        targetPos.x = UnityEngine.Random.Range(-400.0f, 200.0f);
        targetPos.y = UnityEngine.Random.Range(PLAYER_POSITION_Y_MIN, PLAYER_POSITION_Y_MAX);
        return targetPos;
    }

    //=============================================================================
    private System.Collections.IEnumerator SetVisiblePlayer(Belredor.UnitySpine.SpinePlayerSprite sprite)
    {
        // Shows the avatar one tenth of a second after it is placed, not in the same frame as
        // placement.
        yield return new UnityEngine.WaitForSeconds(0.1f);
        sprite.SetVisible(true);
    }

    //=============================================================================
    private Belredor.UnitySpine.SpinePlayerSprite FindPlayer(string findUserId)
    {
        if (this.playerSpriteTable.ContainsKey(findUserId))
        {
            return this.playerSpriteTable[findUserId];
        }

        return null;
    }

    //=============================================================================
    private void RefreshCachePlayerList()
    {
        // Rebuilds the array from scratch, so its length always matches the table size at the time
        // of the call.
        this.cacheSpriteList = new Belredor.UnitySpine.SpinePlayerSprite[this.playerSpriteTable.Values.Count];
        this.playerSpriteTable.Values.CopyTo(this.cacheSpriteList, 0);
    }

    //=============================================================================
    private void OnCompleteMovePlayer(Belredor.UnitySpine.SpinePlayerSprite targetSprite)
    {
        // Tween completion target from both move methods; returns the avatar to its long idle
        // animation.
        targetSprite.PlayLobbyIdlingLong(1.0f);
    }

    //=============================================================================
    // 背景タップで移動
    public void OnTapBackground()
    {
        // Multi-touch taps are ignored, so only a single touch moves the local avatar.
        if (UnityEngine.Input.touchCount > 1)
        {
            return;
        }

        // The touch point is turned into world space, then into the camera's local space. The
        // camera's own x offset is added back, so the target lies in the avatar's local space
        // while the camera scrolls.
        UnityEngine.Vector3 targetScreenPos = this.playerCamera.ScreenToWorldPoint(UnityEngine.Input.touches[0].position);
        UnityEngine.Vector3 relativePos = this.playerCamera.transform.InverseTransformPoint(targetScreenPos);
        relativePos.x += this.playerCamera.transform.localPosition.x;

        this.MoveForMyself(relativePos);
    }

    //=============================================================================
    private void UpdateState()
    {
        // Each frame, at most one stage is checked and advanced. Initialize waits for login, and
        // the wait states poll their request or avatar. End does nothing until AddLobbyPlayer or
        // RemoveLobbyPlayer calls ToNextLoadPlayerSprite.
        switch (this.state)
        {
            case State.Initialize:
                if (Account.Controller.IsLogon())
                {
                    this.Initialized();
                    this.RequestLobbyGroupInfo();
                }
                break;
            case State.WaitGroupInfoApi:
                if (this.IsDoneLobbyGroupInfoApi())
                {
                    this.ToNextLoadPlayerSprite();
                }
                break;
            case State.WaitPlayerInfoApi:
                if (this.IsDoneLobbyPlayerApi())
                {
                    this.LoadPlayerSprite();
                }
                break;
            case State.WaitLoadPlayer:
                if (this.IsDoneLobbyPlayer())
                {
                    // The local user's avatar starts at the origin and is stored in the global
                    // cache under "spine_myself", replacing any earlier entry. Other players get a
                    // random position.
                    if (this.currentUserId.Equals(Account.Controller.LoginID))
                    {
                        this.myselfSprite = this.loadPlayerSprite;
                        OmGlobalValues globalValue = OmGlobalValues.GetInstance();

                        globalValue.SetMyselfPlayerData(this.myselfSprite.GetPlayerData());

                        // 変数に入っているGameObject削除。cache管理しているmySpriteのゲームオブジェクトをbackboundから検索
                        if (globalValue.HasCacheGameObject("spine_myself"))
                        {
                            globalValue.RemoveCacheGameObject("spine_myself");
                        }
                        globalValue.AddCacheGameObject("spine_myself", this.myselfSprite.gameObject);

                        this.loadPlayerSprite.transform.localPosition = UnityEngine.Vector3.zero;
                    }
                    else
                    {
                        this.loadPlayerSprite.transform.localPosition = this.GetRandomPosition();
                    }

                    // A user who left during loading has the finished avatar destroyed and never
                    // added to the table.
                    if (this.isRemoveLoadPlayer)
                    {
                        UnityEngine.Object.Destroy(this.loadPlayerSprite.gameObject);
                    }
                    else
                    {
                        this.StartCoroutine(SetVisiblePlayer(this.loadPlayerSprite));
                        this.loadPlayerSprite.PlayLobbyIdlingLong(1.0f);

                        // The table is keyed by user ID.
                        this.playerSpriteTable.Add(this.currentUserId, this.loadPlayerSprite);
                        this.RefreshCachePlayerList();
                    }
                    // Clears the in-progress avatar and flag before asking for the next user, so
                    // the next load starts from a clean state.
                    this.loadPlayerSprite = null;
                    this.isRemoveLoadPlayer = false;
                    this.ToNextLoadPlayerSprite();
                }
                break;
            case State.End:
                break;
        }
    }

    //=============================================================================
    private void UpdatePlayerPosition()
    {
        // The camera follows only after the local avatar exists; it copies the avatar's x, clamped
        // to plus or minus cameraRangeMax, and keeps its own y and z.
        if (this.playerCamera == null || this.myselfSprite == null)
        {
            return;
        }

        UnityEngine.Vector3 cameraPos = this.playerCamera.transform.localPosition;
        cameraPos.x = this.myselfSprite.transform.localPosition.x;
        if (cameraPos.x < -this.cameraRangeMax)
        {
            cameraPos.x = -this.cameraRangeMax;
        }
        else if (cameraPos.x > this.cameraRangeMax)
        {
            cameraPos.x = this.cameraRangeMax;
        }
        this.playerCamera.transform.localPosition = cameraPos;
    }

    //=============================================================================
    private void UpdatePlayerLayer()
    {
        if (this.cacheSpriteList == null)
        {
            return;
        }

        float diffY = 80.0f;
        // Sorts by descending y. The same diffY is added to both sides, so it does not change the
        // order. Avatars higher on screen come first and get smaller layer values.
        System.Array.Sort(this.cacheSpriteList, (Belredor.UnitySpine.SpinePlayerSprite spx, Belredor.UnitySpine.SpinePlayerSprite spy)
            => {
                if (spx.transform.localPosition.y + diffY < spy.transform.localPosition.y + diffY)
                {
                    return 1;
                }
                else if (spx.transform.localPosition.y + diffY > spy.transform.localPosition.y + diffY)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        );

        // Example with three avatars: the highest gets -70 with UI -69, the next -68 with UI -67,
        // and the lowest -66 with UI -65.
        int layer = HomePlayerManager.SPINE_BASE_LAYER;
        for (int i = 0; i < cacheSpriteList.Length; ++i)
        {
            cacheSpriteList[i].Layer = layer;

            SpinePlayerAttachUI attachUi = cacheSpriteList[i].GetPlayerInfoUI();
            if (attachUi != null)
            {
                attachUi.SetLayer(layer + 1);
            }

            layer += 2;
        }
    }

    //=============================================================================
    private void UpdateDebugMode()
    {
    }

    //=============================================================================
    // Update is called once per frame
    void Update()
    {
        // State loading runs first, so an avatar added this frame is already in the cache when the
        // camera and layers update.
        this.UpdateState();
        this.UpdatePlayerPosition();
        this.UpdatePlayerLayer();
        this.UpdateDebugMode();
    }
}
