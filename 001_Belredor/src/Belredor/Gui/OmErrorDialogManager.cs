/*
 * Shows one modal error dialog at a time for server and file errors, and decides what each
 * dialog's buttons do. A numeric error code goes through typeInErrorCodeTable to a dialog type,
 * and the type picks a prefab from prefabTable. OpenByType instantiates that prefab, stores Yes/No
 * callbacks and a displayed code in the caller's parameter dictionary, and opens the dialog
 * through one of the Open* message builders. Most button handlers change scene and set
 * closedAction, so the API connection taken from the same dictionary is released once the dialog
 * closes. LateUpdate later turns cached 2D collider shapes into 3D BoxColliders and destroys a
 * dialog once it reports closed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Net;
using Torteza.Resource;
using Belredor.Data;

namespace Belredor.Gui
{
    /// <summary>
    /// A scene-level component driven through static methods. Awake must run before any of them,
    /// because each one does nothing while instance is null. Only currentDialog is tracked, so a
    /// second Open call is ignored while a dialog is up, whereas the file-error openers replace it.
    /// </summary>
    public class OmErrorDialogManager : MonoBehaviour
    {
        #region CONST
        /// <summary>
        /// 汎用エラー ( ライブラリデフォルトで取れないものなど )
        /// </summary>
        private const int TYPE_DEFAULT = 0;

        /// <summary>
        /// ネットワークエラー ( リトライ可能 )
        /// </summary>
        private const int TYPE_NETWORK_ERROR = 1;

        /// <summary>
        /// 入国審査エラー ( お問い合わせボタン )
        /// </summary>
        private const int TYPE_BAN_ERROR = 2;

        /// <summary>
        /// 魔法石不足エラー ( 魔法石購入ボタン )
        /// </summary>
        private const int TYPE_MONEY_SHORTAGE_ERROR = 3;

        /// <summary>
        /// フェイズエラー ( 原則進行不可 )
        /// </summary>
        private const int TYPE_PROGRESS_ERROR = 4;

        /// <summary>
        /// コンテンツアクセスエラー ( トップボタン )
        /// </summary>
        private const int TYPE_CONTENTS_ACCESS_ERROR = 5;

        /// <summary>
        /// アプリバージョンエラー ( ストアリンク )
        /// </summary>
        private const int TYPE_APP_VERSION_ERROR = 6;

        /// <summary>
        /// 本日メンテ ( タイトル )
        /// </summary>
        private const int TYPE_MAINTENANCE_ERROR = 7;

        /// <summary>
        /// リジェクトエラー
        /// </summary>
        private const int TYPE_REJECT_ERROR = 8;

        /// <summary>
        /// マッチングリジェクトエラー
        /// </summary>
        private const int TYPE_MATCHING_ERROR = 9;

        /// <summary>
        /// 戦闘開始エラー
        /// </summary>
        private const int TYPE_BATTLE_START_ERROR = 10;

        /// <summary>
        /// 戦闘結果エラー
        /// </summary>
        private const int TYPE_BATTLE_RESULT_ERROR = 11;

        /// <summary>
        /// 戦闘コンティニューエラー ( コンティニュー可能時 コンティニュー不可能時 ) 
        /// </summary>
        private const int TYPE_BATTLE_CONTINUE_ERROR = 12;

        /// <summary>
        /// シンクロ挑戦エラー ( リザルト画面 ) 弾く
        /// </summary>
        private const int TYPE_BATTLE_SYNCHRO_ERROR = 13;

        /// <summary>
        /// 世代交代性別変更エラー
        /// </summary>
        private const int TYPE_GENERATION_GENDER_ERROR = 14;

        /// <summary>
        /// 世代交代技変更エラー
        /// </summary>
        private const int TYPE_GENERATION_SKILL_ERROR = 15;

        /// <summary>
        /// データアップデートエラー(リトライ可能)
        /// </summary>
        private const int TYPE_DATA_UPDATE = 16;

        /// <summary>
        /// その場にとどまるエラー
        /// </summary>
        private const int TYPE_STAY_ON_THE_SCENE = 17;

        /// <summary>
        /// ユーザーコードでの認証エラー(ユーザーコード登録時の対象外ユーザーエラー)
        /// </summary>
        private const int TYPE_USER_CODE = 18;

        /// <summary>
        /// ダイアログの表示深度
        /// </summary>
        private const int DIALOG_DEPTH = 20;
        #endregion


        #region Const
        /// <summary>
        /// プレハブのパスプレフィックス
        /// </summary>
        private const string PREFAB_PATH_PREFIX = "Prefabs/Scene/ErrorDialog";

        /// <summary>
        /// リトライAPI情報の取得に使用するキー
        /// </summary>
        public const string KEY_API_CONNECT = "ApiConnect";

        /// <summary>
        /// エラーコードの表示に使用するキー
        /// </summary>
        private const string KEY_ERROR_CODE_VIEW = "ErrorCodeView";

        /// <summary>
        /// YESコールバックに使用するキー
        /// </summary>
        private const string KEY_CALLBACK_YES = "CallbackYes";

        /// <summary>
        /// NOコールバックに使用するキー
        /// </summary>
        private const string KEY_CALLBACK_NO = "CallbackNo";

        /// <summary>
        /// Customメッセージに使用するキー
        /// </summary>
        private const string KEY_CUSTOM_MESSAGE = "custom_msg";

        #endregion


        #region Variable
        /// <summary>
        /// 表示中のモーダルダイアログ
        /// </summary>
        private OmModalDialog currentDialog;
        
        /// <summary>
        /// 表示中のモーダルダイアログに渡されたパラメータ
        /// </summary>
        private IDictionary currentDialogParams;
        
        /// <summary>
        /// ダイアログを閉じたら実行するアクション
        /// </summary>
        private Action closedAction;

        /// <summary>
        /// ダイアログ表示時に生成するコライダーのサイズが格納される
        /// Updateを回してコライダーを作成する必要がある為のキャッシュ
        /// ※ダイアログ表示時に同フレームでコライダー設定すると
        ///   表示サイズと当たり判定がズレて、ボタンが押せる深度が変化する現象が見られた為
        /// </summary>
        private Dictionary<GameObject, Vector3> dialogSizeTable = new Dictionary<GameObject, Vector3>();

        /// <summary>
        /// ダイアログ表示時に生成するコライダーセンターが格納される
        /// Updateを回してコライダーを作成する必要がある為のキャッシュ
        /// ※ダイアログ表示時に同フレームでコライダー設定すると
        ///   表示サイズと当たり判定がズレて、ボタンが押せる深度が変化する現象が見られた為
        /// </summary>
        private Dictionary<GameObject, Vector3> dialogCenterTable = new Dictionary<GameObject, Vector3>();

        #endregion


        #region ErrorCode
        /// <summary>
        /// エラーコードリスト 
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// CodeStart and Code000 share the value 0, so the table entry keyed by CodeStart also
            /// answers for Code000. A raw code of 0 therefore maps to TYPE_PROGRESS_ERROR.
            /// </summary>
            CodeStart = 0,

            // API Network
            Code000 = 0,
            /// <summary>
            /// In the table, 400, 408 and 500 map to the retryable network dialog, and 401, 402,
            /// 404, 410, 426 and 503 each map to their own type.
            /// </summary>
            Code400 = 400,
            Code401 = 401,
            Code402 = 402,
            Code404 = 404,
            Code408 = 408,
            Code410 = 410,
            Code426 = 426,
            Code500 = 500,
            Code503 = 503,

            // API Logic
            Code1000 = 1000,
            /// <summary>
            /// Code1000, Code1001, Code1004 to Code1006 and Code1010 to Code1015 have no entry in
            /// typeInErrorCodeTable. HasErrorCode rejects them, so Open shows nothing for them.
            /// </summary>
            Code1001 = 1001,
            Code1002 = 1002,
            Code1003 = 1003,
            Code1004 = 1004,
            Code1005 = 1005,
            Code1006 = 1006,
            Code1007 = 1007,
            Code1008 = 1008,
            Code1009 = 1009,
            Code1010 = 1010,
            Code1011 = 1011,
            Code1012 = 1012,
            Code1013 = 1013,
            Code1014 = 1014,
            Code1015 = 1015,
            Code1016 = 1016,
            Code1017 = 1017,
            Code1018 = 1018,
            Code1019 = 1019,
            Code1022 = 1022,
            Code1023 = 1023,
            Code1024 = 1024,
            Code1029 = 1029,
            Code1031 = 1031,
            Code1033 = 1033,
            Code1034 = 1034,
            Code1035 = 1035,
            Code1036 = 1036,
            Code1037 = 1037,
            Code1038 = 1038,
            Code1039 = 1039,

            /// <summary>
            /// All three 2000-range codes map to TYPE_PROGRESS_ERROR; OpenLoginError sends 2000.
            /// </summary>
            Code2000 = 2000,
            Code2001 = 2001,
            Code2002 = 2002,

            /// <summary>
            /// 3004, 3010 and 3011 keep the player on the current scene and 3012 goes to the
            /// user-code type. The rest of 3000 to 3009 map to TYPE_PROGRESS_ERROR.
            /// </summary>
            Code3000 = 3000,
            Code3001 = 3001,
            Code3002 = 3002,
            Code3003 = 3003,
            Code3004 = 3004,
            Code3005 = 3005,
            Code3006 = 3006,
            Code3007 = 3007,
            Code3008 = 3008,
            Code3009 = 3009,
            Code3010 = 3010,
            Code3011 = 3011,
            Code3012 = 3012,
            /// <summary>
            /// ID END
            /// </summary>
            CodeEnd = 3013,
        };

        /// <summary>
        /// エラーコードとエラータイプの変換テーブル
        /// </summary>
        private static Dictionary<ErrorCode, int> typeInErrorCodeTable = new Dictionary<ErrorCode, int>()
		{
			{ ErrorCode.CodeStart, TYPE_PROGRESS_ERROR },
			
			{ ErrorCode.Code400, TYPE_NETWORK_ERROR },
			{ ErrorCode.Code401, TYPE_BAN_ERROR },
			{ ErrorCode.Code402, TYPE_MONEY_SHORTAGE_ERROR },
			{ ErrorCode.Code404, TYPE_PROGRESS_ERROR },
			{ ErrorCode.Code408, TYPE_NETWORK_ERROR },
			{ ErrorCode.Code410, TYPE_CONTENTS_ACCESS_ERROR },
			{ ErrorCode.Code426, TYPE_APP_VERSION_ERROR },
			{ ErrorCode.Code500, TYPE_NETWORK_ERROR },
			{ ErrorCode.Code503, TYPE_MAINTENANCE_ERROR },
			
            { ErrorCode.Code1002, TYPE_BATTLE_RESULT_ERROR },
            { ErrorCode.Code1003, TYPE_BATTLE_CONTINUE_ERROR },
			{ ErrorCode.Code1017, TYPE_CONTENTS_ACCESS_ERROR },
			
            { ErrorCode.Code1007, TYPE_REJECT_ERROR },
			{ ErrorCode.Code1008, TYPE_REJECT_ERROR },
			{ ErrorCode.Code1009, TYPE_REJECT_ERROR },
			{ ErrorCode.Code1016, TYPE_PROGRESS_ERROR },
			{ ErrorCode.Code1018, TYPE_PROGRESS_ERROR },
			{ ErrorCode.Code1019, TYPE_REJECT_ERROR },
			{ ErrorCode.Code1022, TYPE_REJECT_ERROR },
			
            { ErrorCode.Code1023, TYPE_MATCHING_ERROR },
            { ErrorCode.Code1024, TYPE_BATTLE_START_ERROR },
            { ErrorCode.Code1029, TYPE_BATTLE_START_ERROR },
			{ ErrorCode.Code1031, TYPE_REJECT_ERROR },
            { ErrorCode.Code1033, TYPE_REJECT_ERROR },
            { ErrorCode.Code1034, TYPE_BATTLE_SYNCHRO_ERROR },
            { ErrorCode.Code1035, TYPE_GENERATION_GENDER_ERROR },
			{ ErrorCode.Code1036, TYPE_GENERATION_SKILL_ERROR },
			{ ErrorCode.Code1037, TYPE_BATTLE_CONTINUE_ERROR },
			{ ErrorCode.Code1038, TYPE_BATTLE_START_ERROR },
			{ ErrorCode.Code1039, TYPE_STAY_ON_THE_SCENE },
			
            { ErrorCode.Code2000, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code2001, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code2002, TYPE_PROGRESS_ERROR },
			
            { ErrorCode.Code3000, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code3001, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code3002, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code3003, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code3004, TYPE_STAY_ON_THE_SCENE },
            { ErrorCode.Code3005, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code3006, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code3007, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code3008, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code3009, TYPE_PROGRESS_ERROR },
            { ErrorCode.Code3010, TYPE_STAY_ON_THE_SCENE },
            { ErrorCode.Code3011, TYPE_STAY_ON_THE_SCENE },
            { ErrorCode.Code3012, TYPE_USER_CODE },
		};
        #endregion

        #region ErrorType
        /// <summary>
        /// タイプ別のプレハブ名
        /// </summary>
        private static Dictionary<int, string> prefabTable = new Dictionary<int, string>()
         {
             { TYPE_DEFAULT, "ErrorDialog1" },
             { TYPE_NETWORK_ERROR, "ErrorDialog400" },
             { TYPE_BAN_ERROR, "ErrorDialog401" },
             { TYPE_MONEY_SHORTAGE_ERROR, "ErrorDialog402" },
             { TYPE_PROGRESS_ERROR, "ErrorDialog404" },
             { TYPE_CONTENTS_ACCESS_ERROR, "ErrorDialog410" },
             { TYPE_APP_VERSION_ERROR, "ErrorDialog426" },
             { TYPE_MAINTENANCE_ERROR, "ErrorDialog503" },
             { TYPE_REJECT_ERROR, "ErrorDialog1007" },
             { TYPE_MATCHING_ERROR, "ErrorDialog1007" },
             { TYPE_BATTLE_START_ERROR, "ErrorDialog1007" },
             { TYPE_BATTLE_RESULT_ERROR, "ErrorDialog1002" },
             { TYPE_BATTLE_CONTINUE_ERROR, "ErrorDialog1002" },
             { TYPE_BATTLE_SYNCHRO_ERROR, "ErrorDialog1002" },
             { TYPE_GENERATION_GENDER_ERROR, "ErrorDialog1002" },
             { TYPE_GENERATION_SKILL_ERROR, "ErrorDialog1002" },
             { TYPE_DATA_UPDATE, "ErrorDialog404" },
             { TYPE_STAY_ON_THE_SCENE, "ErrorDialog1002" },
             { TYPE_USER_CODE, "ErrorDialog1002" },
         };
        #endregion

        #region Instance
        /// <summary>
        /// シーン内に1インスタンスのみ存在する
        /// </summary>
        private static OmErrorDialogManager instance = null;
        
        /// <summary>
        /// Returns null until an Awake has run. When several components exist, this returns the one
        /// whose Awake ran last.
        /// </summary>
        public static OmErrorDialogManager GetInstance()
        {
            return instance;
        }
        #endregion

        #region Util
        /// <summary>
        /// エラーコードが利用可能か確認する
        /// </summary>
        /// <param name="_code"></param>
        /// <returns></returns>
        public static bool HasErrorCode(int _code)
        {
            // Casting any int to the enum succeeds even without a matching member, so the table
            // lookup alone decides the result. For example, 1002 gives true, while 1000 gives
            // false because it has no table entry, and 999 also gives false.
            try
            {
                ErrorCode code = (ErrorCode)_code;
                return typeInErrorCodeTable.ContainsKey(code);
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region PublicFunction
        /// <summary>
        /// ダイアログを開く
        /// </summary>
        /// <param name="code">     エラーコード          </param>
        /// <param name="dialogParams">ポップ表示に利用するパラメータ</param>
        public static void Open(int code, IDictionary dialogParams)
        {
            // Codes outside the table are dropped silently, with no fallback to the default
            // dialog.
            if (instance != null && HasErrorCode(code))
            {
                // While a dialog is showing, further codes are ignored rather than queued, so the
                // first error stays on screen.
                if (instance.currentDialog == null)
                {
                    // Example: code 500 gives TYPE_NETWORK_ERROR and prefab ErrorDialog400, with
                    // Retry on Yes and back-to-title on No.
                    int type = typeInErrorCodeTable[(ErrorCode)code];
                    // The dictionary is the caller's own, and OpenByType adds callback and code
                    // keys to it. It must therefore be writable, and must not already hold
                    // CallbackYes, CallbackNo or ErrorCodeView for the types that add them, since
                    // Add throws on a duplicate key.
                    instance.OpenByType(type, code, dialogParams);
                }
            }
        }

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        public static void Close()
        {
            if (instance != null)
            {
                // Passing true releases the API connection found under ApiConnect before the
                // dialog is destroyed. This path does not invoke closedAction.
                instance.CloseCurrentDialog(true);
            }
        }

        /// <summary>
        /// ログインエラー
        /// </summary>
        public static void OpenLoginError()
        {
            if (instance != null)
            {
                // 2000 resolves to TYPE_PROGRESS_ERROR, so the dialog shows code 2000 and its Yes
                // button returns to the title with relogin set.
                Open(2000, null);
            }
        }

        /// <summary>
        /// ファイル読み込みエラー
        /// </summary>
        /// <param name="loader"></param>
        public static void OpenFileError(AesBaseFileLoader loader)
        {
            if (instance != null)
            {
                // The loader's file path is stored under custom_msg. The buttons come from the
                // progress-error branch of OpenByType.
                Dictionary<object, object> dic = new Dictionary<object, object>();
                dic.Add(KEY_CUSTOM_MESSAGE, loader.GetFilePath() );
                // Calls OpenByType directly and skips Open's single-dialog check. A dialog already
                // showing is replaced through CloseCurrentDialog(false), which leaves that
                // dialog's connection open.
                instance.OpenByType(TYPE_PROGRESS_ERROR, (int)ErrorCode.Code404, dic);
            }
        }

        /// <summary>
        /// ファイル読み込みエラー
        /// </summary>
        /// <param name="loader"></param>
        public static void OpenFileTimeOut(AesBaseFileLoader loader)
        {
            if (instance != null)
            {
                Dictionary<object, object> dic = new Dictionary<object, object>();
                dic.Add(KEY_CUSTOM_MESSAGE, loader.GetFilePath() );
                // The type is fixed to TYPE_PROGRESS_ERROR although the table maps 408 to the
                // network type. This dialog shows code 408 and offers only a Yes that returns to
                // the title.
                instance.OpenByType(TYPE_PROGRESS_ERROR, (int)ErrorCode.Code408, dic);
            }
        }
        #endregion

        #region MonoMethod
        private void Awake()
        {
            // Whichever component awakes last becomes the target of every static call.
            instance = this;
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Updateで必要な処理を実施する
        /// </summary>
        private void LateUpdate()
        {
            // Colliders are built here, at least one LateUpdate after CreateDialogGameObject
            // cached the shapes. Both tables are filled and emptied together, so checking both
            // counts is the same as checking one.
            if (dialogSizeTable.Count > 0 && dialogCenterTable.Count > 0)
            {
                foreach (var obj in dialogSizeTable.Keys)
                {
                    // Each cached object gets a 3D BoxCollider sized from its former
                    // BoxCollider2D, with depth 1 and center z 0. For example, a 2D size of (300,
                    // 80) with offset (0, -10) becomes size (300, 80, 1) with center (0, -10, 0).
                    BoxCollider box = obj.AddComponent<BoxCollider>();
                    box.size = dialogSizeTable[obj];
                    if (dialogCenterTable.ContainsKey(obj))
                    {
                        box.center = dialogCenterTable[obj];
                    }
                }
                // Clearing after the loop, not inside it, keeps the foreach over Keys from failing
                // on a modified collection.
                dialogSizeTable.Clear();
                dialogCenterTable.Clear();
            }

            if (currentDialog != null)
            {
                // IsClosed is polled every frame because the dialog closes itself, and the manager
                // learns of it only here.
                if (currentDialog.IsClosed())
                {
                    // closedAction runs before Destroy, while currentDialogParams still holds the
                    // dialog's dictionary, which CloseApiConnect needs to find the ApiConnect. It
                    // is nulled afterwards so it fires once.
                    if (closedAction != null)
                    {
                        closedAction.Invoke();
                        closedAction = null;
                    }
                    // currentDialogParams is not cleared on this path; the next OpenByType
                    // replaces it.
                    Destroy(currentDialog.gameObject);
                    currentDialog = null;
                }
            }
        }
        #endregion

        #region Interface
        /// <summary>
        /// Returns true when an open dialog consumed the back key, and false when none is showing,
        /// which leaves the key to the caller.
        /// </summary>
        public bool OnClickBackKey()
        {
            if (currentDialog != null)
            {
                // Back acts as No when the dialog has one, otherwise as Yes. For a network error
                // this runs OnBackTitle, not a retry, and a reject dialog has neither key, so only
                // the close steps below run.
                if (currentDialogParams.Contains(KEY_CALLBACK_NO))
                {
                    Action action = (Action)currentDialogParams[KEY_CALLBACK_NO];
                    action();
                }
                else if (currentDialogParams.Contains(KEY_CALLBACK_YES))
                {
                    Action action = (Action)currentDialogParams[KEY_CALLBACK_YES];
                    action();
                }
                // A dialog that does not close itself stays up, yet the key is still reported as
                // handled, so back cannot dismiss such a dialog.
                if (!currentDialog.IsAutoClose())
                {
                    return true;
                }
                // The callback above may have just set closedAction, as OnBackTitle does, so it
                // runs here in the same call and releases the connection.
                if (closedAction != null)
                {
                    closedAction.Invoke();
                    closedAction = null;
                }
                // Clears every pending collider shape, not only this dialog's, before destroying
                // the dialog.
                dialogCenterTable.Clear();
                dialogSizeTable.Clear();
                Destroy(currentDialog.gameObject);
                currentDialog = null;
                return true;
            }
            return false;
        }
        #endregion

        #region OpenByType
        /// <summary>
        /// タイプ別にダイアログを開く
        /// </summary>
        private void OpenByType(int type, int code, IDictionary dialogParams)
        {
            // Both delegates are declared once and assigned only in the branches that use them.
            Action yesAction;
            Action noAction;

            // The new object is built first. If the type has no prefab or loading fails, the call
            // returns and any dialog already showing is left untouched.
            GameObject dialogGameObject = CreateDialogGameObject(type);
            if (dialogGameObject == null)
            {
                return;
            }

            // Runs after creation so the new dialog's cached colliders survive, since
            // CloseCurrentDialog removes only entries under the old dialog's transform. Passing
            // false leaves the old dialog's connection open and does not call closedAction.
            CloseCurrentDialog(false);

            // A null dictionary is replaced with an empty one that then receives the callbacks, so
            // the dialog still works without caller parameters and its texts fall back to
            // localized defaults.
            if (dialogParams == null)
            {
                dialogParams = new Dictionary<object, object>();
            }

            currentDialog = dialogGameObject.GetComponent<OmModalDialog>();
            // Every error dialog gets the same depth, DIALOG_DEPTH of 20.
            currentDialog.Depth = DIALOG_DEPTH;
            currentDialogParams = dialogParams;

            // Read before the switch because the battle-result and continue branches choose their
            // target by it. None means no usable play_mode was supplied.
            BattlePlayingData.Mode play_mode = GetBattlePlayMode(currentDialogParams);

            switch (type)
            {
                // Example: code 500 with error_msg "Busy" gives Yes retry and No back-to-title.
                // The text is "Busy", a line break, the localized code label and "500", all inside
                // the markup pair.
                case TYPE_NETWORK_ERROR:
                    yesAction = OnRetryApi;
                    noAction = OnBackTitle;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    dialogParams.Add(KEY_CALLBACK_NO, noAction);
                    dialogParams.Add(KEY_ERROR_CODE_VIEW, code.ToString());
                    OpenYesNoWithMessage(currentDialog, dialogParams);
                    break;
                // Passing false keeps the dialog open after Yes, so the inquiry page opens while
                // the dialog remains.
                case TYPE_BAN_ERROR:
                    yesAction = OnOpenInquiryWebPage;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    OpenYesWithMessage(currentDialog, dialogParams, false);
                    break;
                case TYPE_MONEY_SHORTAGE_ERROR:
                    yesAction = OnOpenBuyRealMoney;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    OpenYesNoWithMessage(currentDialog, dialogParams);
                    break;
                case TYPE_PROGRESS_ERROR:
                case TYPE_CONTENTS_ACCESS_ERROR:
                    yesAction = OnBackTitle;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    dialogParams.Add(KEY_ERROR_CODE_VIEW, code.ToString());
                    OpenYesWithMessage(currentDialog, dialogParams, true);
                    break;
                // OpenYes with false likewise keeps this dialog up after the store link opens.
                case TYPE_APP_VERSION_ERROR:
                    yesAction = OnOpenApplicationStore;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    OpenYes(currentDialog, dialogParams, false);
                    break;

                case TYPE_MAINTENANCE_ERROR:
                    yesAction = OnToMaintenanceScene;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    OpenYes(currentDialog, dialogParams, true);
                    break;

                case TYPE_REJECT_ERROR:
                    // A reject dialog has no Yes yesAction. The connection is released only through
                    // closedAction, once the dialog closes.
                    closedAction = CloseApiConnect;
                    OpenYesWithMessage(currentDialog, dialogParams, true);
                    break;

                case TYPE_MATCHING_ERROR:
                    yesAction = OnOpenPopupInputMatching;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    OpenYesWithMessage(currentDialog, dialogParams, true);
                    break;

                // Battle-start errors, which are 1024, 1029 and 1038, return to the title without
                // showing the code.
                case TYPE_BATTLE_START_ERROR:
                    yesAction = OnBackTitle;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    OpenYesWithMessage(currentDialog, dialogParams, true);
                    break;
                // Without a play mode, Yes goes back to the title and the code is shown. With one,
                // Yes goes to the result scene of that mode and no code is shown.
                case TYPE_BATTLE_RESULT_ERROR:
                {
                    if(play_mode == BattlePlayingData.Mode.None)
                    {
                        yesAction = OnBackTitle;
                        dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                        dialogParams.Add(KEY_ERROR_CODE_VIEW, code.ToString());
                        OpenYesWithMessage(currentDialog, dialogParams, true);
                    }
                    else
                    {
                        yesAction = OnToBattleResultScene;
                        dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                        OpenYesWithMessage(currentDialog, dialogParams, true);
                    }
                    break;
                }
                // Same split as the result branch, except that with a mode Yes re-enters the
                // battle through OnToBattleStageScene.
                case TYPE_BATTLE_CONTINUE_ERROR:
                {
                    if (play_mode == BattlePlayingData.Mode.None) 
                    {
                        yesAction = OnBackTitle;
                        dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                        dialogParams.Add(KEY_ERROR_CODE_VIEW, code.ToString());
                        OpenYesWithMessage(currentDialog, dialogParams, true);
                    }
                    else
                    {
                        yesAction = OnToBattleStageScene;
                        dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                        OpenYesWithMessage(currentDialog, dialogParams, true);
                    }
                    break;
                }
                // Shows the code and sends the player to the multi-battle result on Yes.
                case TYPE_BATTLE_SYNCHRO_ERROR:
                    yesAction = OnToSynchroResult;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    dialogParams.Add(KEY_ERROR_CODE_VIEW, code.ToString());
                    OpenYesWithMessage(currentDialog, dialogParams, true);
                    break;

                case TYPE_GENERATION_GENDER_ERROR:
                    yesAction = OnToChangeGenerationGender;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    dialogParams.Add(KEY_ERROR_CODE_VIEW, code.ToString());
                    OpenYesWithMessage(currentDialog, dialogParams, true);
                    break;

                case TYPE_GENERATION_SKILL_ERROR:
                    yesAction = OnToChangeGenerationSkill;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    dialogParams.Add(KEY_ERROR_CODE_VIEW, code.ToString());
                    OpenYesWithMessage(currentDialog, dialogParams, true);
                    break;

                // Shows the code and moves to the download scene on Yes.
                case TYPE_DATA_UPDATE:
                    yesAction = OnToDataDownload;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    dialogParams.Add(KEY_ERROR_CODE_VIEW, code.ToString());
                    OpenYesWithMessage(currentDialog, dialogParams, true);
                    break;
                // Yes runs StayOnTheScene, which has an empty body, so the dialog only closes and
                // this branch arranges no connection release.
                case TYPE_STAY_ON_THE_SCENE:
                    yesAction = StayOnTheScene;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    dialogParams.Add(KEY_ERROR_CODE_VIEW, code.ToString());
                    OpenYesWithMessage(currentDialog, dialogParams, true);
                    break;
                // Shows the code and returns to battle select on Yes.
                case TYPE_USER_CODE:
                    yesAction = OnToBattleSelect;
                    dialogParams.Add(KEY_CALLBACK_YES, yesAction);
                    dialogParams.Add(KEY_ERROR_CODE_VIEW, code.ToString());
                    OpenYesWithMessage(currentDialog, dialogParams, true);
                    break;
                // TYPE_DEFAULT and any type without a case get the default Yes dialog, with no
                // callback added.
                case TYPE_DEFAULT:
                default:
                    OpenDefault(currentDialog, dialogParams);
                    break;
            }
        }
        #endregion

        #region ActionMethod
        /// <summary>
        /// 現在表示しているモーダルを終了する
        /// </summary>
        private void CloseCurrentDialog( bool withCloseApi=false )
        {
            // With no dialog showing nothing happens, so a second call does nothing.
            if (currentDialog != null)
            {
                if(withCloseApi)
                {
                    CloseApiConnect();
                }

                // Iterates over a copy of the keys because entries are removed during the loop.
                // Keys under other objects, such as a dialog created just before this call, are
                // kept.
                foreach (var key in new List<GameObject>(dialogSizeTable.Keys))
                {
                    if (key.transform.IsChildOf(currentDialog.transform))
                    {
                        dialogSizeTable.Remove(key);
                        dialogCenterTable.Remove(key);
                    }
                }
                // Destroying the whole dialog removes its children too. currentDialogParams is
                // cleared as well, so later lookups cannot reach this dialog's ApiConnect.
                Destroy(currentDialog.gameObject);
                currentDialog = null;
                currentDialogParams = null;
            }
        }

        /// <summary>
        /// デフォルトダイアログを開く
        /// </summary>
        private void OpenDefault(OmModalDialog modalDialog, IDictionary dialogParams)
        {
            // Of the message builders, only this one appends custom_msg, placed directly after the
            // message and code with no separator.
            string error_msg = GetErrorMessage(dialogParams);


            // Turns the two-character sequence backslash-n in the text into a real line break, so
            // "A\nB" written literally shows as two lines.
            error_msg = error_msg.Replace("\\n", "\n");


            string message = error_msg;
            if (dialogParams.Contains(KEY_ERROR_CODE_VIEW))
            {
                message = message + "\n" + Localize.GetWord("error_code_label") + dialogParams[KEY_ERROR_CODE_VIEW];
            }
            message += GetCustomMessage(dialogParams);
            // The whole text, including the error code line, is wrapped in the [000000] and [-]
            // markup pair.
            message = "[000000]" + message + "[-]";

            if (modalDialog != null)
            {
                // Opens as Type.Yes with empty No and close handlers. No auto-close flag is
                // passed, so the dialog's own default applies.
                modalDialog.Open(OmModalDialog.Type.Yes, message, delegate ()
                {
                    if (dialogParams.Contains(KEY_CALLBACK_YES))
                    {
                        Action action = (Action)dialogParams[(KEY_CALLBACK_YES)];
                        action();
                    }
                }, delegate () { }, delegate () { });
            }
        }

        /// <summary>
        /// モーダルダイアログ（yesのみ）を開く
        /// </summary>
        private void OpenYes(OmModalDialog modalDialog, IDictionary dialogParams, bool isAutoClose = true)
        {
            // Builds the same text, and opens the dialog the same way, as OpenYesWithMessage.
            string error_msg = GetErrorMessage(dialogParams);

            error_msg = error_msg.Replace("\\n", "\n");
            
            string message = error_msg;
            if (dialogParams.Contains(KEY_ERROR_CODE_VIEW))
            {
                message = message + "\n" + Localize.GetWord("error_code_label") + dialogParams[KEY_ERROR_CODE_VIEW];
            }
            message = "[000000]" + message + "[-]";

            if (modalDialog != null)
            {
                // A title is set only when it is non-empty, so an empty localized default keeps
                // the prefab's own title.
                string title = GetErrorTitle(dialogParams);
                if (!string.IsNullOrEmpty(title))
                {
                    modalDialog.SetTitleLabel(title);
                }
                modalDialog.Open(OmModalDialog.Type.Yes, message, delegate ()
                {
                    if (dialogParams.Contains(KEY_CALLBACK_YES))
                    {
                        Action action = (Action)dialogParams[(KEY_CALLBACK_YES)];
                        action();
                    }
                }, delegate () { }, delegate () { }, isAutoClose);
            }
        }

        /// <summary>
        /// モーダルダイアログ（yesのみ）を開く
        /// </summary>
        private void OpenYesWithMessage(OmModalDialog modalDialog, IDictionary dialogParams, bool isAutoClose = true)
        {
            string error_msg = GetErrorMessage(dialogParams);

            error_msg = error_msg.Replace("\\n", "\n");

            string message = error_msg;
            if (dialogParams.Contains(KEY_ERROR_CODE_VIEW))
            {
                message = message + "\n" + Localize.GetWord("error_code_label") + dialogParams[KEY_ERROR_CODE_VIEW];
            }
            message = "[000000]" + message + "[-]";

            if (modalDialog != null)
            {
                string title = GetErrorTitle(dialogParams);
                if (!string.IsNullOrEmpty(title))
                {
                    modalDialog.SetTitleLabel(title);
                }
                modalDialog.Open(OmModalDialog.Type.Yes, message, delegate ()
                {
                    if (dialogParams.Contains(KEY_CALLBACK_YES))
                    {
                        Action action = (Action)dialogParams[(KEY_CALLBACK_YES)];
                        action();
                    }
                }, delegate () { }, delegate () { }, isAutoClose);
            }
        }
        
        /// <summary>
        /// モーダルダイアログ（yesno）を開く
        /// </summary>
        private void OpenYesNo(OmModalDialog modalDialog, IDictionary dialogParams)
        {
            // Takes its text from the prefab's message label instead of the parameters, only
            // adding the markup. The title and the Yes/No callbacks come from dialogParams.
            if (modalDialog != null)
            {
                string message = "[000000]" + modalDialog.messageLabel.text + "[-]";

                string title = GetErrorTitle(dialogParams);
                if (!string.IsNullOrEmpty(title))
                {
                    modalDialog.SetTitleLabel(title);
                }

                modalDialog.Open(OmModalDialog.Type.YesNo, message, delegate ()
                    {
                        if (dialogParams.Contains(KEY_CALLBACK_YES))
                        {
                            Action action = (Action)dialogParams[(KEY_CALLBACK_YES)];
                            action();
                        }
                    }, delegate ()
                    {
                        if (dialogParams.Contains(KEY_CALLBACK_NO))
                        {
                            Action action = (Action)dialogParams[(KEY_CALLBACK_NO)];
                            action();
                        }
                    }, delegate () { }
                );
            }
        }

        /// <summary>
        /// モーダルダイアログ（yesno）を開く
        /// </summary>
        private void OpenYesNoWithMessage(OmModalDialog modalDialog, IDictionary dialogParams)
        {
            // Used for network and money-shortage errors. Yes and No run CallbackYes and
            // CallbackNo, and no auto-close flag is passed.
            string error_msg = GetErrorMessage(dialogParams);

            error_msg = error_msg.Replace("\\n", "\n");

            string message = error_msg;

            if (dialogParams.Contains(KEY_ERROR_CODE_VIEW))
            {
                message = message + "\n" + Localize.GetWord("error_code_label") + dialogParams[KEY_ERROR_CODE_VIEW];
            }
            message = "[000000]" + message + "[-]";

            if (modalDialog != null)
            {
                string title = GetErrorTitle(dialogParams);
                if (!string.IsNullOrEmpty(title))
                {
                    modalDialog.SetTitleLabel(title);
                }

                modalDialog.Open(OmModalDialog.Type.YesNo, message, delegate ()
                    {
                        if (dialogParams.Contains(KEY_CALLBACK_YES))
                        {
                            Action action = (Action)dialogParams[(KEY_CALLBACK_YES)];
                            action();
                        }
                    }, delegate ()
                    {
                        if (dialogParams.Contains(KEY_CALLBACK_NO))
                        {
                            Action action = (Action)dialogParams[(KEY_CALLBACK_NO)];
                            action();
                        }
                    }, delegate () { }
                );
            }
        }
        #endregion


        #region ActionMethod
        /// <summary>
        /// タイトルに戻る
        /// </summary>
        private void OnBackTitle()
        {
            // Sets closedAction rather than closing now, so the connection is released when the
            // dialog closes. relogin is pushed before the scene change is requested.
            closedAction = CloseApiConnect;
            GameManager.PushSceneParam("relogin", true);
            GameManager.ChangeScene(GameManager.Scene.Title, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
        }

        /// <summary>
        /// 新規退魔大戦のトップメニュー画面に戻る
        /// </summary>
        private void OnBackHome()
        {
            // Same as OnBackTitle, but goes to the lobby and pushes no relogin parameter.
            closedAction = CloseApiConnect;
            GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
        }

        /// <summary>
        /// データアップデートダウンロード画面に移行
        /// </summary>
        private void OnToDataDownload()
        {
            // Switches to the download scene and releases the connection once the dialog closes.
            closedAction = CloseApiConnect;
            GameManager.ChangeScene(GameManager.Scene.Download, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
        }

        /// <summary>
        /// APIをリトライする
        /// </summary>
        private void OnRetryApi()
        {
            // Takes the ApiConnect from the current dialog's parameters and restarts it.
            // closedAction is not set, so the connection is not released when this dialog closes.
            // Without an ApiConnect in the parameters, Yes does nothing.
            ApiConnect api = GetApiConnect(currentDialogParams);
            if (api != null)
            {
                api.Restart();
            }
        }

        /// <summary>
        /// お問い合わせURLを開く
        /// </summary>
        private void OnOpenInquiryWebPage()
        {
            // Opens the inquiry URL in the browser; the ban dialog opens without auto-close, so it
            // stays up.
            string url = Torteza.AppConfig.InquiryURL;
            closedAction = CloseApiConnect;
            WebViewObject.OpenBrowser(url);
        }

        /// <summary>
        /// 魔法石購入画面を開く
        /// </summary>
        private void OnOpenBuyRealMoney()
        {
            // Its only effect is to release the connection once the dialog closes.
            closedAction = CloseApiConnect;
        }

        /// <summary>
        /// ストア画面を開く
        /// </summary>
        private void OnOpenApplicationStore()
        {
            closedAction = CloseApiConnect;
            WebViewObject.OpenMarket(Torteza.AppConfig.StoreURL);
        }

        /// <summary>
        /// メンテナンス画面へ
        /// </summary>
        private void OnToMaintenanceScene()
        {
            // closedAction runs only later, when the dialog closes, not at this point.
            GameManager.ChangeScene(GameManager.Scene.Maintenance, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
            closedAction = CloseApiConnect;
        }

        /// <summary>
        /// マッチングダイアログを開く
        /// </summary>
        private void OnOpenPopupInputMatching()
        {
            // Like OnOpenBuyRealMoney, it only arranges for the connection to be released on
            // close.
            closedAction = CloseApiConnect;
        }

        /// <summary>
        /// リザルト画面へ
        /// </summary>
        private void OnToBattleResultScene()
        {
            // Reads play_mode again from the parameters. Solo, Multi and Honeymoon each have their
            // own result scene, and any other value goes to the multi-battle result.
            BattlePlayingData.Mode play_mode = GetBattlePlayMode(currentDialogParams);
            switch (play_mode)
            {
                case BattlePlayingData.Mode.Solo:
                    GameManager.ChangeScene(GameManager.Scene.SoloBattleResult, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
                    break;
                case BattlePlayingData.Mode.Multi:
                    GameManager.ChangeScene(GameManager.Scene.MultiBattleResult, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
                    break;
                case BattlePlayingData.Mode.Honeymoon:
                    GameManager.ChangeScene(GameManager.Scene.HoneymoonQuestResult, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
                    break;
                default:
                    GameManager.ChangeScene(GameManager.Scene.MultiBattleResult, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
                    break;
            }
            closedAction = CloseApiConnect;
        }


        /// <summary>
        /// 戦闘シーンへ移行
        /// </summary>
        private void OnToBattleStageScene()
        {
            BattlePlayingData.Mode play_mode = GetBattlePlayMode(currentDialogParams);

            Dictionary<string, object> dic = new Dictionary<string, object>();
            // When no continue values are stored, the quest and stage ids default to 1 and the
            // fiance id defaults to -1.
            int quest_id = OmPlayerPrefs.GetInt(BattleBaseScene.KEY_CONTINUE_QUEST_ID, 1, true);
            int quest_stage_id = OmPlayerPrefs.GetInt(BattleBaseScene.KEY_CONTINUE_QUEST_STAGE_ID, 1, true);
            int fiance_id = OmPlayerPrefs.GetInt(BattleBaseScene.KEY_CONTINUE_FIANCE_ID, -1, true);
            
            dic.Add(BattleBaseScene.PARAM_QUEST_ID, quest_id);
            dic.Add(BattleBaseScene.PARAM_QUEST_STAGE_ID, quest_stage_id);
            dic.Add(BattleBaseScene.PARAM_FIANCE_ID, fiance_id);
            // The parameters are pushed before the scene change is requested.
            GameManager.PushSceneParams(dic);
            
            switch (play_mode)
            { 
                case BattlePlayingData.Mode.Solo:
                    GameManager.ChangeScene(GameManager.Scene.SoloBattle, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
                    break;
                case BattlePlayingData.Mode.Multi:
                    GameManager.ChangeScene(GameManager.Scene.MultiBattle, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
                    break;
                case BattlePlayingData.Mode.Honeymoon:
                    GameManager.ChangeScene(GameManager.Scene.HoneymoonQuest, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
                    break;
                default:
                    // Modes other than Solo, Multi and Honeymoon go to the multi-battle result
                    // scene rather than into a battle.
                    GameManager.ChangeScene(GameManager.Scene.MultiBattleResult, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
                    break;
            }
            closedAction = CloseApiConnect;
        }

        /// <summary>
        /// シンクロ挑戦を弾いてマルチバトルリザルトへ戻る
        /// </summary>
        private void OnToSynchroResult()
        {
            // Ignores play_mode and always goes to the multi-battle result.
            GameManager.ChangeScene(GameManager.Scene.MultiBattleResult, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
            closedAction = CloseApiConnect;
        }

        /// <summary>
        /// 世代交代の性別選択へ
        /// </summary>
        private void OnToChangeGenerationGender()
        {
            // continue_page is 1 here and 2 in OnToChangeGenerationSkill, which is the only
            // difference between the two handlers.
            GameManager.PushSceneParam("continue_page", 1);
            GameManager.ChangeScene(GameManager.Scene.ChangeGeneration, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
            closedAction = CloseApiConnect;
        }

        /// <summary>
        /// 世代交代の技選択へ
        /// </summary>
        private void OnToChangeGenerationSkill()
        {
            GameManager.PushSceneParam("continue_page", 2);
            GameManager.ChangeScene(GameManager.Scene.ChangeGeneration, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
            closedAction = CloseApiConnect;
        }

        /// <summary>
        /// アクセスを閉じる
        /// </summary>
        private void CloseApiConnect()
        {
            // Looks the connection up in currentDialogParams at the moment it runs, so it must run
            // while those parameters still belong to the closing dialog. With no ApiConnect
            // stored, it does nothing.
            ApiConnect api = GetApiConnect(currentDialogParams);
            if (api != null)
            {
                api.CloseConnection();
            }
        }

        /// <summary>
        /// その場にとどまる
        /// </summary>
        private void StayOnTheScene()
        {

        }

        /// <summary>
        /// バトル選択画面に戻る
        /// </summary>
        private void OnToBattleSelect()
        {
            // Changes scene without setting closedAction, so this path does not release the
            // connection.
            GameManager.ChangeScene(GameManager.Scene.BattleSelect, GameManager.Fade.WhiteOut, 0.5f, 0.0f);
        }

        #endregion

        #region Util
        /// <summary>
        /// ダイアログのパラメータからエラーメッセージを取得する
        /// </summary>
        private string GetErrorMessage(IDictionary dic)
        {
            // Any object under error_msg is shown through its ToString; without that key, the
            // localized default message is used. The dictionary is not null-checked, and callers
            // from OpenByType never pass null.
            if (dic.Contains("error_msg"))
            {
                string msg = dic["error_msg"].ToString();
                string UTF8_code = WWW.UnEscapeURL(msg);
                return msg;
            }

            return Localize.GetWord("error_message_default", string.Empty);
        }

        /// <summary>
        /// ダイアログのパラメータからカスタムメッセージを取得する
        /// </summary>
        private string GetCustomMessage(IDictionary dic)
        {
            // Returns an empty string when custom_msg is absent, so OpenDefault can append the
            // result unconditionally.
            if (dic.Contains(KEY_CUSTOM_MESSAGE))
            {
                string msg = dic[KEY_CUSTOM_MESSAGE].ToString();
                return msg;
            }
            return string.Empty;
        }

        /// <summary>
        /// ダイアログのパラメータからApiを取得する
        /// </summary>
        private ApiConnect GetApiConnect(IDictionary dic)
        {
            // Accepts a null dictionary, which occurs after CloseCurrentDialog has cleared
            // currentDialogParams. A value under ApiConnect that is not an ApiConnect makes the
            // cast throw.
            if (dic != null && dic.Contains(KEY_API_CONNECT))
            {
                ApiConnect api = (ApiConnect)dic[KEY_API_CONNECT];
                return api;
            }

            return null;
        }

        /// <summary>
        /// ダイアログのパラメータからエラータイトルを取得する
        /// </summary>
        private string GetErrorTitle(IDictionary dic)
        {
            // The title key is err_title, unlike error_msg for the body.
            if (dic != null && dic.Contains("err_title"))
            {
                return dic["err_title"].ToString();
            }

            return Localize.GetWord("error_title_default");
        }

        /// <summary>
        /// 遷移画面を判別
        /// </summary>
        private BattlePlayingData.Mode GetBattlePlayMode(IDictionary dic)
        {
            // The value is parsed from its string form. So 1 or "1" works, while a boxed enum,
            // whose ToString is its name, fails the parse and gives None.
            int param = (int)BattlePlayingData.Mode.None;
            if (dic != null && dic.Contains("play_mode") && int.TryParse(dic["play_mode"].ToString(), out param))
            {
                return (BattlePlayingData.Mode)param;
            }

            return BattlePlayingData.Mode.None;
        }

        /// <summary>
        /// エラーダイアログのゲームオブジェクトを生成する
        /// </summary>
        private GameObject CreateDialogGameObject(int type)
        {
            // Every type constant has a prefab entry, so this check only rejects values outside
            // those constants.
            if (!prefabTable.ContainsKey(type))
            {
                return null;
            }

            string prefabName = prefabTable[type];

            // Path example: TYPE_REJECT_ERROR loads Prefabs/Scene/ErrorDialog/ErrorDialog1007, a
            // prefab shared with matching and battle-start errors.
            UnityEngine.Object prefab = ResourceManager.LoadLocalPrefab(PREFAB_PATH_PREFIX + "/" + prefabName);
            if (prefab == null)
            {
                return null;
            }

            // The instance is reparented under this manager with its local transform reset, so it
            // sits at the manager's origin at unit scale, and it takes the manager's layer.
            GameObject obj = UnityEngine.Object.Instantiate(prefab) as GameObject;

            obj.transform.parent = this.transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
            obj.transform.localScale = Vector3.one;

            GameObjectUtility.SetLayer(obj, this.gameObject.layer);

            //prefab側から取得したサイズをキャッシュして、Update時に格納する
            BoxCollider2D[] children = obj.GetComponentsInChildren<BoxCollider2D>();
            // Each BoxCollider2D's size and offset are cached against its GameObject and the 2D
            // component is destroyed, which Unity carries out at the end of the frame; LateUpdate
            // then adds the 3D replacement. Add throws if one GameObject carries two BoxCollider2D
            // components.
            foreach (var c in children)
            {
                GameObject actorObject = c.gameObject;
                Vector3 size = new Vector3(c.size.x, c.size.y, 1);
                Vector3 center = new Vector3(c.offset.x, c.offset.y, 0);
                dialogSizeTable.Add(actorObject, size);
                dialogCenterTable.Add(actorObject, center);
                //prefab側のコライダー2Dを削除
                GameObject.Destroy(c);
            }

            return obj;
        }

        #endregion


    }
}
