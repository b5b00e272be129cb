/*
 * Base MonoBehaviour for game scenes. Awake starts the system through an overridable hook, builds
 * one header and one footer shared through static fields, and loads any atlas textures that the
 * scene's sprites are missing. A derived scene receives string-keyed values through SetParams and
 * reads them back with the typed GetParam helpers. It loads prefabs from a folder named after the
 * scene and calls AttachHeaderObject or AttachFooterObject to move the shared bars into its own
 * hierarchy. The back key opens or closes the system exit dialog, and the many empty OnReceive
 * methods are hooks for derived scenes to override.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza.Resource;

public class NativeBaseScene : MonoBehaviour
{
	//===============================================================
	public NativeBaseScene()
	{
	}
	
	//===============================================================
	private static Header headerInstance = null;
	private static Footer footerInstance = null;
	
	private bool isBootScane = false;
	
	//ヘッダーフッターの初期化を行うかのフラグ
	protected bool isUsedHeaderAndFooter = true;
	
	//===============================================================
	protected Dictionary<string, object> postParams = new Dictionary<string, object>();
	private string sceneName = string.Empty;
	
	//===============================================================
	private Dictionary<GameObject, object> colliderSizeTable = new Dictionary<GameObject, object>();
	/// <summary>
	/// ChangeBoxCollider fills both tables and LateUpdateBoxCollider empties them, keyed by each
	/// collider's GameObject. Vector2 values stand for a 3D collider that comes back as a
	/// BoxCollider2D, and Vector3 values for the reverse. Both tables receive the same keys,
	/// because recreation walks the size table and looks up the center by key.
	/// </summary>
	private Dictionary<GameObject, object> colliderCenterTable = new Dictionary<GameObject, object>();
	
	//===============================================================
	private int atlasDelay = 1;


	//===============================================================
	private void Awake()
	{
		// The system starts before the header and footer setup. A derived class can clear
		// isUsedHeaderAndFooter in its field initializer or constructor, since both run before
		// Awake.
		InitializeScene(true);
		
		//ヘッダー、フッターの使用許可できるかのフラグを取得
		if (isUsedHeaderAndFooter)
		{
			InitializeHeaderObject();
			InitializeFooterObject();
		}

		// StartCoroutine runs a coroutine up to its first yield at once, and LoadAtlasImage only
		// yields at its end, so every missing texture is assigned before Awake returns.
		UpdateSpriteAtlas();
	}
	
	//===============================================================
	protected virtual void InitializeScene(bool isAutoLogin)
	{
		Main.InitializeSystem(isAutoLogin);
	}
	
	// 派生先でインポートの処理を書けるように追加
	public virtual void StartScene()
	{
	}

	public virtual void DestroyScene()
	{
		// A cullingMask of 0 draws no layer, so each child camera stops rendering while the scene
		// objects stay alive.
		Camera[] cameras = transform.GetComponentsInChildren<Camera>();
		if(cameras != null)
		{
			foreach(Camera camera in cameras)
			{
				camera.cullingMask = 0;
			}
		}
		
	}
	
	
	public void UpdateSpriteAtlas()
	{
		StartCoroutine( LoadAtlasImage() );
	}
	
	private IEnumerator LoadAtlasImage()
	{
		UISprite[] sprites = this.gameObject.GetComponentsInChildren<UISprite>(true);
		if(sprites != null)
		{
			foreach(UISprite sprite in sprites)
			{
				// アトラスの画像が読み込まれていない場合
				if(sprite.atlas != null && sprite.atlas.spriteMaterial.mainTexture == null)
				{
					// A sprite's atlas counts as unloaded when its material has no main texture,
					// and the texture path comes from the atlas's OmAtlasInfo component. If the
					// atlas has no such component, the sprite is only marked changed.
					OmAtlasInfo atlasInfo = sprite.atlas.GetComponent<OmAtlasInfo>();
					if(atlasInfo != null)
					{
						Texture2D texture = ResourceManager.LoadLocalFullPath(atlasInfo.texturePath) as Texture2D;
						sprite.atlas.spriteMaterial.mainTexture = texture;
						atlasInfo.SetUIAtlas(sprite.atlas);
					}
				}
				
				
				sprite.MarkAsChanged();
			}
		}
		yield break;
	}
	
	
	
	
	
	
	
	public virtual bool IsFinishedLoadScene()
	{
		return true;
	}

	public virtual void OnBackKey()
	{
		OpenExitAppDialog();
	}
	
	/// <summary>
	/// The shared header gets the first claim on the back key, checked in this order: header menu,
	/// stamina recovery, coin purchase top. At most one of them is closed per press, and a true
	/// result tells the caller the key has been consumed. The local variable hides the static field
	/// and is fetched through Header.GetInstance.
	/// </summary>
	public bool OnBackKeyHeader()
	{
		Header headerInstance = Header.GetInstance();
		bool handled = false;
		if(headerInstance.isOpenHeaderMenu())
		{
			headerInstance.OnBackKeyHeaderMenu();
			handled = true;
		}
		else if(headerInstance.isStaminaRecovery())
		{
			headerInstance.OnBackKeyStaminaRecovery();
			handled = true;
		}
		else if(headerInstance.isCoinBuyTop())
		{
			headerInstance.OnBackKeyCoinBuyTop();
			handled = true;
		}
		return handled;
	}
	
	public virtual void OnCloseProfile()
	{
		
	}
	
	
	public void SetParams(Dictionary<string, object> param)
	{
		// Dictionary.Add throws ArgumentException on a key that is already present. With
		// overlapping keys, the call stops at the duplicate and the entries added before it stay.
		foreach(KeyValuePair<string, object> keypair in param)
		{
			postParams.Add(keypair.Key, keypair.Value);
		}
	}
	
	public void SetSceneName(string _sceneName)
	{
		sceneName = _sceneName;
	}
	
	public string GetSceneName()
	{
		return sceneName;
	}
	
	
	
	
	/// <summary>
	/// The stored object is cast directly, so it must already be a T: a boxed int read as long or
	/// float throws InvalidCastException instead of converting.
	/// </summary>
	protected T GetParamObject<T>(string key, T def)
	{
		if(postParams.ContainsKey(key)) return (T)postParams[key];
		return def;
	}
	
	/// <summary>
	/// The value goes through its string form: a stored true or "True" gives true, while "1" fails
	/// to parse and returns def, as a missing key does. A stored null throws at ToString, here and
	/// in the other string-based getters.
	/// </summary>
	protected bool GetParamBool(string key, bool def)
	{
		bool retParam;
		if(postParams.ContainsKey(key) && bool.TryParse(postParams[key].ToString(), out retParam)) {
			return retParam;
		}
		return def;
	}
	
	/// <summary>
	/// A stored 5 or "5" gives 5, while "5.0", "abc" or a number beyond the int range gives def.
	/// </summary>
	protected int GetParamInt(string key, int def)
	{
		int retParam;
		if(postParams.ContainsKey(key) && int.TryParse(postParams[key].ToString(), out retParam)) {
			return retParam;
		}
		return def;
	}
	
	protected string GetParamString(string key, string def)
	{
		if(postParams.ContainsKey(key)) return postParams[key].ToString();
		return def;
	}
	
	/// <summary>
	/// Enum.Parse takes a member name (case-sensitive) or a numeric string. A name not in T throws
	/// ArgumentException, and defaultValue is used only when the key is absent.
	/// </summary>
	protected T GetParamEnum<T>(string key,  T defaultValue)
	{
		if(postParams.ContainsKey(key)) return (T)System.Enum.Parse(typeof(T), postParams[key].ToString());
		return defaultValue;
	}
	
	
	
	
	
	
	protected GameObject LoadPrefabGameObject(string path, Transform parent)
	{
		// For example, sceneName "Home" and path "Menu/List" give "Prefabs/Scene/Home/Menu/List".
		// With no scene name set, the result is "Prefabs/Scene/Menu/List".
		string path_ = "Prefabs/Scene/";
		if(!string.IsNullOrEmpty(sceneName)) {
			path_ += (sceneName + "/");
		}
		path_ += path;
		
		GameObject obj = Instantiate(ResourceManager.LoadLocalPrefab(path_)) as GameObject;
		// バイク予定
		obj.transform.parent = parent;
		return obj;
	}
	
	
	
	
	private void OnExitApplication()	///< アプリ終了.
	{
		Application.Quit();			
	}	

	private void OnToTitle()	///< タイトルへ戻る(ダウンロード中止).
	{
		GameManager.ChangeScene(GameManager.Scene.Title,
								GameManager.Fade.WhiteOut, 0.5f, 0.0f, true);
	}

	private void OnCancelDialog()	///< キャンセル.
	{
		// 処理なし.
	}
	
	public void SetBootScane(bool flag)
	{
		isBootScane = flag;
	}
	
	public bool IsBootScene()
	{
		return isBootScane;
	}
	
	protected void OpenExitAppDialog()	///< アプリ終了ダイアログ.
	{
		OmSystemDialog inst = OmSystemDialog.GetInstance();
		// The exit dialog toggles with the back key: when it is closed, a press opens it wired to
		// quit or cancel, and when it is open, the next press closes it. The other two dialog
		// openers do nothing while a dialog is open.
		if(inst != null && inst.IsClosed()) {
			inst.Open(OmSystemDialog.Type.ExitApp,
					  new System.Action(this.OnExitApplication),
					  new System.Action(this.OnCancelDialog));
		} else if(inst != null) {
			inst.Close();
		}		
	}
	
	protected void OpenStopDownloadDialog()	///< 再ダウンロード中止ダイアログ.
	{
		OmSystemDialog inst = OmSystemDialog.GetInstance();
		if(inst != null && inst.IsClosed()) {
			inst.Open(OmSystemDialog.Type.StopDownload,
					  new System.Action(this.OnToTitle),
					  new System.Action(this.OnCancelDialog));
		}		
	}
	
	protected void OpenExitTutorialDialog()	///< チュートリアル終了.
	{
		OmSystemDialog inst = OmSystemDialog.GetInstance();
		if(inst != null && inst.IsClosed()) {
			inst.Open(OmSystemDialog.Type.ExitTutorial,
					  new System.Action(this.OnToTitle),
					  new System.Action(this.OnCancelDialog));
		}		
	}
	
	
	/*===============================================================
	                            HEADER
	================================================================*/
	/// <summary>
	/// プレハブから直接ヘッダーObjを読み込んで保管
	/// </summary>
	private void InitializeHeaderObject()
	{
		OmGlobalValues inst = OmGlobalValues.GetInstance();
		if(inst == null || !inst.CanUsedHeaderFooter()) {
			return;
		}
		
		// The prefab is loaded only while the static reference is null. If it fails to load, the
		// reference stays null and AttachHeaderObject does nothing.
		if(headerInstance == null) {
			Object obj = ResourceManager.LoadLocalPrefab("Prefabs/Scene/Header/Header");
            if (obj != null) {
                GameObject headerObj = Instantiate(obj) as GameObject;
                // 名前変更
                headerObj.name = "Header(Singleton)";
                // キャッシュに入れる
                OmGlobalValues.GetInstance().AddCacheGameObject("header_obj", headerObj);
                // バイク
                headerObj.transform.parent = GameManager.GetCacheRoot();
                // 非表示
                headerObj.SetActive(false);
                headerInstance = headerObj.GetComponent<Header>();
            }
		}
	}
	
	/// <summary>
	/// プレハブから直接フッター読み込んでアタッチ.
	/// </summary>
	private void InitializeFooterObject()
	{
		OmGlobalValues inst = OmGlobalValues.GetInstance();
		if(inst == null || !inst.CanUsedHeaderFooter()) {
			return;
		}
		
		/// シングルトンにする
		if(footerInstance == null) {
			Object obj = ResourceManager.LoadLocalPrefab("Prefabs/Scene/Footer/Footer");
            if (obj != null) {
                GameObject gameObj = Instantiate(obj) as GameObject;
                gameObj.name = "Footer(Singleton)";
				// This cache key has to match the one DestroyHeaderAndFooter removes.
				OmGlobalValues.GetInstance().AddCacheGameObject("footer_obj", gameObj);
                footerInstance = gameObj.GetComponent<Footer>();
                // バイク
                gameObj.transform.parent = GameManager.GetCacheRoot();
                // 非表示
                gameObj.SetActive(false);
            }
		}
	}
	
	protected void AttachHeaderObject(Transform parent)
	{
		if(headerInstance != null) {
			// Setting parent keeps the world position, so the local position and scale are reset
			// to sit at the new parent's origin. The bar then takes the parent's layer, so the
			// camera that draws the parent also draws it.
			headerInstance.transform.parent = parent;
			headerInstance.transform.localPosition = Vector3.zero;
			headerInstance.transform.localScale = Vector3.one;
			headerInstance.gameObject.SetActive(true);
			
			GameObjectUtility.SetLayer(headerInstance.gameObject, parent.gameObject.layer);
			headerInstance.ColliderUpdate();
		}
	}
	
	protected void AttachFooterObject(Transform parent)
	{
		if(footerInstance != null) {
			footerInstance.transform.parent = parent;
			footerInstance.transform.localPosition = Vector3.zero;
			footerInstance.transform.localScale = Vector3.one;
			footerInstance.gameObject.SetActive(true);
			
			GameObjectUtility.SetLayer(footerInstance.gameObject, parent.gameObject.layer);
			footerInstance.SceneChangeInit();
			
		}
	}
	
	
	/// <summary>
	/// 取得したHeader,FooterのObjをRemoveする、普段は呼ばなくていい.
	/// </summary>
	public static void DestroyHeaderAndFooter()
	{
		// This only drops the cache entries and the static references, so the next Awake with
		// header and footer enabled loads fresh instances.
		if(headerInstance != null) {
			OmGlobalValues.GetInstance().RemoveCacheGameObject("header_obj");
			headerInstance = null;
		}
	
		if(footerInstance != null) {
			OmGlobalValues.GetInstance().RemoveCacheGameObject("footer_obj");
			footerInstance = null;
		}
	}
	

    //================================
    // 2D/3DのBoxColliderの生成/生成を切り替える
    // 1フレーム遅らせて生成する必要がある
    private void ChangeBoxCollider(GameObject gameObj, int layer)
    {
        // On the "2D UI" layer, every 3D BoxCollider below gameObj is recorded as a Vector2 center
        // and size and then removed. On any other layer, every BoxCollider2D is recorded as
        // Vector3 values with z 0 and depth 1. Destroy only takes effect at the end of the frame,
        // so LateUpdateBoxCollider adds the replacements later. If the same GameObject is recorded
        // twice before that run, Dictionary.Add throws.
        BoxCollider2D[] box2DCols = gameObj.GetComponentsInChildren<BoxCollider2D>();
        BoxCollider[] boxCols = gameObj.GetComponentsInChildren<BoxCollider>();
        
        if(box2DCols != null && boxCols != null) {
        	if(layer == LayerMask.NameToLayer("2D UI")) {
        	    foreach(BoxCollider collider in boxCols) {
                    colliderCenterTable.Add(collider.gameObject, new Vector2(collider.center.x, collider.center.y));
                    colliderSizeTable.Add(collider.gameObject, new Vector2(collider.size.x, collider.size.y));
                    Destroy(collider);
        	    }
			}
			else {
				foreach(BoxCollider2D collider in box2DCols) {
                    colliderCenterTable.Add(collider.gameObject, new Vector3(collider.offset.x, collider.offset.y, 0));
                    colliderSizeTable.Add(collider.gameObject, new Vector3(collider.size.x, collider.size.y, 1));
                    Destroy(collider);
				}
			}
			
			Main.RegistProcesesLate(LateUpdateBoxCollider);
        }
    }
    
    private bool LateUpdateBoxCollider()
    {
        if(colliderCenterTable.Count > 0 && colliderSizeTable.Count > 0) {
        	// Example: a collider with center (1, 2, 3) and size (4, 5, 6) comes back as a
        	// BoxCollider2D with offset (1, 2) and size (4, 5). An offset of (1, 2) with size (4,
        	// 5) comes back as a BoxCollider with center (1, 2, 0) and size (4, 5, 1). Clearing
        	// the tables afterwards lets the next call start empty.
        	foreach(KeyValuePair<GameObject, object> keypair in colliderSizeTable) {
        		GameObject gameObj = (GameObject)keypair.Key;
        		if(keypair.Value is Vector2) {
	        		BoxCollider2D collider = gameObj.AddComponent<BoxCollider2D>();
	        		collider.size = (Vector2)keypair.Value;
	        		if(colliderCenterTable.ContainsKey(gameObj)) {
		        		collider.offset = (Vector2)colliderCenterTable[gameObj];
	        		}
        		}
        		else {
        			BoxCollider collider = gameObj.AddComponent<BoxCollider>();
	        		collider.size = (Vector3)keypair.Value;
	        		if(colliderCenterTable.ContainsKey(gameObj)) {
		        		collider.center = (Vector3)colliderCenterTable[gameObj];
	        		}
        		}
        	}
        	colliderCenterTable.Clear();
        	colliderSizeTable.Clear();
        }
        return true;
    }
    
    
    
    
    /// <summary>
    /// These virtual handlers are empty: a derived scene overrides only the ones it needs, and the
    /// rest ignore their arguments.
    /// </summary>
    public virtual void OnReceiveMoveToForHome(string userId, Vector3 movePos){}
    public virtual void OnReceiveMatchingRequest(System.Collections.IDictionary jsonData){}
    public virtual void OnReceiveMatchingStatusOn(string userId, string questName, string userCode){}
    public virtual void OnReceiveMatchingStatusOff(string userId){}
    public virtual void OnReceiveStampForHome(string userId, int stampNumber){}
    public virtual void OnReceiveAddPlayerForHome(string userId){}
    public virtual void OnReceiveRemovePlayerForHome(string userId){}
    public virtual void OnReceiveChangeStatusForHome(string userId){}
    public virtual void OnReceiveToMatchingRoom(System.Collections.IDictionary jsonData){}
    public virtual void OnReceiveAddMatchingRoom(System.Collections.IDictionary jsonData){}
    public virtual void OnReceiveDelMatchingRoom(System.Collections.IDictionary jsonData){}
    public virtual void OnReceiveTimeOverMatching(){}
    public virtual void OnReceiveChangeStatusForMatching(System.Collections.IDictionary statusInfo){}
    public virtual void OnReceiveToMatchingBattle(string battleGroupId, int questId, int questStageId) {}
    
    public virtual void OnReceiveError(System.Collections.IDictionary jsonData) {}
    public virtual void OnReceiveError(int errorCode) {}
}
