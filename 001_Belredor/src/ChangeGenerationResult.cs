/*
 * Builds a placeholder player on Start, spawns its Spine character under SpineTransform as a
 * hidden sprite, and fills the generation and name labels. Update then polls each frame. Once the
 * sprite's skeleton animation and renderer exist, it starts the long lobby idle motion once. On
 * the following frame it shows the character with its weapon hidden. OnNextButton asks
 * SceneChangeGeneration to move to its Seikaku page.
 */
using UnityEngine;
using Belredor.Data;
using Belredor.UnitySpine;

using Torteza;

public class ChangeGenerationResult : MonoBehaviour {

	[SerializeField]
    private SceneChangeGeneration	ChangeGeneration	= null;

	[SerializeField]
	private GameObject OmNGUIRootFront = null;

	[SerializeField]
	private Transform SpineTransform = null;
	private PlayerData		player;
	private	SpinePlayerSprite	playerSpine;
	private float rootScale = 1.0f;

	private bool playerStartWeaponFlag = false;
	private Vector3	startPosition		= new Vector3 ( -155.0f, 10.0f, 0.0f );

	private float playerSpineScale = 2.0f;
	private bool playerStartMotionFlag = true;

    [SerializeField]
    private UILabel Generation = null;
    [SerializeField]
    private UILabel PlayerName = null;
	
	//----------------------------------------------------------------------------
	// Use this for initialization
	private void Start(){
		// The NGUI root's x scale turns the fixed start position into world units; with a root
		// scale of 0.5 the sprite lands at (-77.5, 5, 0).
		rootScale = this.OmNGUIRootFront.transform.localScale.x;

		this.player = new PlayerData ();
        ResultUpdata();
	}

    /// <summary>
    /// 結果の更新
    /// </summary>
    public void ResultUpdata(){
        this.player.PlayerName = Localize.GetWord( "dummy_player_name" );
        this.player.LoadWeaponSkeletonAsset ();
		this.playerSpine	= SpinePlayerSprite.Create ( this.player, this.SpineTransform );
		this.playerSpine.transform.position		= new Vector3 ( this.startPosition.x * this.rootScale, this.startPosition.y * this.rootScale, this.startPosition.z * this.rootScale );
		// Multiplies the scale the sprite was created with by playerSpineScale, so a created scale
		// of 1 becomes 2 on every axis.
		this.playerSpine.transform.localScale	= new Vector3 ( this.playerSpine.transform.localScale.x * this.playerSpineScale, this.playerSpine.transform.localScale.y * this.playerSpineScale, this.playerSpine.transform.localScale.z * this.playerSpineScale );
		this.playerSpine.name					= this.player.PlayerName;
		this.playerSpine.SetVisible ( false );

        // The generation is shown one-based: a Generation of 0 displays "1".
        Generation.text   = (this.player.Generation +1).ToString();
        PlayerName.text   = this.player.PlayerName;
    }

	/// <summary>
	/// プレイヤーの開始モーション処理.
	/// </summary>
	private void PlayerStartMotion(){

		//モーション開始後なら表示する.
		if (this.playerStartWeaponFlag) {

			this.playerSpine.SetVisibleWeapon ( false );
			this.playerSpine.SetVisible ( true );

			this.playerStartWeaponFlag = false;
		}

		// These checks keep the motion from starting before the Spine sprite has its animation and
		// renderer. The motion flag makes this branch run only once.
		if (
			this.playerStartMotionFlag && 
			this.playerSpine && 
			this.playerSpine.skeletonAnimation != null &&
			this.playerSpine.skeletonRenderer != null
			) {
			
			this.playerSpine.PlayLobbyIdlingLong ( 1f );
			
			this.playerStartMotionFlag = false;
			// The weapon flag set here is consumed on the next Update, so the character becomes
			// visible one frame after its idle motion starts.
			this.playerStartWeaponFlag = true;
		}
	}

	private void Update(){
		this.PlayerStartMotion();
	}

	//=====================================
	/// <summary>
	/// ボタンタッチした際の処理.
	/// </summary>
	public void OnNextButton(){
        ChangeGeneration.ChangePage(SceneChangeGeneration.Page.Seikaku);
    }
}
