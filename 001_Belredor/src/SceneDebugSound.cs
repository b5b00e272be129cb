/*
 * Debug scene that lists the BGM and SE clip ids from the Sound singleton as clickable labels and
 * lets the volumes be adjusted. Update waits until Sound exists and reports IsDoneSetting, then
 * builds both menus once, copies the current volumes into the sliders and sets isInitialized. Each
 * label passes its clip id string to OnSelectedBgm or OnSelectedSe, which parse it to an int and
 * cast it to the sound enum. Volume and stop handlers act only after initialization.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// サウンドデバッグシーン.
/// </summary>
public class SceneDebugSound : NativeBaseScene
{
    [SerializeField]
    Transform bgmMenuRoot;

    [SerializeField]
    UILabel bgmBaseLabel;

    [SerializeField]
    UISlider bgmVolumeSlider;

    [SerializeField]
    Transform seMenuRoot;

    [SerializeField]
    UILabel seBaseLabel;

    [SerializeField]
    UISlider seVolumeSlider;

    [SerializeField]
    UILabel statusLabel;

    float downloadSec;
    float bgmMenuY = 0;
    float seMenuY = 0;

    /// <summary>
    /// Set once the menus are built; until then the volume and stop handlers do nothing.
    /// </summary>
    private bool isInitialized = false;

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

    }

    // Update is called once per frame
    void Update()
    {
        // Polled every frame because Sound may not be ready when the scene starts; once the flag
        // is true, this block never runs again.
        if (!isInitialized)
        {
            Sound sound = Sound.GetInstance();
            if (sound != null && sound.IsDoneSetting)
            {
                InitializeMenu();

                if(bgmVolumeSlider != null)
                {
                    bgmVolumeSlider.value = sound.GetVolumeBGM();
                }
                if(seVolumeSlider != null)
                {
                    seVolumeSlider.value = sound.GetVolumeSE();
                }
                // Set after the slider values are assigned, so handlers gated on isInitialized
                // ignore any call made before this point.
                isInitialized = true;
            }
        }
    }

    void InitializeMenu()
    {
        ICollection keys = Sound.GetInstance().bgmClipTable.Keys;
        // The foreach casts each key to string; the key becomes both the label suffix and the
        // value passed to the click handler.
        foreach (string nameId in keys)
        {
            AddMenuLabel(this.bgmMenuRoot, this.bgmBaseLabel, ref this.bgmMenuY, "PlayBgm" + nameId, "OnSelectedBgm", nameId);
        }

        //ベースになったラベルを削除
        if (bgmBaseLabel != null)
        {
            // Destroyed only after the BGM column is built, because AddMenuLabel clones this
            // template and reads its height.
            GameObject.Destroy(bgmBaseLabel.gameObject);
            bgmBaseLabel = null;
        }

        ICollection seKeys = Sound.GetInstance().seClipTable.Keys;
        foreach (string nameId in seKeys)
        {
            AddMenuLabel(this.seMenuRoot, this.seBaseLabel, ref this.seMenuY, "SE_" + nameId, "OnSelectedSe", nameId);
        }

        //ベースになったラベルを削除
        if (seBaseLabel != null)
        {
            GameObject.Destroy(seBaseLabel.gameObject);
            seBaseLabel = null;
        }
    }

    /// <summary>
    /// menuY is passed by ref so the BGM and SE columns each keep their own cursor, which moves
    /// down by the template height plus 10 per label.
    /// </summary>
    void AddMenuLabel(Transform root, UILabel baseLabel, ref float menuY, string labelName, string callbackMethod, string value = null)
    {
        GameObject label = GameObject.Instantiate(baseLabel.gameObject) as GameObject;
        label.transform.parent = root;
        label.transform.localScale = Vector3.one;
        label.transform.localPosition = new Vector3(0, menuY, 0);
        UILabel uiLabel = label.GetComponent<UILabel>();
        uiLabel.name = labelName;
        uiLabel.text = labelName;

        UIEventTrigger eventTrigger = label.GetComponent<UIEventTrigger>();
        if (eventTrigger == null)
        {
            eventTrigger = label.AddComponent<UIEventTrigger>();
            EventDelegate eventDelegate = new EventDelegate(this, callbackMethod);
            // Stores the clip id as the first argument, so callbackMethod must take one parameter;
            // OnSelectedBgm and OnSelectedSe each take a string.
            eventDelegate.parameters[0].value = value;
            eventTrigger.onClick.Add(eventDelegate);
        }

        menuY -= (baseLabel.height + 10);
    }

    public void OnSelectedMenu(string val)
    {
        GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0f, true);
    }

    public void OnSelectedBgm(string val)
    {
        if (string.IsNullOrEmpty(val))
        {
            return;
        }

        int bgmId;
        // Non-numeric ids are skipped silently; a key of "3" plays (Sound.BGM_ID)3 and shows "BGM
        // 3".
        if(int.TryParse(val, out bgmId))
        {
            Sound.GetInstance().PlayBGM((Sound.BGM_ID)bgmId);
            this.statusLabel.text = "BGM " + val;
        }
    }

    public void OnChangeBgmVolume(float val)
    {
        if (isInitialized)
        {
            // Reads the slider directly; the val argument is not used.
            Sound.GetInstance().SetVolumeBGM(bgmVolumeSlider.value);
        }
    }

    public void OnStopBgm()
    {
        if (isInitialized)
        {
            Sound.GetInstance().StopBGM();
        }
    }

    public void OnSelectedSe(string val)
    {
        if (string.IsNullOrEmpty(val))
        {
            return;
        }

        int seId;
        if (int.TryParse(val, out seId))
        {
            // A key such as "5" is parsed and cast to (Sound.SE_ID)5; non-numeric keys play
            // nothing.
            Sound.GetInstance().PlaySE((Sound.SE_ID)seId, -1f);
            this.statusLabel.text = "Play SE " + val;
        }
    }

    public void OnChangeSeVolume()
    {
        if (isInitialized)
        {
            // Takes the volume from the slider itself, since this handler receives no value.
            Sound.GetInstance().SetVolumeSE(seVolumeSlider.value);
        }
    }
}
