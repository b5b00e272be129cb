/*
 * Debug scene that builds a clickable menu of resource actions and tracks the downloads those
 * actions start. Start clones the template label once per entry, binds each clone's click to a
 * handler named by string, and then destroys the template. Handlers either call ResourceManager
 * directly (cache clear, file list) or start loaders: a batch of avatar file loaders kept in
 * downloaderList, or a single pack loader kept in packFileLoader. Update polls both kinds each
 * frame, disposes finished loaders and writes progress and results to statusLabel and
 * downloadSecLabel. A new batch or pack download is refused while the previous one is still held.
 */
using UnityEngine;
using System.Collections.Generic;
using Torteza;
using System;

/// <summary>
/// 静的リソースマネージャー
/// </summary>
public class SceneDebugResourceManager : NativeBaseScene
{
	/// <summary>
	/// Only labels what was last started; Update polls every running download.
	/// </summary>
	enum State
    {
        WaitMenu,
        PlayingList,
        DownloadFile,
        DownloadPack,
    }
    
    [SerializeField]
    Transform menuRoot;

    [SerializeField]
    UILabel baseLabel;

    [SerializeField]
    public List<UILabel> labelList = new List<UILabel>();

    [SerializeField]
    UILabel downloadSecLabel;
    /// <summary>
    /// Seconds since the current avatar batch started; it is reset to 0 when a batch starts and
    /// advanced by frame time only while loaders remain.
    /// </summary>
    float downloadSec;
    /// <summary>
    /// Y position for the next menu label; each added label moves it down by the template height
    /// plus 10.
    /// </summary>
    float menuY = 0;

    State state = State.WaitMenu;
    State nextState = State.WaitMenu;

    /// <summary>
    /// Loaders of the running avatar batch; a new batch starts only when this list is empty, and
    /// UpdateDownloadFile disposes and removes each entry as it finishes.
    /// </summary>
    List<Torteza.Resource.AesBaseFileLoader> downloaderList = new List<Torteza.Resource.AesBaseFileLoader>();

    [SerializeField]
    UILabel statusLabel;

    /// <summary>
    /// The running pack download, or null; while it is non-null both pack menu entries are ignored,
    /// until UpdateDownloadPack disposes and clears it.
    /// </summary>
    Torteza.Resource.AesBaseFileLoader packFileLoader;

    // Use this for initialization
    public override void StartScene()
    {
        base.StartScene();
    }

    public override void DestroyScene()
    {
        base.DestroyScene();
    }

    void Start()
    {
        // The menu needs both a parent and a template to clone; if either is unassigned in the
        // inspector, no entries are created.
        if (menuRoot!=null && baseLabel!=null)
        {
            InitializeMenu();
        }
    }

    void UpdateDownloadFile()
    {
        if (downloaderList.Count > 0)
        {
            downloadSec += UnityEngine.Time.deltaTime;

            // Finished loaders are gathered first and removed in a second loop, because removing
            // from downloaderList inside its own foreach would throw InvalidOperationException.
            List<Torteza.Resource.AesBaseFileLoader> removeList = new List<Torteza.Resource.AesBaseFileLoader>();
            foreach (var downloader in downloaderList)
            {
                if (downloader.IsDone())
                {
                    //ダウンロード終了したら解放対象リストに加える
                    removeList.Add(downloader);
                }
            }

            // The "0.00" format rounds to two places, e.g. 3.456 accumulated seconds shows as 3.46
            // sec.
            downloadSecLabel.text = "Download Second \n" + downloadSec.ToString("0.00") + " sec";

            foreach (var remove in removeList)
            {
                // Each loader is disposed as it leaves the list, so no finished loader stays
                // referenced here.
                remove.Dispose(true);
                downloaderList.Remove(remove);
            }

            // Completion is judged by IsDone alone; no per-file error is inspected before
            // reporting the batch as done.
            if (downloaderList.Count <= 0)
            {
                statusLabel.text = "State:Done Avatar Files";
                state = State.WaitMenu;
            }
        }
    }

    /// <summary>
    /// Runs each frame while packFileLoader is set.
    /// </summary>
    void UpdateDownloadPack()
    {
        if (packFileLoader.IsDone())
        {
            // Error is checked only after IsDone, so the status reports the final outcome.
            if (packFileLoader.IsError())
            {
                statusLabel.text = "State:Error Pack File";
            }
            else
            {
                statusLabel.text = "State:Success Pack File";
            }
            packFileLoader.Dispose(true);
            // Clearing the field stops further polling from Update and lets either pack entry
            // start a new download.
            packFileLoader = null;
            state = State.WaitMenu;
        }
    }

	// Update is called once per frame
	void Update () {

        // Each kind of download is polled while it runs, whatever was selected since.
        if (downloaderList.Count > 0)
        {
            UpdateDownloadFile();
        }
        if (packFileLoader != null)
        {
            UpdateDownloadPack();
        }
	}

    void InitializeMenu()
    {
        // Entries are stacked top to bottom in call order; each second string names the method
        // that a click invokes on this component.
        AddMenuLabel("Back To Meun", "OnSelectedMenu");
        AddMenuLabel("Resource CacheClear", "OnSelectedClearCache");
        AddMenuLabel("1.FileListDownload", "OnSelectedResourceFileList");
        AddMenuLabel("2.Avatar File All Load", "OnSelectedLoadAvatarAll");
        AddMenuLabel("3.Gui File All Load", "OnSelectedLoadAvatarAll");
        AddMenuLabel("4.Pack Boot Download", "OnSelectedPackBootLoad");
        AddMenuLabel("5.Pack Full Download", "OnSelectedPackFullLoad");

        //ベースになったラベルを削除
        if (baseLabel != null)
        {
            // The template is destroyed only after every entry is cloned, since AddMenuLabel reads
            // baseLabel both for the clone and for its height.
            GameObject.Destroy(baseLabel.gameObject);
            baseLabel = null;
        }
    }

    void AddMenuLabel(string labelName, string callbackMethod)
    {
        GameObject label = GameObject.Instantiate(baseLabel.gameObject) as GameObject;
        label.transform.parent = menuRoot;
        label.transform.localScale = Vector3.one;
        label.transform.localPosition = new Vector3(0, menuY, 0);
        UILabel uiLabel = label.GetComponent<UILabel>();
        uiLabel.name = labelName;
        uiLabel.text = labelName;

        UIEventTrigger eventTrigger = label.GetComponent<UIEventTrigger>();
        // If the template already carries a UIEventTrigger, the clone inherits it and no callback
        // is added here.
        if (eventTrigger == null)
        {
            eventTrigger = label.AddComponent<UIEventTrigger>();
            EventDelegate eventDelegate = new EventDelegate(this, callbackMethod);
            eventTrigger.onClick.Add(eventDelegate);
        }

        labelList.Add(uiLabel);

        // With a template height of 30, labels land at y = 0, -40, -80 and so on.
        menuY -= (baseLabel.height + 10);
    }

    public void OnSelectedClearCache()
    {
        Torteza.Resource.ResourceManager.ClearAllCacheAssetFile();
    }

    public void OnSelectedMenu()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0, true);
    }

    public void OnSelectedResourceFileList()
    {
        Torteza.Resource.ResourceManager.LoadServerAssetList(OnDoneResourceFileList);
        statusLabel.text = "State:Loading File List";
        state = State.PlayingList;
    }

    void OnDoneResourceFileList(bool result,Torteza.Resource.AesBaseFileLoader doneLoader)
    {
        if (result == true)
        {
            statusLabel.text = "State:Done File List";
        }
        else
        {
            statusLabel.text = "State:Network Error File List";
        }
        state = State.WaitMenu;
    }

    public void OnSelectedLoadAvatarAll()
    {
        List<string> assetList = Torteza.Resource.ResourceManager.GetAssetPathList("avatar/spine");
        // Nothing starts if no asset paths come back or if a previous batch is still in
        // downloaderList, so repeated clicks do not stack batches.
        if (assetList.Count > 0 && downloaderList.Count == 0)
        {
            foreach (var asset in assetList)
            {
                // One loader is created per asset path; all of them run together and are polled as
                // a group by UpdateDownloadFile.
                var downloader = Torteza.Resource.ResourceManager.LoadServerAsync(asset);
                downloaderList.Add(downloader);
            }
            downloadSec = 0;
            statusLabel.text = "State:Downloading Avatar Files";
            state = State.DownloadFile;
        }
    }

    void OnSelectedPackBootLoad ()
    {
        // Only one pack download runs at a time; clicks while one is held are ignored.
        if (this.packFileLoader != null)
        {
            return;
        }
        var loadId = "pack_boot_01.bin";
        this.packFileLoader = Torteza.Resource.ResourceManager.DownloadPackFile(loadId);
        this.state = State.DownloadPack;
    }
    
    void OnSelectedPackFullLoad ()
    {
        if (this.packFileLoader != null)
        {
            return;
        }
        var loadId = "pack_full_01.bin";
        this.packFileLoader = Torteza.Resource.ResourceManager.DownloadPackFile(loadId);
        this.state = State.DownloadPack;
    }
}
