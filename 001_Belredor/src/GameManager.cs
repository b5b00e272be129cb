/*
 * Runs the game's scene flow as one singleton MonoBehaviour, stepping a state machine once per
 * frame in Update. The static entry points (ChangeScene, StartConnectting and ChangeBeforeScene)
 * store the target in nextScene and then either set currentStep directly or start a fade; when
 * that fade completes it copies nextStep into currentStep. UpdateSceneStep then destroys the
 * running scene, unloads cached resources, and loads the target either additively as a Unity scene
 * or as a prefab. It waits until the target's NativeBaseScene reports it is loaded, then hands it
 * the pending sceneParams and starts it. The same object also owns the full-screen fade sprite,
 * the connecting indicator, the touch effect, back-key routing and error-log posts. Initilize must
 * run before anything else, because every static entry point returns early while instance is null.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Resource;
using Torteza.Net;
using Belredor.Gui;
using Belredor.UnitySpine;
using Belredor.Socket;
using Belredor.Data;
using MiniJSON;

public class GameManager : MonoBehaviour
{
  /// <summary>
  /// Layer given to the error dialog manager object created in Start; it is resolved by name
  /// through LayerMask.NameToLayer.
  /// </summary>
  public const string MAIN_UI_LAYER_NAME = "Main UI";
  /// <summary>
  /// Joined with "/" and the scene's table name in LoadPrefab, so Scene.Shop loads
  /// "Prefabs/Scene/Shop" in prefab mode.
  /// </summary>
  public const string SCENE_PREFAB_PATH_PREFIX = "Prefabs/Scene";
  /// <summary>
  /// Resources path of the JSON read by LoadSceneAtlas. Its "atlas" object maps scene enum names to
  /// lists of atlas prefab paths, and its "texture" object maps atlas file names to texture names.
  /// </summary>
  private const string SCENE_ATLAS_JSON_PATH = "Json/SceneAtlas";
  /// <summary>
  /// Seconds StartConnectting keeps the connecting window up before the running scene is torn down;
  /// counted down in the StartConnecttingNextScene step.
  /// </summary>
  private const float EXIT_AUTO_CONNECTING_SECONDS = 1.5f;


  // ログイン時の装備取得はこちらで呼び出すのでstaticにしない
  private ApiConnect autoMyselfAvatarApi = null;

  //-------------------------------------------

  public enum Scene
  {
    /// <summary>
    /// None means "no scene". GetSceneByName returns it for unknown names, and a beforeScene of
    /// None makes ChangeBeforeScene return false.
    /// </summary>
    None,

    Login,
    Download,
    Maintenance,
    Title,
    Lobby,
    BattleSelect,
    SoloSelect,
    MultiSelect,
    Shop,
    Stamp,
    AbirityBord,
    ChangeGeneration,
    SoloBattle,
    SoloBattleResult,
    MultiBattle,
    MultiBattleResult,
    HoneymoonQuest,
    HoneymoonQuestResult,
    Propose,
    Avatar,
    Equipment,
    Gasha,
    ItemList,
    Matching,
    Kitsuneko,
    Mission,

    // チュートリアル
    MultiBattleTutorial,
    TutorialPrologue,
    MultiBattleResultTutorial,
    ProposeTutorial,
    ChangeGenerationTutorial1,
    AvatarTutorial,
    ChangeGenerationTutorial2,
    LobbyTutorial,


    // テストシーン
    DebugMenu,
    DebugWebMenu,
    /// <summary>
    /// From here on several table names differ from the enum names (TestApi loads "ApiTest"), so
    /// name lookups must go through sceneNameTable and not through ToString.
    /// </summary>
    TestApi,
    TestWebView,
    TestText,
    TestAvatar,
    DebugCharactorPerformance,
    DebugSpinePerformance,
    DebugResourceManager,
    DebugPurchase,
    DebugSound,
    DebugErrorDialog,
    DebugTortezaMember,
    DebugSpineWorkspace,
    DebugTutorialPanel,
    DebugEquipmentBattle,

    /// <summary>
    /// Main has a table entry; End has none, so GetSceneName returns an empty string for End and
    /// for None.
    /// </summary>
    Main,
    End
  }


  /// <summary>
  /// Out values raise fadeSprite alpha from 0 to 1 and In values lower it from 1 to 0; White or
  /// Black picks the sprite colour.
  /// </summary>
  public enum Fade
  {
    None,
    WhiteOut,
    WhiteIn,
    BlackOut,
    BlackIn,
  }

  /// <summary>
  /// Steps handled by UpdateSceneStep. A normal change runs EndScene, ClearCacheSceneResource,
  /// StartLoadSceneResource, StartLoadNextScene, LoadingNextScene and then PlayingScene.
  /// StartConnecttingNextScene first waits with the connecting window shown.
  /// </summary>
  public enum Step
  {
    /// <summary>
    /// Used as the value of nextStep when no fade has a step to hand over.
    /// </summary>
    None = -1,

    Start = 0,
    Title,

    ClearCacheSceneResource,

    StartLoadSceneResource,
    LoadingSceneResource,

    StartLoadNextScene,
    LoadingNextScene,

    PlayingScene,

    EndScene,

    StartConnecttingNextScene,
  }
  /// <summary>
  /// Begins at Start so the first frames wait for ResourceManager and then go to Login. Start()
  /// replaces it with PlayingScene when the app booted straight into a scene.
  /// </summary>
  public Step currentStep = Step.Start;


  /// <summary>
  /// Scene that was running before the current one; set in LoadSceneAsync and LoadPrefab and read
  /// by ChangeBeforeScene.
  /// </summary>
  private Scene beforeScene = Scene.None;

  /// <summary>
  /// Step that OnCompleteFadeTween copies into currentStep when a fade ends; reset to None right
  /// after.
  /// </summary>
  private Step nextStep = Step.None;
  /// <summary>
  /// Target of the pending change. The load steps reset it to None once loading starts, and
  /// DestroyCurrentScene reads it to decide the extra multi-battle cleanup.
  /// </summary>
  private Scene nextScene = Scene.None;


  /// <summary>
  /// Type of the last fade started. It keeps its value after the tween ends, which is how
  /// LoadingNextScene knows to fade back in.
  /// </summary>
  private Fade currentFadeType = Fade.None;
  private float currentFadeTime = 0f;
  private float currentFadeDelay = 0f;
  /// <summary>
  /// True from the start of a tween until OnCompleteFadeTween. While it is true, _PlayFade starts
  /// no other fade.
  /// </summary>
  private bool isPlayingFade = false;

  /// <summary>
  /// Called once when the fade completes, then cleared.
  /// </summary>
  private Action currentFadeCb = null;

  /// <summary>
  /// NativeBaseScene of the running scene. While it is null, scene-change calls without a fade jump
  /// straight to StartNextScene.
  /// </summary>
  public NativeBaseScene currentSceneClass = null;

  /// <summary>
  /// Table name of the scene being loaded; moved into currentSceneName when that scene starts.
  /// </summary>
  private string loadingSceneName = string.Empty;
  /// <summary>
  /// Name DestroyCurrentScene passes to SceneManager.UnloadScene; emptied after the unload.
  /// </summary>
  private string currentSceneName = string.Empty;
  private Scene currentScene = Scene.None;

  /// <summary>
  /// Handle returned by LoadSceneAsync; the LoadingNextScene step polls its isDone.
  /// </summary>
  private AsyncOperation asyncScene = null;
  /// <summary>
  /// Copied from the change call's argument and reset to true once the next scene starts.
  /// </summary>
  private bool isUsedSceneLoading = true;

  /// <summary>
  /// Maps each Scene to its Unity scene name, which is also its prefab name. A Scene with no entry
  /// makes LoadSceneAsync return without loading, and LoadPrefab would throw KeyNotFoundException
  /// on the indexer.
  /// </summary>
  private static Dictionary<Scene, String> sceneNameTable = new Dictionary<Scene, String>() {
    { Scene.Login                     , "Login"                },

    { Scene.Download                  , "Download"             },
    { Scene.Maintenance               , "Maintenance"          },

    { Scene.Title                     , "Title"                },
    { Scene.Lobby                     , "Lobby"                },
    { Scene.BattleSelect              , "BattleSelect"         },
    { Scene.SoloSelect                , "SoloSelect"           },
    { Scene.MultiSelect               , "MultiSelect"          },
    { Scene.Shop                      , "Shop"                 },
    { Scene.Stamp                     , "Stamp"                },
    { Scene.AbirityBord               , "AbirityBord"          },
    { Scene.ChangeGeneration          , "ChangeGeneration"     },

    { Scene.SoloBattle                , "SoloBattle"           },
    { Scene.SoloBattleResult          , "SoloBattleResult"     },
    { Scene.MultiBattle               , "MultiBattle"          },
    { Scene.MultiBattleResult         , "MultiBattleResult"    },
    { Scene.HoneymoonQuest            , "HoneymoonQuest"       },
    { Scene.HoneymoonQuestResult      , "HoneymoonQuestResult" },
    { Scene.Propose                   , "Propose"              },
    { Scene.Avatar                    , "Avatar"               },
    { Scene.Equipment                 , "Equipment"            },
    { Scene.Gasha                     , "Gasha"                },
    { Scene.ItemList                  , "ItemList"             },
    { Scene.Matching                  , "Matching"             },
    { Scene.Kitsuneko                 , "Kitsuneko"            },
    { Scene.Mission                   , "Mission"              },


    { Scene.MultiBattleTutorial       , "MultiBattleTutorial"       },
    { Scene.TutorialPrologue          , "TutorialPrologue"          },
    { Scene.MultiBattleResultTutorial , "MultiBattleResultTutorial" },
    { Scene.ProposeTutorial           , "ProposeTutorial"           },
    { Scene.ChangeGenerationTutorial1 , "ChangeGenerationTutorial1" },
    { Scene.AvatarTutorial            , "AvatarTutorial"            },
    { Scene.ChangeGenerationTutorial2 , "ChangeGenerationTutorial2" },
    { Scene.LobbyTutorial             , "LobbyTutorial"             },

    { Scene.DebugMenu                , "DebugMenu"             },
    { Scene.DebugWebMenu             , "DebugWebMenu"          },
    { Scene.TestApi                  , "ApiTest"               },
    { Scene.TestWebView              , "WebViewTest"           },
    { Scene.TestText                 , "TextTest"              },
    { Scene.TestAvatar               , "AvatarTest"            },
    { Scene.DebugCharactorPerformance, "DebugCharactorPerformance" },
    { Scene.DebugSpinePerformance    , "DebugSpinePerformance" },
    { Scene.DebugResourceManager     , "DebugResourceManager"  },
    { Scene.DebugPurchase            , "DebugPurchase"         },
    { Scene.DebugSound               , "DebugSound"            },
    { Scene.DebugErrorDialog         , "DebugErrorDialog"      },
    { Scene.DebugTortezaMember      , "DebugTortezaMember"   },
    { Scene.DebugSpineWorkspace      , "DebugSpineWorkspace"   },
    { Scene.DebugTutorialPanel       , "DebugTutorialPanel"    },
    { Scene.DebugEquipmentBattle     , "DebugEquipmentBattle"  },

    { Scene.Main                     , "Main"                  },

    };


  private UIRoot mainNguiRoot = null;
  private Camera mainNguiCamera = null;

  /// <summary>
  /// Full-screen sprite whose colour and alpha form the fade.
  /// </summary>
  private UISprite fadeSprite = null;
  /// <summary>
  /// Turned on when a tween or an instant Out fade starts, and turned off once the fade leaves
  /// alpha at 0.
  /// </summary>
  private GameObject hitWidgetObj = null;

  /// <summary>
  /// Found in Start. Before that, OpenIndicator and CloseIndicator only record the wanted state in
  /// isVisibleInitConnecting.
  /// </summary>
  private static GameObject flashConnectingWindow = null;

  private SpineProductionUtility touchEffectUtil = null;
  /// <summary>
  /// Cached sprite of touchEffectUtil; PlayTouchEffect looks it up again while it is still null.
  /// </summary>
  private SpineProductionSprite touchEffectSprite = null;

  /// <summary>
  /// Returned by GetCacheRoot; Start creates it under this object if it is missing.
  /// </summary>
  private Transform cacheCacheObjRoot = null;

  /// <summary>
  /// Only instance, assigned once by Initilize.
  /// </summary>
  private static GameManager instance = null;

  /// <summary>
  /// When true, StartLoadNextScene calls LoadPrefab instead of LoadSceneAsync, and LoadingNextScene
  /// skips the async check.
  /// </summary>
  public static bool IsPrefabMode
  {
    get { return isPrefabMode; }
  }



  private ApiConnect nativeCallApi = null;

  /// <summary>
  /// Error-log requests still in flight; UpdateErrorLogApi removes finished ones each frame.
  /// </summary>
  private List<ApiConnect> errorLogApiList = new List<ApiConnect>();
  /// <summary>
  /// Scratch list refilled each frame, so finished requests are removed after errorLogApiList has
  /// been enumerated and not during it.
  /// </summary>
  private List<ApiConnect> removeApiList = new List<ApiConnect>();


  private static bool isPrefabMode = false;

  //ブートで進行中ならTrue
  private static bool isVisibleInitConnecting = false;
  /// <summary>
  /// Static flags shared by every access to the singleton; Initilize sets isFromMainScene and
  /// isAutoLogin.
  /// </summary>
  private static bool isPlayingConnecttingWindow = false;
  private static bool isFromMainScene = false;
  private static bool isFinishedConnecttingWindow = false;
  private static bool isAutoLogin = false;

  /// <summary>
  /// Countdown for the StartConnecttingNextScene step, reloaded from EXIT_AUTO_CONNECTING_SECONDS.
  /// </summary>
  private float exitConnecttingTime = 1f;

  //sceneのパラメータ
  private static Dictionary<string, object> sceneParams = new Dictionary<string, object>();
  //前のシーンのパラメータ(前のシーンに戻った時にparamData渡すため)
  private static Dictionary<string, object> beforeSceneParams = new Dictionary<string, object>();

  //--SceneAtlas--
  private IDictionary atlasJsonTable = null;
  private IDictionary textureNameTable = null;
  /// <summary>
  /// Keyed by atlas prefab path; each loader stays here until RemoveSceneAtlas disposes it.
  /// </summary>
  private Dictionary<string, AesBaseFileLoader> atlasLoaderTable = new Dictionary<string, AesBaseFileLoader>(); //ロード中
  /// <summary>
  /// Atlases whose texture IsDoneSceneAtlas replaced; RemoveSceneAtlas clears their mainTexture.
  /// </summary>
  private List<UIAtlas> currentAtlasList = new List<UIAtlas>(); //シーンのアトラス情報

  /// <summary>
  /// Creates the GameManager object only on the first call; later calls return at once, so the
  /// flags keep their first values. The new object is parented under "MainRoot" when that object
  /// exists, and NativeSystemInfo's object is moved under it.
  /// </summary>
  public static void Initilize(bool _isFromMainScene, bool _isAutoLogin)
  {
    if (instance != null)
      return;

    isFromMainScene = _isFromMainScene;
    isAutoLogin = _isAutoLogin;

    GameObject obj = new GameObject("GameManager");
    instance = obj.AddComponent<GameManager>();


    GameObject mainRootObj = GameObject.Find("MainRoot");
    if (mainRootObj != null)
    {
      obj.transform.parent = mainRootObj.transform;
    }


    //--NativeSystemInfoを起動--
    NativeSystemInfo nativeInfo = NativeSystemInfo.GetInstance();
    if (nativeInfo != null)
    {
      nativeInfo.gameObject.transform.parent = obj.transform;
    }
  }

  /// <summary>
  /// Replaces any earlier value for the same key, so pushing "id" twice keeps only the second
  /// value.
  /// </summary>
  public static void PushSceneParam(string key, object paramData)
  {
    if (sceneParams.ContainsKey(key))
      sceneParams.Remove(key);

    sceneParams.Add(key, paramData);
  }

  /// <summary>
  /// Clears all pending params first, so earlier PushSceneParam calls are discarded.
  /// </summary>
  public static void PushSceneParams(Dictionary<string, object> paramData)
  {
    sceneParams.Clear();

    foreach (KeyValuePair<string, object> pair in paramData)
    {
      sceneParams.Add(pair.Key, pair.Value);
    }
  }

  /// <summary>
  /// Like ChangeScene, but without a fade the connecting window is shown and the teardown waits
  /// EXIT_AUTO_CONNECTING_SECONDS. With a fade and no running scene, the call does nothing.
  /// </summary>
  public static void StartConnectting(Scene targetScene, Fade fadeType = Fade.None, float fadeTime = 0.5f, float fadeDelay = 0f, bool _isUsedSceneLoading = true)
  {
    if (instance == null)
      return;

    instance.isUsedSceneLoading = _isUsedSceneLoading;

    if (fadeType == Fade.None)
    {
      //他はロード画面へ
      if (instance.currentSceneClass != null)
      {
        //--区切りの良さそうな所を出したかったのでそこまで待ってもらう--
        instance.currentStep = Step.StartConnecttingNextScene;
        instance.nextScene = targetScene;
        // 1.5 s countdown that the StartConnecttingNextScene step decreases by Time.deltaTime.
        instance.exitConnecttingTime = EXIT_AUTO_CONNECTING_SECONDS;
        //--ロード画面を出す--
        flashConnectingWindow.SetActive(true);
      }
      else
      {
        instance.StartNextScene(targetScene);
      }

    }
    else
    {
      if (instance.currentSceneClass != null)
      {
        // The tween's completion sets currentStep to EndScene, so on the next frame the scene is
        // destroyed and the load path begins.
        instance._PlayFade(fadeType, fadeTime, fadeDelay, null, Step.EndScene);
        instance.nextScene = targetScene;
      }
    }
  }

  public static string GetSceneName(Scene scene)
  {
    // Returns "" for a scene with no table entry.
    if (sceneNameTable.ContainsKey(scene))
      return sceneNameTable[scene];
    return "";
  }

  /// <summary>
  /// Matches against table values, so "ApiTest" returns TestApi while "TestApi" returns None. The
  /// values in the table are distinct, so at most one key matches.
  /// </summary>
  public static Scene GetSceneByName(string name)
  {
    if (sceneNameTable.ContainsValue(name))
    {
      foreach (var item in sceneNameTable)
      {
        if (item.Value.Equals(name))
        {
          return item.Key;
        }
      }
    }
    return Scene.None;
  }

  /// <summary>
  /// Without a fade, a running scene is torn down on the next frame through EndScene; with no
  /// running scene the load starts at once. With a fade, the change happens only after the fade
  /// ends, and nothing happens when no scene is running.
  /// </summary>
  public static void ChangeScene(Scene targetScene, Fade fadeType = Fade.None, float fadeTime = 0.5f, float fadeDelay = 0f, bool _isUsedSceneLoading = true)
  {
    if (instance == null)
      return;

    instance.isUsedSceneLoading = _isUsedSceneLoading;

    if (fadeType == Fade.None)
    {
      if (instance.currentSceneClass != null)
      {
        instance.currentStep = Step.EndScene;
        instance.nextScene = targetScene;
      }
      else
      {
        instance.StartNextScene(targetScene);
      }

    }
    else
    {
      if (instance.currentSceneClass != null)
      {
        instance._PlayFade(fadeType, fadeTime, fadeDelay, null, Step.EndScene);
        instance.nextScene = targetScene;
      }
    }
  }

  /// <summary>
  /// Returns true when a change back was scheduled. It returns false with no instance, with no
  /// earlier scene, or when a fade is asked for while no scene is running.
  /// </summary>
  public static bool ChangeBeforeScene(Fade fadeType = Fade.None, float fadeTime = 0.5f, float fadeDelay = 0f, bool _isUsedSceneLoading = true)
  {
    if (instance == null)
      return false;

    if (instance.beforeScene == Scene.None)
      return false;

    instance.isUsedSceneLoading = _isUsedSceneLoading;

    if (fadeType == Fade.None)
    {
      if (instance.currentSceneClass != null)
      {
        instance.currentStep = Step.EndScene;
        instance.nextScene = instance.beforeScene;
      }
      else
      {
        // LoadSceneAsync then sees beforeScene equal to the target and resets it to None. So after
        // Lobby to Shop and back, a second ChangeBeforeScene returns false.
        instance.StartNextScene(instance.beforeScene);
      }

      return true;
    }
    else
    {
      if (instance.currentSceneClass != null)
      {
        instance._PlayFade(fadeType, fadeTime, fadeDelay, null, Step.EndScene);
        instance.nextScene = instance.beforeScene;
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Passes PlayingScene as nextStep, so when this fade completes currentStep becomes PlayingScene,
  /// whatever step it was on before.
  /// </summary>
  public static void PlayFade(Fade fadeType, float fadeTime, Action callback)
  {
    if (instance != null)
    {
      instance._PlayFade(fadeType, fadeTime, 0, callback, Step.PlayingScene);
    }
  }

  /// <summary>
  /// Sets the fade's end colour at once with no tween, after any running fade is completed.
  /// </summary>
  public static void PlayFadeNow(Fade fadeType)
  {
    if (instance != null)
    {
      instance._PlayFadeNow(fadeType);
    }
  }

  public static bool IsPlayingFade()
  {
    if (instance != null)
    {
      return instance.isPlayingFade;
    }
    return false;
  }

  public static void EndFade()
  {
    if (instance != null)
    {
      instance._EndFade();
    }
  }


  public static Transform GetCacheRoot()
  {
    if (instance != null)
    {
      return instance.cacheCacheObjRoot;
    }
    return null;
  }



  /// <summary>
  /// Returns 0 until Initilize has run.
  /// </summary>
  public static int GetAnchorWidth()
  {
    if (instance != null)
    {
      return instance._GetAnchorWidth();
    }
    return 0;
  }




  /// <summary>
  /// False while no scene is running.
  /// </summary>
  public static bool IsBootScene()
  {
    if (instance != null && instance.currentSceneClass != null)
    {
      return instance.currentSceneClass.IsBootScene();
    }
    return false;
  }

  /// <summary>
  /// System.Version compares part by part, so any old version up to 1.9.0 (for example 1.8.5)
  /// resets the sound volume.
  /// </summary>
  public static void OnUpdatedApplication(Version oldVersion)
  {
    Version targetVersion = new Version("1.9.0");
    if (oldVersion <= targetVersion)
    {
      Sound.GetInstance().ResetVolume();
    }
  }


  /// <summary>
  /// Before Start has found the window, the wanted visibility is stored and applied in Start.
  /// </summary>
  public static void OpenIndicator()
  {
    if (flashConnectingWindow != null)
    {
      flashConnectingWindow.SetActive(true);
    }
    else
    {
      isVisibleInitConnecting = true;
    }
  }

  public static void CloseIndicator()
  {
    if (flashConnectingWindow != null)
    {
      flashConnectingWindow.SetActive(false);
    }
    else
    {
      isVisibleInitConnecting = false;
    }
  }

  public static Scene GetCurrentSceneEnum()
  {
    if (instance != null)
      return instance.currentScene;

    return Scene.None;
  }

  public static NativeBaseScene GetCurrentScene()
  {
    if (instance != null)
    {
      return instance.currentSceneClass;
    }
    return null;
  }

  /// <summary>
  /// Reads the window directly, so it relies on Start having found FlashConnectingWindow.
  /// </summary>
  public static bool IsConnectingArrive()
  {
    return flashConnectingWindow.activeSelf;
  }

  /// <summary>
  /// A Spine event named "play_se_12" plays SE 12, cast to Sound.SE_ID. A suffix that does not
  /// parse as an int, as in "play_se_a", is ignored.
  /// </summary>
  public static void OnSpineEventSound(Spine.AnimationState state, int i, Spine.Event e)
  {
    if (e != null && e.Data != null && e.Data.Name.StartsWith("play_se_"))
    {
      string seIdStr = e.Data.Name.Substring("play_se_".Length, e.Data.Name.Length - "play_se_".Length);
      int seId = 0;
      if (int.TryParse(seIdStr, out seId))
      {
        Sound.GetInstance().PlaySE((Sound.SE_ID)seId);
      }
    }
  }

  public static void SendErrorLog(string log)
  {
  }

  public static bool IsFromMainScene()
  {
    return isFromMainScene;
  }

  /// <summary>
  /// Covers the case where the app is not started through the main scene, such as launching
  /// straight into a scene or resuming. It takes over the already loaded SceneRoot as a boot scene,
  /// hands it any pending params and finds its enum by name. When no name matches, currentScene
  /// stays None.
  /// </summary>
  private void Awake()
  {
    //--メインシーンが起動していない(アプリ復帰後も含む)--
    if (!isFromMainScene)
    {
      currentSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

      GameObject sceneRootObj = GameObject.Find("SceneRoot");
      if (sceneRootObj != null)
      {
        currentSceneClass = sceneRootObj.GetComponent<NativeBaseScene>();
		currentSceneClass.SetBootScane(true);
		currentSceneClass.SetParams(sceneParams);
        currentSceneClass.SetSceneName(currentSceneName);
        sceneParams.Clear();

        currentSceneClass.enabled = true;
        currentSceneClass.StartScene();

        foreach (KeyValuePair<Scene, string> pair in sceneNameTable)
        {
          if (pair.Value.Equals(currentSceneName))
          {
            currentScene = pair.Key;
          }
        }
      }

      // Auto login runs only when requested by Initilize and not already logged on;
      // OnDoneAutoLogin follows on success.
      if (!Account.Controller.IsLogon() && isAutoLogin)
      {
        //--ログオンしていなくオートログインする場合はログイン処理をする--
        Account.Controller.StartLogin(false);
        Account.Controller.AddLogonDelegate(OnDoneAutoLogin);
      }
    }
  }


  //--リスナーが追加された時や、初期化でどんなスクリプトより先に走らせたい初期化処理はここに--
  private void Start()
  {

    // Each manager is created only when its GetInstance returns null, and is parented under this
    // object.
    PurchaseManager purchaseManager = PurchaseManager.GetInstance();
    if (purchaseManager == null)
    {
      GameObject purchaseManagerObj = new GameObject("PurchaseManager");
      purchaseManagerObj.AddComponent<PurchaseManager>();
      purchaseManagerObj.transform.parent = this.transform;
    }


    HomeSocketManager homeSocketManager = HomeSocketManager.GetInstance();
    if (homeSocketManager == null)
    {
      GameObject homeSocketManagerObj = new GameObject("HomeSocketManager");
      homeSocketManagerObj.AddComponent<HomeSocketManager>();
      homeSocketManagerObj.transform.parent = this.transform;
    }

    BattleSocketManager battleSocketManager = BattleSocketManager.GetInstance();
    if (battleSocketManager == null)
    {
      GameObject battleSocketManagerObj = new GameObject("BattleSocketManager");
      battleSocketManagerObj.AddComponent<BattleSocketManager>();
      battleSocketManagerObj.transform.parent = this.transform;
    }



    GameObject mainNguiRootObj = GameObject.Find("MainNGUIRoot");
    if (mainNguiRootObj != null)
    {
      // UIRoot is read without a null check, so the "MainNGUIRoot" object must carry one; the
      // camera is used later by UpdateTouchEffect.
      mainNguiRoot = mainNguiRootObj.GetComponent<UIRoot>();

      Transform cameraTf = mainNguiRoot.transform.FindChild("MainUICamera");
      if (cameraTf != null)
      {
        mainNguiCamera = cameraTf.gameObject.GetComponent<Camera>();
      }

    }


    mainNguiRootObj = GameObject.Find("FadeSprite");
    if (mainNguiRootObj != null)
    {
      fadeSprite = mainNguiRootObj.GetComponent<UISprite>();
    }

    flashConnectingWindow = GameObject.Find("FlashConnectingWindow");
    if (flashConnectingWindow != null)
    {
      // Applies any indicator state requested before this object existed.
      flashConnectingWindow.SetActive(isVisibleInitConnecting);
    }

    hitWidgetObj = GameObject.Find("HitWidgetObj");
    if (hitWidgetObj != null)
    {
      // Starts hidden; fades turn it on.
      hitWidgetObj.SetActive(false);
    }


    GameObject touchEffectSpineObj = GameObject.Find("TouchEffectSpine");
    if (touchEffectSpineObj != null)
    {
      touchEffectUtil = touchEffectSpineObj.GetComponent<SpineProductionUtility>();
      if (touchEffectUtil != null)
      {
        touchEffectSprite = touchEffectUtil.Sprite;
      }
    }


    cacheCacheObjRoot = this.transform.FindChild("CacheGameObjRoot");
    if (cacheCacheObjRoot == null)
    {
      GameObject cacheRootObj = new GameObject("CacheGameObjRoot");
      cacheRootObj.transform.parent = this.transform;
      cacheCacheObjRoot = cacheRootObj.transform;
    }


    // The dialog manager goes under mainNguiRoot, so creating it needs the NGUI root found above.
    OmErrorDialogManager errorDialogManager = OmErrorDialogManager.GetInstance();
    if (errorDialogManager == null)
    {
      GameObject errorDialogManagerObj = new GameObject("OmErrorDialogManager");
      errorDialogManagerObj.AddComponent<OmErrorDialogManager>();
      errorDialogManagerObj.transform.parent = mainNguiRoot.transform;
      errorDialogManagerObj.layer = LayerMask.NameToLayer(GameManager.MAIN_UI_LAYER_NAME);
      errorDialogManagerObj.transform.localScale = Vector3.one;
    }

    //--シーン単体の場合の初期化--
    if (!isFromMainScene)
    {
      // When booted straight into a scene there is no load to wait for, so the machine begins at
      // PlayingScene.
      CloseIndicator();
      currentStep = Step.PlayingScene;
    }
    // Shown in both cases and closed by OnDoneResourceManager.
    OpenIndicator();

    ResourceManager.AddDoneDelegate(OnDoneResourceManager);
  }

  /// <summary>
  /// Unregisters itself first so it runs only once, then initialises the global values and hides
  /// the indicator.
  /// </summary>
  private void OnDoneResourceManager()
  {
    ResourceManager.RemoveDoneDelegate(OnDoneResourceManager);
    OmGlobalValues.GetInstance().Initialize();

    CloseIndicator();
  }

  /// <summary>
  /// Requests the logged-in user's avatar info and starts a coroutine to wait for the response.
  /// </summary>
  private void OnDoneAutoLogin(string sessionId, string loginId, int tutorialProgress)
  {
    autoMyselfAvatarApi = new ApiConnect();
    autoMyselfAvatarApi.Init(Web.ApiUrl.API_ID.AVATAR_USER_INFO, true);
    autoMyselfAvatarApi.AddPostParam("user_id", loginId);
    autoMyselfAvatarApi.Start(true, true);

    // 装備情報等取得のため、他
    StartCoroutine(this.ProcessAutoAvatarApi());
  }

  /// <summary>
  /// Yields before each check, so the first poll happens one frame later. A failed request leaves
  /// the stored player data as it was, and the API reference is cleared either way.
  /// </summary>
  private IEnumerator ProcessAutoAvatarApi()
  {
    while (true)
    {
      yield return null;

      if (autoMyselfAvatarApi.IsDone)
      {
        if (autoMyselfAvatarApi.State == ApiConnect.STATE_SUCCESS)
        {
          PlayerData myselfData = new PlayerData();
          IDictionary jsonData = Json.Deserialize(autoMyselfAvatarApi.ResponseJson) as IDictionary;
          myselfData.Parse(jsonData);
          OmGlobalValues.GetInstance().SetMyselfPlayerData(myselfData);
        }
        autoMyselfAvatarApi = null;
        break;
      }
    }
  }

  /// <summary>
  /// The step machine runs before the touch effect and the error-log cleanup in every frame.
  /// </summary>
  private void Update()
  {
    UpdateSceneStep();
    UpdateTouchEffect();
    UpdateErrorLogApi();
  }

  /// <summary>
  /// Advances the scene flow one step at most per frame. Some steps move on at once, and the
  /// loading step waits.
  /// </summary>
  private void UpdateSceneStep()
  {
    switch (currentStep)
    {
      case Step.Start:
        {
          //--リソースマネージャー----
          if (!ResourceManager.IsDone())
            return;

          // No scene is running yet, so ChangeScene goes straight to StartNextScene.
          ChangeScene(Scene.Login);
        }
        break;
      case Step.PlayingScene:
        {
          UpdatePlaying();
        }
        break;

      case Step.StartConnecttingNextScene:
        {
          exitConnecttingTime -= Time.deltaTime;
          if (exitConnecttingTime < 0f)
          {
            // Countdown finished: tear down, hide the connecting window and start the load path.
            DestroyCurrentScene();
            flashConnectingWindow.SetActive(false);
            StartNextScene(nextScene);
          }
        }
        break;

      // Runs for one frame. It drops cached scene bundles and unused assets and forces a GC before
      // the next scene loads, so the old scene's memory is freed first.
      case Step.ClearCacheSceneResource:
        {
          // キャッシュシーンアセットバンドル消す
          ResourceManager.UnloadSceneCacheAssetFile();

          //--ロード中の不要なリソースを破棄--
          Resources.UnloadUnusedAssets();
          System.GC.Collect();
          RemoveSceneAtlas();
          currentStep = Step.StartLoadSceneResource;
        }
        break;
      // Passes straight through to StartLoadNextScene.
      case Step.StartLoadSceneResource:
        {
          currentStep = Step.StartLoadNextScene;
        }
        break;

      case Step.StartLoadNextScene:
        {
          if (isPrefabMode == true)
          {
            LoadPrefab(nextScene);
          }
          else
          {
            LoadSceneAsync(nextScene);
          }
          // Cleared once loading starts; both loaders have already copied the target into
          // currentScene.
          nextScene = Scene.None;
        }
        break;

      case Step.LoadingNextScene:
        {
          // In prefab mode the scene object already exists; otherwise the additive load must
          // finish before SceneRoot can be found.
          if (isPrefabMode == true || asyncScene.isDone == true)
          {
            GameObject sceneRootObj;
            NativeBaseScene sceneClass = null;

            if (isPrefabMode == true)
            {
              sceneRootObj = currentSceneClass.gameObject;
              sceneClass = currentSceneClass;
            }
            else
            {
              sceneRootObj = GameObject.Find("SceneRoot");
              if (sceneRootObj != null)
              {
                sceneClass = sceneRootObj.GetComponent<NativeBaseScene>();
              }
            }

            if (sceneClass != null)
            {
              // Stays on this step each frame until the scene reports that its own loading is
              // finished.
              if(!sceneClass.IsFinishedLoadScene())
                return;
            }

            CloseIndicator();

            isUsedSceneLoading = true;

            // Consumes sceneParams here, so params pushed before the change reach only the scene
            // that starts next.
            if (sceneRootObj != null)
            {
              currentSceneClass = sceneClass;
              currentSceneClass.SetBootScane(false);
              currentSceneClass.SetParams(sceneParams);
              currentSceneClass.SetSceneName(loadingSceneName);
              sceneParams.Clear();

              currentSceneClass.enabled = true;
              currentSceneClass.StartScene();
            }

            currentSceneName = loadingSceneName;
            loadingSceneName = string.Empty;

            currentStep = Step.PlayingScene;

            // If the change was started with an Out fade, the screen is still covered. A 1 s In
            // fade of the same colour reveals the new scene, as when ChangeScene(Lobby, BlackOut)
            // ends with a BlackIn.
            if (currentFadeType == Fade.BlackOut)
            {
              _PlayFade(Fade.BlackIn, 1f);
              currentFadeType = Fade.None;
            }
            else if (currentFadeType == Fade.WhiteOut)
            {
              _PlayFade(Fade.WhiteIn, 1f);
              currentFadeType = Fade.None;
            }

          }
        }
        break;

      // Reached directly or through a fade's completion; teardown and the start of loading happen
      // in the same frame.
      case Step.EndScene:
        {
          DestroyCurrentScene();
          StartNextScene(nextScene);
        }
        break;
    }
  }

  /// <summary>
  /// Back key handling: the error dialog manager gets the key first, and the scene's OnBackKey runs
  /// only when OnClickBackKey returns false.
  /// </summary>
  private void UpdatePlaying()
  {

    if (currentSceneClass != null)
    {
      if (Input.GetKeyDown(KeyCode.Escape))
      {
        bool isNativeBackKey = true;

        OmErrorDialogManager errorDialogManager = OmErrorDialogManager.GetInstance();
        if (errorDialogManager != null)
        {
          isNativeBackKey = !errorDialogManager.OnClickBackKey();
        }

        if (isNativeBackKey == true)
        {
          currentSceneClass.OnBackKey();
        }
      }
    }
  }


  /// <summary>
  /// Sends the machine into the load path from its first cleanup step and shows the indicator until
  /// loading ends.
  /// </summary>
  private void StartNextScene(Scene targetScene)
  {
    nextScene = targetScene;
    currentStep = Step.ClearCacheSceneResource;
    OpenIndicator();
  }

  /// <summary>
  /// Loads additively, so the old scene stays loaded until DestroyCurrentScene unloads it by name.
  /// </summary>
  private void LoadSceneAsync(Scene targetScene)
  {

    if (!sceneNameTable.ContainsKey(targetScene))
      return;

    // Returning to the remembered scene clears the memory, so back navigation does not bounce
    // between two scenes. Otherwise the current scene and a copy of the pending params are
    // remembered.
    if (beforeScene == targetScene)
    {
      beforeScene = Scene.None;
      beforeSceneParams.Clear();
    }
    else
    {
      beforeScene = currentScene;

      beforeSceneParams.Clear();
      foreach (KeyValuePair<string, object> pair in sceneParams)
      {
        beforeSceneParams.Add(pair.Key, pair.Value);
      }
    }

    currentScene = targetScene;

    string _sceneName = sceneNameTable[targetScene];
    asyncScene = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);

    currentStep = Step.LoadingNextScene;

    loadingSceneName = _sceneName;
  }

  /// <summary>
  /// Same bookkeeping as LoadSceneAsync, but the scene is instantiated from a Resources prefab at
  /// once and becomes currentSceneClass before its load completes.
  /// </summary>
  private void LoadPrefab(Scene targetScene)
  {
    string _sceneName = sceneNameTable[targetScene];
    UnityEngine.Object resource = ResourceManager.LoadLocalPrefab(SCENE_PREFAB_PATH_PREFIX + "/" + _sceneName);
    GameObject go = Instantiate(resource) as GameObject;
    go.name = _sceneName;

    if (beforeScene == targetScene)
    {
      beforeScene = Scene.None;
      beforeSceneParams.Clear();
    }
    else
    {
      beforeScene = currentScene;

      beforeSceneParams.Clear();
      foreach (KeyValuePair<string, object> pair in sceneParams)
      {
        beforeSceneParams.Add(pair.Key, pair.Value);
      }
    }

    currentScene = targetScene;

    currentSceneClass = go.GetComponent<NativeBaseScene>();

    currentStep = Step.LoadingNextScene;

    loadingSceneName = _sceneName;
  }


  /// <summary>
  /// Caches the persistent objects first, then lets the scene clean up, destroys its root object
  /// and unloads its Unity scene.
  /// </summary>
  private void DestroyCurrentScene()
  {
    OmGlobalValues omGlobal = OmGlobalValues.GetInstance();

    // 破棄前に常設のgameObjectを消さないように拾っておく
    omGlobal.CacheGameObjects();

    if (currentSceneClass != null)
    {
      currentSceneClass.DestroyScene();

      Destroy(currentSceneClass.gameObject);
      currentSceneClass = null;
    }

    if (!string.IsNullOrEmpty(currentSceneName))
    {
      bool ret = UnityEngine.SceneManagement.SceneManager.UnloadScene(currentSceneName);
      currentSceneName = string.Empty;
    }

    // Uses the upcoming scene: before a multi battle or its tutorial, the shared header and footer
    // and the cached "spine_myself" object are removed.
    switch (nextScene)
    {
      case Scene.MultiBattle:
      case Scene.MultiBattleTutorial:
        NativeBaseScene.DestroyHeaderAndFooter();

        if (omGlobal.HasCacheGameObject("spine_myself"))
        {
          omGlobal.RemoveCacheGameObject("spine_myself");
        }
        break;

      default:
        break;

    }
  }

  /// <summary>
  /// Sets nextStep before the isPlayingFade and EndScene guards, so a request dropped by those
  /// guards still changes the step that the running fade hands over to when it completes. A
  /// request dropped by a running fade passes on only a scene change, so a scene change that the
  /// running fade carries is not overwritten.
  /// </summary>
  private void _PlayFade(Fade _fade, float _time, float _delay = 0f, Action _callback = null, Step _nextStep = Step.PlayingScene)
  {
    // Without a fade sprite, nothing happens: no step change is queued and the callback is
    // dropped.
    if (fadeSprite == null)
      return;

    if (!isPlayingFade || _nextStep == Step.EndScene)
      nextStep = _nextStep;

    if (isPlayingFade)
      return;

    // A fade asked for while the scene is ending is ignored.
    if (currentStep == Step.EndScene)
      return;


    currentFadeType = _fade;
    currentFadeTime = _time;
    currentFadeDelay = _delay;
    currentFadeCb = _callback;

    isPlayingFade = true;

    switch (currentFadeType)
    {
      case Fade.WhiteOut:
        {
          fadeSprite.color = Color.white;
          fadeSprite.alpha = 0f;

          Hashtable arg = new Hashtable();
          arg["from"] = 0f;
          arg["to"] = 1f;
          arg["time"] = currentFadeTime;
          arg["delay"] = currentFadeDelay;
          // iTween calls these handlers by name on this object, so the strings must match the
          // method names exactly.
          arg["onupdate"] = "OnUpdteFadeTween";
          arg["onupdatetarget"] = this.gameObject;
          arg["oncomplete"] = "OnCompleteFadeTween";
          arg["oncompletetarget"] = this.gameObject;
          iTween.ValueTo(fadeSprite.gameObject, arg);

        }
        break;
      case Fade.WhiteIn:
        {
          fadeSprite.color = Color.white;
          fadeSprite.alpha = 1f;

          Hashtable arg = new Hashtable();
          arg["from"] = 1f;
          arg["to"] = 0f;
          arg["time"] = currentFadeTime;
          arg["delay"] = currentFadeDelay;
          arg["onupdate"] = "OnUpdteFadeTween";
          arg["onupdatetarget"] = this.gameObject;
          arg["oncomplete"] = "OnCompleteFadeTween";
          arg["oncompletetarget"] = this.gameObject;
          iTween.ValueTo(fadeSprite.gameObject, arg);

        }
        break;
      case Fade.BlackOut:
        {
          fadeSprite.color = Color.black;
          fadeSprite.alpha = 0f;

          Hashtable arg = new Hashtable();
          arg["from"] = 0f;
          arg["to"] = 1f;
          arg["time"] = currentFadeTime;
          arg["delay"] = currentFadeDelay;
          arg["onupdate"] = "OnUpdteFadeTween";
          arg["onupdatetarget"] = this.gameObject;
          arg["oncomplete"] = "OnCompleteFadeTween";
          arg["oncompletetarget"] = this.gameObject;
          iTween.ValueTo(fadeSprite.gameObject, arg);

        }
        break;
      case Fade.BlackIn:
        {
          fadeSprite.color = Color.black;
          fadeSprite.alpha = 1f;

          Hashtable arg = new Hashtable();
          arg["from"] = 1f;
          arg["to"] = 0f;
          arg["time"] = currentFadeTime;
          arg["delay"] = currentFadeDelay;
          arg["onupdate"] = "OnUpdteFadeTween";
          arg["onupdatetarget"] = this.gameObject;
          arg["oncomplete"] = "OnCompleteFadeTween";
          arg["oncompletetarget"] = this.gameObject;
          iTween.ValueTo(fadeSprite.gameObject, arg);

        }
        break;
      default:
        {
          // Fade.None starts no tween, so no completion will run.
          isPlayingFade = false;
        }
        break;
    }

    if (isPlayingFade)
    {
      // Turned on for every tween; OnCompleteFadeTween turns it off again only if the fade ends
      // transparent.
      hitWidgetObj.SetActive(true);
    }
  }

  /// <summary>
  /// Ends any running fade first; its completion applies nextStep and runs its callback. It then
  /// sets the final colour and alpha without changing the step.
  /// </summary>
  private void _PlayFadeNow(Fade _fade)
  {
    _EndFade();

    currentFadeType = _fade;
    currentFadeTime = 0;
    currentFadeDelay = 0;
    currentFadeCb = null;

    isPlayingFade = false;

    switch (currentFadeType)
    {
      case Fade.WhiteOut:
        {
          fadeSprite.color = Color.white;
          fadeSprite.alpha = 1f;
          hitWidgetObj.SetActive(true);
        }
        break;
      case Fade.WhiteIn:
        {
          fadeSprite.color = Color.white;
          fadeSprite.alpha = 0f;
          hitWidgetObj.SetActive(false);
        }
        break;
      case Fade.BlackOut:
        {
          fadeSprite.color = Color.black;
          fadeSprite.alpha = 1f;
          hitWidgetObj.SetActive(true);
        }
        break;
      case Fade.BlackIn:
        {
          fadeSprite.color = Color.black;
          fadeSprite.alpha = 0f;
          hitWidgetObj.SetActive(false);
        }
        break;
      default:
        {
          isPlayingFade = false;
        }
        break;
    }
  }

  /// <summary>
  /// iTween onupdate target; copies the tweened value into the sprite's alpha.
  /// </summary>
  public void OnUpdteFadeTween(float val)
  {
    fadeSprite.alpha = val;
  }
  /// <summary>
  /// iTween oncomplete target, also called by _EndFade.
  /// </summary>
  public void OnCompleteFadeTween()
  {
    isPlayingFade = false;
    // After an Out fade the alpha stays at 1, so the hit widget stays on while the screen is
    // covered.
    if (fadeSprite.alpha <= 0f)
      hitWidgetObj.SetActive(false);

    // Hands control to the step queued by _PlayFade; after a fade started by ChangeScene this is
    // EndScene.
    currentStep = nextStep;
    nextStep = Step.None;

    if (currentFadeCb != null)
    {
      currentFadeCb();
      currentFadeCb = null;
    }

  }

  /// <summary>
  /// Stops the tween, snaps the sprite to the fade's end value and completes the fade as if it had
  /// finished. It does nothing when no fade is running.
  /// </summary>
  private void _EndFade()
  {
    if (isPlayingFade)
    {
      iTween.Stop(fadeSprite.gameObject);
      switch (currentFadeType)
      {
        case Fade.WhiteOut:
          {
            fadeSprite.color = Color.white;
            fadeSprite.alpha = 1f;
          }
          break;
        case Fade.WhiteIn:
          {
            fadeSprite.color = Color.white;
            fadeSprite.alpha = 0f;
          }
          break;
        case Fade.BlackOut:
          {
            fadeSprite.color = Color.black;
            fadeSprite.alpha = 1f;
          }
          break;
        case Fade.BlackIn:
          {
            fadeSprite.color = Color.black;
            fadeSprite.alpha = 0f;
          }
          break;
      }

      OnCompleteFadeTween();
    }
  }


  /// <summary>
  /// Half the extra width, in UIRoot units, when the screen is wider than the UIRoot's manual size.
  /// For 1136x640 on a 2436x1125 screen, rate is 2.1653 / 1.775 = 1.2199, giving 1385 - 1136 = 249
  /// and 124 after integer division. Narrower screens give a negative value.
  /// </summary>
  public int _GetAnchorWidth()
  {
    if (mainNguiRoot != null)
    {
      float screenRatio = (float)Screen.width / (float)Screen.height;
      float widgetRatio = (float)mainNguiRoot.manualWidth / (float)mainNguiRoot.manualHeight;

      float rate = screenRatio / widgetRatio;

      int anchorWidth = (int)((float)mainNguiRoot.manualWidth * rate) - mainNguiRoot.manualWidth;
      anchorWidth /= 2;

      return anchorWidth;
    }

    return 0;
  }

  /// <summary>
  /// Only the first touch, and only in the frame it begins, triggers the effect, at its world
  /// position seen through the main UI camera.
  /// </summary>
  void UpdateTouchEffect()
  {
    if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
    {
      Vector3 worldPos = mainNguiCamera.ScreenToWorldPoint(Input.touches[0].position);
      PlayTouchEffect(worldPos);
    }
  }

  /// <summary>
  /// Looks up the sprite again while it is still missing, then moves it to the touch point and
  /// replays animation 0 without looping.
  /// </summary>
  private void PlayTouchEffect(Vector3 position)
  {
    if (touchEffectSprite == null && touchEffectUtil != null && touchEffectUtil.Sprite != null)
    {
      touchEffectSprite = touchEffectUtil.Sprite;
    }

    if (touchEffectSprite != null)
    {
      touchEffectSprite.transform.position = position;
      touchEffectSprite.PlayAnimationAt(0, false);
    }
  }


  /// <summary>
  /// Builds a text report with the scene, the player (only when player data exists), the platform
  /// and the log, then posts it. The request is kept in errorLogApiList until it finishes.
  /// </summary>
  public void ExecuteErrorLogApi(string log)
  {
    System.Text.StringBuilder sb = new System.Text.StringBuilder();

    NativeBaseScene scene = GetCurrentScene();
    if (scene != null)
    {
      sb.Append("\n[Scene] " + scene.ToString() + "\n");
    }
    else
    {
      sb.Append("\n[Scene] None" + "\n");
    }

    PlayerData myselfData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
    if (myselfData != null)
    {
      sb.Append("[UserId] " + myselfData.UserId + "\n");
      sb.Append("[PlayerName] " + myselfData.PlayerName + "\n");
      sb.Append("[UserDevice] " + SystemInfo.deviceModel + "\n");
    }

    sb.Append("[Platform] " + AppConfig.GetPlatformFolderName() + "\n");

    sb.Append("[Log] " + log + "\n");

    ApiConnect errorLogApi = new ApiConnect();
    errorLogApi.Init(Web.ApiUrl.API_ID.ERROR_LOG, false);
    errorLogApi.AddPostParam("log", sb.ToString());
    errorLogApi.Start(false, true);

    errorLogApiList.Add(errorLogApi);
  }
  /// <summary>
  /// Finished requests are collected first and removed after the loop, because a List cannot be
  /// modified while foreach enumerates it.
  /// </summary>
  private void UpdateErrorLogApi()
  {
    removeApiList.Clear();
    foreach (ApiConnect api in errorLogApiList)
    {
      if (api.IsDone)
      {
        removeApiList.Add(api);
      }
    }

    foreach (ApiConnect api in removeApiList)
    {
      if (errorLogApiList.Contains(api))
      {
        errorLogApiList.Remove(api);
      }
    }
  }


  /// <summary>
  /// Reads the JSON tables on the first call only. It then starts a bundle load for each atlas
  /// listed under nextScene's enum name. For "Atlas/Lobby/LobbyAtlas", the bundle path is
  /// "gui/lobby/" plus the lowercased texture name plus the bundle extension.
  /// </summary>
  private void LoadSceneAtlas()
  {
    this.RemoveSceneAtlas();

    if (atlasJsonTable == null && textureNameTable == null)
    {
      TextAsset originJson = Resources.Load(SCENE_ATLAS_JSON_PATH, typeof(TextAsset)) as TextAsset;
      if (originJson != null)
      {
        IDictionary jsonDictionary = Json.Deserialize(originJson.text) as IDictionary;
        if (jsonDictionary != null && jsonDictionary.Contains("atlas"))
        {
          atlasJsonTable = jsonDictionary["atlas"] as IDictionary;
        }
        if (jsonDictionary != null && jsonDictionary.Contains("texture"))
        {
          textureNameTable = jsonDictionary["texture"] as IDictionary;
        }
      }
    }

    if (atlasJsonTable.Contains(nextScene.ToString()))
    {
      IList atlasPaths = atlasJsonTable[nextScene.ToString()] as IList;
      foreach (string filePath in atlasPaths)
      {
        String filename = System.IO.Path.GetFileNameWithoutExtension(filePath);
        String assetPath = filePath.Replace("Atlas/", "gui/");
        String targetPath = System.IO.Path.GetDirectoryName(assetPath).ToLower();
        String textureName = textureNameTable[filename].ToString().ToLower();
        String realPath = targetPath + "/" + textureName + AppConfig.AesAssetBundleExtension;

        AesBaseFileLoader fileLoader = ResourceManager.LoadAssetFile(realPath, null, null, false, false);

        // Dictionary.Add throws on a repeated atlas path within one scene's list.
        atlasLoaderTable.Add(filePath, fileLoader);
      }
    }
  }

  /// <summary>
  /// Disposes every pending loader, detaches textures from atlases filled earlier, then frees the
  /// unused assets.
  /// </summary>
  private void RemoveSceneAtlas()
  {
    foreach (KeyValuePair<string, AesBaseFileLoader> pair in atlasLoaderTable)
    {
      AesBaseFileLoader fileloader = pair.Value;
      fileloader.Dispose(true);
    }
    atlasLoaderTable.Clear();

    foreach (UIAtlas atlas in currentAtlasList)
    {
      atlas.spriteMaterial.mainTexture = null;
    }
    currentAtlasList.Clear();

    Resources.UnloadUnusedAssets();
  }

  /// <summary>
  /// Returns false until every loader is done. It then gives each atlas prefab its sprite data from
  /// the first text asset and its loaded texture. An empty loader table returns true at once.
  /// </summary>
  private bool IsDoneSceneAtlas()
  {
    foreach (KeyValuePair<string, AesBaseFileLoader> pair in atlasLoaderTable)
    {
      AesBaseFileLoader fileloader = pair.Value;
      if (fileloader.IsDone() == false)
      {
        return false;
      }
    }

    foreach (KeyValuePair<string, AesBaseFileLoader> pair in atlasLoaderTable)
    {
      String filePath = pair.Key;
      AesBaseFileLoader fileloader = pair.Value;
      GameObject prefab = Resources.Load(filePath, typeof(GameObject)) as GameObject;

      if (prefab != null)
      {
        //--assetbundleからの取得--
        UIAtlas atlas = prefab.GetComponent<UIAtlas>();
        Texture2D tex = fileloader.GetImage();
        TextAsset[] textAssets = fileloader.GetTextAssets();

        if (atlas != null && tex != null && textAssets != null)
        {
          OmNguiJson.LoadSpriteData(atlas, textAssets[0]);
          atlas.MarkAsChanged();
          atlas.spriteMaterial.mainTexture = tex;

          if (currentAtlasList.Contains(atlas) == false)
          {
            currentAtlasList.Add(atlas);
          }
        }
      }
    }

    return true;
  }
}
