/*
 * Loads a user's profile, shows it in popup dialogs and sends edits to the player's name and
 * comment. A caller sets the static userID and optional open and close callbacks before the object
 * starts; Start then fetches the profile, or destroys the object when userID is zero. Each server
 * request runs in its own coroutine, which polls until the account is logged on, sends once behind
 * a flag and then parses the JSON when the connection reports done. The profile fetch fills
 * ProfileParam, which the spine, profile, name and comment popups then read. Closing the profile
 * popup notifies the current scene, fires the close callback and destroys the object, and
 * OnDestroy resets the static state.
 */
using UnityEngine;
using Torteza.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Torteza;

public class Profile : MonoBehaviour
{
    /// <summary>
    /// These values index PopupList directly, so PopupList must be ordered as profile, name,
    /// comment; END is never used as an index here.
    /// </summary>
    public enum Popup
    {
        PROFILE_POPUP,
        NAME_POPUP,
        COMMENT_POPUP,
        END,
    }

    /// <summary>
    /// The viewed user's profile as parsed from the avatar info response; keys missing from the
    /// JSON leave 0, an empty string, or true for isShowHeadParts.
    /// </summary>
    public class ProfileData
    {        
        public string name;
        public int totalPower;
        public int atk;
        public int def;
        public int mAtk;
        public int mDef;
        public int hp;
        public int generationCnt;
        public string selfIntroduction;
        public int equipmentType;
        public int lobbyGroup;
        public int attribute;
        public int userID;
        public int myUserID;
        public int kitsunekoAttribute;
        public string userCode;
        public bool isShowHeadParts;
        /// <summary>
        /// A single Person, of which the parse fills only attribute and id; attributeType and lv
        /// stay 0.
        /// </summary>
        public Person PersonList = new Person();
        /// <summary>
        /// Both lists get one entry per object-valued entry of attribute_list and dexterity_list on
        /// each fetch.
        /// </summary>
        public List<Attribute> AttributeList = new List<Attribute>();
        public List<Dexterity> DexterityList = new List<Dexterity>();
    }

    public class Person
    {
        public int attribute;//属性
        public int id;
        public int attributeType;
        public int lv;
    }

    public class Attribute
    {
        public int id;
        public int pnt;
    }

    public class Dexterity
    {
        public int type;
        public int pnt;
    }

     public ProfileData ProfileParam = new ProfileData();

	/// <summary>
	/// Static so a caller can set it before the object exists; zero makes Start destroy the object,
	/// and OnDestroy puts it back to zero.
	/// </summary>
	private static int userID;
	
    /// <summary>
    /// Both callbacks are static, are stored only while empty, run once and are then cleared.
    /// </summary>
    private static Action ProfileCloseCallback;

	private static Action ProfileOpenCallback;

	[SerializeField]
	private UISprite DarkBg;
	
	[SerializeField]
	private ProfileSpine SpineRoot;
	[SerializeField]
	private ProfilePopup ProfiPopup;
	[SerializeField]
	private ProfileNamePopup NamePopup;
	[SerializeField]
	private ProfileCommentPopup CommentPopup;

	[SerializeField]
	private OmModalDialog[] PopupList;
    
    /// <summary>
    /// Read once in Awake and reset to true when the profile closes or is destroyed, so a false
    /// setting applies to one opening only.
    /// </summary>
    private static bool DarkBgFlag = true;

	private ApiConnect ConnectApiProfile = new ApiConnect();
	/// <summary>
	/// Each connection has a flag that lets its coroutine send the request once, even though the
	/// loop keeps polling until IsDone.
	/// </summary>
	private bool apiAccessProfileFlag;

    private ApiConnect ConnectApiNameInput = new ApiConnect();
    private bool apiAccessNameInputFlag;

    private ApiConnect ConnectApiCommentInput = new ApiConnect();
    private bool apiAccessCommentInputFlag;
    
	private ApiConnect ConnectApiMatchingInput = new ApiConnect();
	private bool apiAccessMatchingInputFlag;
	
	public static void SetUserID(int setUserID)
	{
		userID = setUserID;
	}
    
	public static int GetUserID()
	{
		return userID;
	}

	public static void SetProfileCloseCallback( Action _ProfileCloseCallback )
	{
		// The first callback registered wins; later calls are ignored until it has run or been
		// cleared.
		if (ProfileCloseCallback == null)
		{
			ProfileCloseCallback = _ProfileCloseCallback;
		}
	}

	public static void SetProfileOpenCallback( Action _ProfileOpenCallback )
	{
		if (ProfileOpenCallback == null)
		{
			ProfileOpenCallback = _ProfileOpenCallback;
		}
	}
    
	/// <summary>
	/// UiDarkFlagをセットします。
	/// trueでDarkをかけ、falseでかけない
	/// </summary>
	public static void SetUiDarkFlag(bool _DarkBgFlag)
	{
        DarkBgFlag = _DarkBgFlag;
	}

	void Awake()
	{
        // Applied at creation, so changing the flag later does not affect a profile that is
        // already open.
        DarkBg.enabled = DarkBgFlag;
        for ( int i = 0; i < PopupList.Length; ++i )
        {
            // All popups start hidden; OpenPopup shows them on demand.
            PopupList[ i ].gameObject.SetActive( false );
        }
	}

	void Start()
	{
        // A userID of zero means no user was set, so the static state is cleared and the object is
        // removed instead of fetching.
        if ( userID != 0 )
        {
			AccessProfile();
		}
        else
        {
            userID = 0;
            ProfileCloseCallback = null;
            Destroy( this.gameObject );
        }
	}

	public void AccessProfile()
	{
		// A fresh connection on each call, so IsDone starts false and the coroutine sends a new
		// request.
		ConnectApiProfile = new ApiConnect();
		StartCoroutine( ApiAccessProfile() );
	}
	
	private IEnumerator ApiAccessProfile()
	{
		apiAccessProfileFlag = true;
		
		while ( true )
		{
			// Polls once per physics step, whereas the edit requests poll once per frame.
			yield return new WaitForFixedUpdate();
			
			// APIアクセス完了していない
			if ( !ConnectApiProfile.IsDone )
			{
				// Sends only after logon, and only once because the flag is cleared here; until
				// then the loop just waits.
				if ( Account.Controller.IsLogon() && apiAccessProfileFlag )
				{
					apiAccessProfileFlag = false;
					ConnectApiProfile.Init( Web.ApiUrl.API_ID.AVATAR_USER_INFO, true );
					ConnectApiProfile.AddPostParam( "user_id", userID );
					ConnectApiProfile.Start( true, true );
				}
			}
			else
			{
				string jsonStr = ConnectApiProfile.ResponseJson;
				IDictionary json = (IDictionary)Json.Deserialize( jsonStr );
				if ( json != null )
				{
					// The response is parsed twice: dic only confirms that self_character exists,
					// and json supplies the data.
					IDictionary dic = Json.Deserialize( jsonStr ) as IDictionary;
					if ( dic != null && dic.Contains( "self_character" ) )
					{
						IDictionary character = json[ "self_character" ] as IDictionary;
						ProfileParam.myUserID = JsonAccessor.TryGetValueJ( character, "my_user_id", 0 );
						ProfileParam.name = JsonAccessor.TryGetValueJ( character, "name", string.Empty );
						ProfileParam.totalPower = JsonAccessor.TryGetValueJ( character, "total_power", 0 );
						ProfileParam.atk = JsonAccessor.TryGetValueJ( character, "atk", 0 );
						ProfileParam.def = JsonAccessor.TryGetValueJ( character, "def", 0 );
						ProfileParam.mAtk = JsonAccessor.TryGetValueJ( character, "m_atk", 0 );
						ProfileParam.mDef = JsonAccessor.TryGetValueJ( character, "m_def", 0 );
						ProfileParam.hp = JsonAccessor.TryGetValueJ( character, "hp", 0 );
						ProfileParam.generationCnt = JsonAccessor.TryGetValueJ( character, "generation_cnt", 0 );
						ProfileParam.selfIntroduction = JsonAccessor.TryGetValueJ( character, "self_introduction", string.Empty );
						ProfileParam.equipmentType = JsonAccessor.TryGetValueJ( character, "equipment_type", 0 );
						ProfileParam.lobbyGroup = JsonAccessor.TryGetValueJ( character, "lobby_group", 0 );
						ProfileParam.attribute = JsonAccessor.TryGetValueJ( character, "attribute", 0 );
						ProfileParam.userID = JsonAccessor.TryGetValueJ( character, "user_id", 0 );
						ProfileParam.kitsunekoAttribute = JsonAccessor.TryGetValueJ( character, "kitsuneko_attribute", 0 );
						ProfileParam.userCode = JsonAccessor.TryGetValueJ( character, "user_code", string.Empty );

						// Head parts default to visible when visible_head is absent.
						ProfileParam.isShowHeadParts = JsonAccessor.TryGetValueJ ( character, "visible_head", true );
                        
						// A missing skill key yields null, which skips the nested reads below.
						IDictionary skill = character[ "skill" ] as IDictionary;
						
						if( skill != null && skill.Contains( "person_skill" ) )
						{
							IDictionary personSkill = skill[ "person_skill" ] as IDictionary;
							
							if( personSkill != null && personSkill.Contains( "equipment_skill" ) )
							{
								IDictionary equipmentSkill = personSkill[ "equipment_skill" ] as IDictionary;
								
								ProfileParam.PersonList.attribute = JsonAccessor.TryGetValueJ( equipmentSkill, "attribute", 0 );
								ProfileParam.PersonList.id = JsonAccessor.TryGetValueJ( equipmentSkill, "id", 0 );
							}
						}
						
						// Each value of attribute_list is expected to be an object holding id and
						// pnt; keys are used only for lookup, and non-object values are skipped.
						IDictionary attribute = character[ "attribute_list" ] as IDictionary;
						if ( attribute != null && attribute.Count > 0 )
						{
							foreach (var key in attribute.Keys)
							{
								string keyStr = key.ToString();
								IDictionary valueData = attribute[ keyStr ] as IDictionary;
								if ( valueData != null )
								{
									Attribute Dex = new Attribute();
									Dex.id = JsonAccessor.TryGetValueJ( valueData, "id", 0 );
									Dex.pnt = JsonAccessor.TryGetValueJ( valueData, "pnt", 0 );
									
									ProfileParam.AttributeList.Add( Dex );
								}
							}
						}
						
						// Same shape as attribute_list, with type and pnt instead of id and pnt.
						IDictionary dexterity = character[ "dexterity_list" ] as IDictionary;
						if ( dexterity != null && dexterity.Count > 0 )
						{
							foreach (var key in dexterity.Keys)
							{
								string keyStr = key.ToString();
								IDictionary valueData = dexterity[ keyStr ] as IDictionary;
								if ( valueData != null )
								{
									Dexterity Dex = new Dexterity();
									Dex.type = JsonAccessor.TryGetValueJ( valueData, "type", 0 );
									Dex.pnt = JsonAccessor.TryGetValueJ( valueData, "pnt", 0 );
									
									ProfileParam.DexterityList.Add( Dex );
								}
							}
						}
					}
				}
				// The loop ends once the connection is done, whether or not the response parsed,
				// so the popups open with whatever ProfileParam holds.
				break;
			}
		}

		// Runs after the fetch so every view reads the filled ProfileParam.
		SpineRoot.AccessSprite( userID );
		ProfiPopup.ProfilePopupUpdate();
        NamePopup.NamePopupUpdate();
        CommentPopup.CommentPopupUpdate();
        
		OpenPopup( Popup.PROFILE_POPUP );
		
		// ポップアップを開いた後で任意の処理を行いたい場合
		if (ProfileOpenCallback != null)
		{
			ProfileOpenCallback();
			// Cleared after one use, so the next opening needs a new registration.
			ProfileOpenCallback = null;
		}

	}
    
    /// <summary>
    /// 名前入力
    /// </summary>
    public void AccessNameInput(string name)
    {
        ConnectApiNameInput = new ApiConnect();
        StartCoroutine( ApiAccessNameInput( name ) );
    }
    
    /// <summary>
    /// Uses the same send-once polling as the profile fetch. A result above 0 updates the name
    /// popup, ProfileParam and the shared Header; in every case the name popup closes at the end.
    /// </summary>
    private IEnumerator ApiAccessNameInput(string name)
    {
        apiAccessNameInputFlag = true;

        while ( true )
        {
            yield return null;

            //通信開始
            if ( !ConnectApiNameInput.IsDone )
            {
                if ( Account.Controller.IsLogon() && apiAccessNameInputFlag )
                {
                    apiAccessNameInputFlag = false;
                    ConnectApiNameInput.Init( Web.ApiUrl.API_ID.NAME_INPUT, true );
                    ConnectApiNameInput.AddPostParam( "name", name );
                    ConnectApiNameInput.Start( true, true );
                }
            }
            //通信終了
            else
            {
                string jsonStr = ConnectApiNameInput.ResponseJson;

                IDictionary json = Json.Deserialize( jsonStr ) as IDictionary;
                if ( json != null )
                {
                    int result = 0;
                    if ( json.Contains( "result" ) )
                    {
                        result = JsonAccessor.TryGetValueJ( json, "result", 0 );
                        if( result > 0 )
                        {
                            // NamePopupUpdate reloads while ProfileParam.name still holds the old
                            // name; ConfirmName then writes the new one into the labels and the
                            // data.
                            NamePopup.NamePopupUpdate();
                            NamePopup.ConfirmName(name);
                            Header.GetInstance().SetName( name ); // Headerに名前をセット
                        }
                    }
                }

                break;
            }

        }

        // Reached after success, failure or an unparsable response alike, so the popup always
        // closes once the request is done.
        ClosePopup( Popup.NAME_POPUP );

        yield break;
    }

    /// <summary>
    /// コメント入力
    /// </summary>
    public void AccessCommentInput(string comment)
    {
        ConnectApiCommentInput = new ApiConnect();
        StartCoroutine( ApiAccessCommentInput( comment ) );
    }
    
    /// <summary>
    /// Same flow as the name request, posting the text under text; only ConfirmComment runs when
    /// the result is above 0.
    /// </summary>
    private IEnumerator ApiAccessCommentInput(string comment)
    {
        apiAccessCommentInputFlag = true;

        while ( true )
        {
            yield return null;

            //通信開始
            if ( !ConnectApiCommentInput.IsDone )
            {
                if ( Account.Controller.IsLogon() && apiAccessCommentInputFlag )
                {
                    apiAccessCommentInputFlag = false;
                    ConnectApiCommentInput.Init( Web.ApiUrl.API_ID.COMMENT_INPUT, true );
                    ConnectApiCommentInput.AddPostParam( "text", comment );
                    ConnectApiCommentInput.Start( true, true );
                }
            }
            //通信終了
            else
            {
                string jsonStr = ConnectApiCommentInput.ResponseJson;

                IDictionary json = Json.Deserialize( jsonStr ) as IDictionary;
                if ( json != null )
                {
                    int result = 0;
                    if ( json.Contains( "result" ) )
                    {
                        result = JsonAccessor.TryGetValueJ( json, "result", 0 );
                        if( result > 0 )
                        {
                            CommentPopup.ConfirmComment( comment );
                        }
                    }
                }

                break;
            }

        }

        ClosePopup( Popup.COMMENT_POPUP );

        yield break;
    }

    public void AccessMatchingInput()
    {
		ConnectApiMatchingInput = new ApiConnect();
		// Posts the fetched myUserID under the user_code key.
		StartCoroutine( ApiAccessMatchingInput( ProfileParam.myUserID ) );
    }
    
    /// <summary>
    /// Within this coroutine the parameter hides the static userID field.
    /// </summary>
    private IEnumerator ApiAccessMatchingInput(int userID)
    {
		apiAccessMatchingInputFlag = true;

        while ( true )
        {
            yield return null;

            //通信開始
            if ( !ConnectApiMatchingInput.IsDone )
            {
                if ( Account.Controller.IsLogon() && apiAccessMatchingInputFlag )
                {
                    apiAccessMatchingInputFlag = false;
        			ConnectApiMatchingInput.Init( Web.ApiUrl.API_ID.MATCHING_INPUT, true );
        			ConnectApiMatchingInput.AddPostParam( "user_code", userID );
        			ConnectApiMatchingInput.Start( true, true );
                }
            }
            //通信終了
            else
            {
                string jsonStr = ConnectApiMatchingInput.ResponseJson;
                
                // An empty response leaves userCode unchanged; otherwise userCode takes the
                // response's user_code, or string.Empty when the key is missing.
                if(!string.IsNullOrEmpty(jsonStr))
    			{
    				IDictionary json = (IDictionary)Json.Deserialize( jsonStr );
    					
    				ProfileParam.userCode	= JsonAccessor.TryGetValueJ( json, "user_code"	, string.Empty );
    			}

                break;
            }
        }

        // Set after the loop in either case, so the label shows the previous code when the
        // response was empty.
        ProfiPopup.MatchingLabel.text = ProfileParam.userCode;
        
        yield break;
    }
    
	public void OnProfilePopupOpen()
	{
        OpenPopup(Popup.PROFILE_POPUP);
	}
	
	public void OnNamePopupOpen()
	{
        OpenPopup(Popup.NAME_POPUP);
	}

	public void OnCommentPopupOpen()
	{
        OpenPopup(Popup.COMMENT_POPUP);
	}

	public void OpenPopup( Popup selectPopup )
	{
		// The enum value is used as the PopupList index.
		PopupList[ ( int )selectPopup ].OpenDefault( null, null, null, true );
        Torteza.Resource.ResourceManager.SetupAtlasImage( PopupList[ ( int )selectPopup ].gameObject );
		// The name and comment popups reload their fields from ProfileParam each time they open;
		// the profile popup needs no boot.
		switch( selectPopup )
		{
		case Popup.COMMENT_POPUP:
				CommentPopup.boot();
			break;
		case Popup.NAME_POPUP:
				NamePopup.boot();
			break;
		}
	}
	
	public void OnProfilePopupClose()
	{
        ClosePopup( Popup.PROFILE_POPUP );
	}

	public void OnNamePopupClose()
	{
        ClosePopup( Popup.NAME_POPUP );
	}

	public void OnCommentPopupClose()
	{
        ClosePopup( Popup.COMMENT_POPUP );
	}
	
	public void ClosePopup( Popup selectPopup )
	{
		// Only the profile popup closes with a callback, which tears down the whole object; the
		// other popups just close.
		if( selectPopup == Popup.PROFILE_POPUP )
		{
			PopupList[ ( int )selectPopup ].Close( ProfilePopupCloseCallback );
			// Checks the Unity object first, because the player sprite may not have been loaded.
			if( SpineRoot.loadPlayerSprite )
			{
				SpineRoot.loadPlayerSprite.SetVisible( false );
			}
		}
		else
		{
			PopupList[ ( int )selectPopup ].Close( null );
		}
	}
	
	private void ProfilePopupCloseCallback()
	{
        // The current scene is notified before the caller's callback runs.
        NativeBaseScene scene = GameManager.GetCurrentScene();
        scene.OnCloseProfile();
        
		if ( ProfileCloseCallback != null )
		{
			ProfileCloseCallback();
			ProfileCloseCallback = null;
			// userID is reset here only when a callback was set; OnDestroy resets it in every
			// case.
			userID = 0;
		}
        DarkBgFlag = true;
        
        // Destroying the object triggers OnDestroy, which clears the static state again.
        Destroy( this.gameObject );
	}

    /// <summary>
    /// Resets the statics however the object goes away, so the settings of one opening do not carry
    /// over to the next.
    /// </summary>
    void OnDestroy()
    {
		ProfileCloseCallback = null;
		DarkBgFlag = true;
		userID = 0;
    }

    internal void OnBackKey()
    {
        // The back key closes the innermost open popup first: name, then comment, and otherwise
        // the whole profile; each path plays the same sound.
        if( PopupList[1].isBackKey()) //NAME_POPUP
            {
                NamePopup.OnClose();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
            }
        else if( PopupList[2].isBackKey()) //COMMENT_POPUP
            {
                CommentPopup.OnClose();
                Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
            }
        else
        {
            OnProfilePopupClose();
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
        }
    }
}
