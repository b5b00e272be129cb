/*
 * Singleton MonoBehaviour that plays looping background music, cross-fading between two
 * AudioSources, and one-shot effects on a third. Awake creates the sources and restores volumes
 * and on/off flags from OmPlayerPrefs. Start reads the bgm and se setting tables from a local JSON
 * file and opens any cached bgm and se asset files. Each Update advances the incremental
 * effect-clip loading, which runs only after StartProcessSettingSound or ReloadSettingSound, and
 * fills the cached-clip tables once their loaders finish. PlayBGM resolves ids through the bgm
 * setting table, while PlaySE plays only ids whose clips the incremental loader has already put in
 * seClipTable.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Torteza;
using Torteza.Resource;
using Gui;

public class Sound : MonoBehaviour
{

	/// <summary>
	/// LoadSettings drops the extension before loading, so the resource requested is "Json/Sound".
	/// </summary>
	private const string SETTING_FILE_PATH = "Json/Sound.json";

    // -------------------------------------------------------

    // BGMID
    public enum BGM_ID
    {
        ID_NONE = 0,
        ID_01   = 1,
        ID_02,
        ID_03,
        ID_04,
        ID_05,
        ID_06,
        ID_07,
        ID_08,
        ID_09,
        ID_10,
        ID_11,
        ID_12,
        ID_13,
        ID_14,
        ID_15,
    };

    /// <summary>
    /// Same scheme as BGM_ID: ID_05 looks up "5" in seClipTable and the se setting table.
    /// </summary>
    public enum SE_ID
    {
        ID_NONE = 0,

        ID_01  = 1,
        ID_02,
        ID_03,
        ID_04,
        ID_05,
        ID_06,
        ID_07,
        ID_08,
        ID_09,
        ID_10,
        ID_11,
        ID_12,
        ID_13,
        ID_14,
        ID_15,
        ID_16,
        ID_17,
        ID_18,
        ID_19,
        ID_20,
        ID_21,
        ID_22,
        ID_23,
        ID_24,
        ID_25,
        ID_26,
        ID_27,
        ID_28,
        ID_29,
        ID_30,
        ID_31,
        ID_32,
        ID_33,
        ID_34,
        ID_35,
        ID_36,
        ID_37,
        ID_38,
        ID_39,
        ID_40,
        ID_41,
        ID_42,
        ID_43,
        ID_44,
        ID_45,
        ID_46,
        ID_47,
        ID_48,
        ID_49,
        ID_50,
        ID_51,
        ID_52,
        ID_53,
        ID_54,
        ID_55,
        ID_56,
        ID_57,
        ID_58,
        ID_59,
        ID_60,
        ID_61,
        ID_62,
        ID_63,
        ID_64,
        ID_65,
        ID_66,
        ID_67,
        ID_68,
        ID_69,
    };

    

    public static string BGM_CACHE_BUNDLE
        = "bgm" + AppConfig.AssetBundleExtension;
    public static string SE_CACHE_BUNDLE
        = "se" + AppConfig.AssetBundleExtension;

    /// <summary>
    /// LoadSettings reads the JSON only while this table is empty.
    /// </summary>
    public Dictionary<string, AudioClip> bgmClipTable = new Dictionary<string, AudioClip>();
    public Dictionary<string, AudioClip> seClipTable = new Dictionary<string, AudioClip>();

    /// <summary>
    /// Maps id strings to file paths from the JSON "bgm" object; LoadSettings must have found a
    /// "bgm" object before the first PlayBGM call, since PlayBGM needs this assigned.
    /// </summary>
    private IDictionary bgmSettingTable;
    /// <summary>
    /// Entries are removed as their clips load, so an empty or null table is what ends the
    /// incremental loading.
    /// </summary>
    private IDictionary seSettingTable;

    /// <summary>
    /// Maps clip names to clips from the cached bgm file; an empty dictionary also serves as the
    /// "not filled yet" marker for UpdateBgmCacheLoader.
    /// </summary>
    private Dictionary<string, AudioClip> cacheBgmDic = new Dictionary<string, AudioClip>();

    private AesBaseFileLoader cacheBgmLoader = null;

    [SerializeField]
    private AudioClip[] SEList;

    private Dictionary<string, AudioClip> cacheSeDic = new Dictionary<string, AudioClip>();

    private AesBaseFileLoader cacheSeLoader = null;

    /// <summary>
    /// Set once the se setting table has been drained; StartProcessSettingSound has no effect after
    /// that until ReloadSettingSound clears it.
    /// </summary>
    public bool IsDoneSetting
    {
        get;
        private set;
    }

    /// <summary>
    /// Assigned in Awake, so GetInstance returns null before then, and the most recently awakened
    /// Sound replaces any earlier one.
    /// </summary>
    private static Sound Instance = null;

    /// <summary>
    /// The two BGM sources swap roles after each cross-fade, so currentBGMSrc is always whichever
    /// one is meant to be audible.
    /// </summary>
    AudioSource currentBGMSrc;
    AudioSource nextBGMSrc;
    AudioSource seSrc;
    /// <summary>
    /// True while an iTween cross-fade runs; CancelCrossFadeBGM checks it to finish a fade early.
    /// </summary>
    bool isPlayingCrossFadeBgm = false;
    /// <summary>
    /// Target volume of every cross-fade and the value saved under BGM_VOL_PREF_KEY.
    /// </summary>
    float bgmVolume = 0.5f;
    float seVolume = 0.5f;
    
    float beforeBgmVolume = 0.2f;

    public bool soundOn
    {
        get;
        private set;
    }

    public bool seOn
    {
        get;
        private set;
    }

    FileDownLoader bgmSettingDownloader;
    bool isDownloadedBgmSetting;
    
    bool isProcessSettingSound = false;

    SE_ID previousSEId = SE_ID.ID_NONE;
    BGM_ID playingBgmId = BGM_ID.ID_NONE;

    //-------------------------------------------------------

    // Constant
    const string SOUND_ON = "BGMON";
    const string BGM_VOL_PREF_KEY = "BGM_VOL";
    const float BGM_DEFAULT_VOL = 0.5f;
    const string SE_VOL_PREF_KEY = "SE_VOL";
    const float SE_DEFAULT_VOL = 0.5f;
    const float BGM_CROSS_FADE_SECONDS = 1.5f;
    const string SE_ON = "SEON";

    // 1フレームで読み込むサウンドの数
    const int LOAD_CLIP_COUNT_IN_FRAME = 1;

    public static Sound GetInstance()
    {
        return Instance;
    }

    /// <summary>
    /// The flags default to on when nothing is stored, since the default passed is 1 and only 1
    /// counts as on.
    /// </summary>
    void Awake()
    {
        // BGM
        currentBGMSrc = gameObject.AddComponent<AudioSource>(); 
        currentBGMSrc.loop = true;
        bgmVolume = OmPlayerPrefs.GetFloat(BGM_VOL_PREF_KEY, BGM_DEFAULT_VOL, true);
        currentBGMSrc.volume = bgmVolume;

        nextBGMSrc = gameObject.AddComponent<AudioSource>(); 
        nextBGMSrc.loop = true;
        nextBGMSrc.volume = bgmVolume;
        nextBGMSrc.Stop();

        // SE
        seSrc = gameObject.AddComponent<AudioSource>(); 
        seSrc.loop = false;
        seVolume = OmPlayerPrefs.GetFloat(SE_VOL_PREF_KEY, SE_DEFAULT_VOL, true);
        seSrc.volume = seVolume;

        soundOn = (OmPlayerPrefs.GetInt(SOUND_ON, 1, true ) ==1) ? true : false;
        seOn = (OmPlayerPrefs.GetInt(SE_ON, 1, true) ==1) ? true : false;

        Instance = this;
    }

    void Start()
    {
        // LoadSettings fills the tables that PlayBGM and the incremental loader read; the cache
        // reloads only start loaders, which Update then polls.
        LoadSettings();
        ReloadBgmCache();
        ReloadSeCache();
    }
    
    void Update()
    {
        ProcessLoadSettingClip();
        UpdateBGM();
        UpdateBgmCacheLoader();
        UpdateSeCacheLoader();
    }

    /// <summary>
    /// Backgrounding pauses the music through PauseBGM, which also ends any running fade; both
    /// directions do nothing while soundOn is false.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            PauseBGM();
        }
        else
        {
            ResumeBGM();
        }
    }

	public void StartProcessSettingSound()
    {
		if (!IsDoneSetting)
        {
			this.isProcessSettingSound = true;
		}
	}

	/// <summary>
	/// Clears IsDoneSetting and restarts loading, but LoadSettings rereads the JSON only while
	/// bgmClipTable is empty; otherwise loading continues with whatever remains in seSettingTable.
	/// </summary>
	public void ReloadSettingSound()
    {
		this.IsDoneSetting = false;
		this.isProcessSettingSound = true;
		LoadSettings();
	}

    /// <summary>
    /// Any negative volume means "use the stored SE volume". An id with no loaded clip, seOn false,
    /// or a volume of 0 plays nothing, and previousSEId changes only when a sound actually plays.
    /// PlayOneShot lets effects overlap on the single source.
    /// </summary>
    public void PlaySE(SE_ID id, float volume = -1f)
    {
        string idStr = ((int)id).ToString();
        if (!seClipTable.ContainsKey(idStr))
        {
            return;
        }	
        
        AudioClip clip = seClipTable[idStr];

        if (volume < 0f)
        {
            volume = seVolume;
        }

        if (seOn)
        {
            if (volume > 0f)
            {
                seSrc.PlayOneShot(clip, volume);
                previousSEId = id;
            }
        }
    }

    
    /// <summary>
    /// Relative cache path: "bgm/bgm" plus the asset bundle extension, which ReloadBgmCache checks
    /// for and loads.
    /// </summary>
    private string GetCacheBgmFileName()
    {
        string cache = "bgm/bgm" + AppConfig.AssetBundleExtension;
        return cache;
    }

    public string GetCacheSeFileName()
    {
        string cache = "se/se" + AppConfig.AssetBundleExtension;
        return cache;    }

    /// <summary>
    /// Only the top-level "bgm" and "se" keys are used. A value that is not a JSON object leaves
    /// the earlier table in place, and a missing or unparsable file changes nothing.
    /// </summary>
    void LoadSettings()
    {
        if (bgmClipTable.Count <= 0)
        {
            var directory = Path.GetDirectoryName(SETTING_FILE_PATH);
            var file = Path.GetFileNameWithoutExtension(SETTING_FILE_PATH);
            var resourcePath = directory + "/" + file;
            TextAsset jsonText = ResourceManager.LoadLocalJson(resourcePath) as TextAsset;
            if (jsonText != null)
            {
                IDictionary data = Json.Deserialize(jsonText.text) as IDictionary;
                if (data != null)
                {
                    foreach (string key in data.Keys)
                    {
                        if (key.Equals("bgm"))
                        {
                            var BGMSettingObj = data["bgm"] as IDictionary;
                            if (BGMSettingObj != null)
                            {
                                bgmSettingTable = BGMSettingObj;
                            }
                        }
                        else if (key.Equals("se"))
                        {
                            var SESettingObj = data["se"] as IDictionary;
                            if (SESettingObj != null)
                            {
                                seSettingTable = SESettingObj;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the dictionary and disposes the old loader first so UpdateBgmCacheLoader refills from
    /// the new loader; without a cache file the loader stays null and the dictionary stays empty.
    /// </summary>
    public void ReloadBgmCache()
    {
        cacheBgmDic.Clear();

        if (cacheBgmLoader != null)
        {
            cacheBgmLoader.Dispose(true);
            cacheBgmLoader = null;
        }

        string cache = GetCacheBgmFileName();
        if (ResourceManager.ExitsCache(cache))
        {
            cacheBgmLoader = ResourceManager.LoadAssetFile(cache);
        }
    }

    /// <summary>
    /// Same steps as ReloadBgmCache, applied to the effect cache file.
    /// </summary>
    public void ReloadSeCache()
    {
        cacheSeDic.Clear();

        if (cacheSeLoader != null)
        {
            cacheSeLoader.Dispose(true);
            cacheSeLoader = null;
        }

        string cache = GetCacheSeFileName();
        if (ResourceManager.ExitsCache(cache))
        {
            cacheSeLoader = ResourceManager.LoadAssetFile(cache);
        }
    }

    /// <summary>
    /// Unknown ids are ignored, and asking for the id already playing does not restart it. If music
    /// is playing, any running fade is finished first. The new clip then starts on the idle source
    /// at volume 0, and iTween raises it to bgmVolume over BGM_CROSS_FADE_SECONDS. Otherwise the
    /// clip starts at once on the current source. With soundOn false the clip is assigned but not
    /// played, yet playingBgmId still changes.
    /// </summary>
    public void PlayBGM(BGM_ID changeId)
    {
        string idStr = ((int)changeId).ToString();
        if (!bgmSettingTable.Contains(idStr))
        {
            return;
        }		

        if ( playingBgmId == changeId &&  currentBGMSrc.isPlaying == true ) {
            return;
        }

        string filename = Path.GetFileNameWithoutExtension(bgmSettingTable[idStr].ToString());

        AudioClip clip = ResourceManager.LoadLocalBgm("Bgm/" +  filename);

        playingBgmId = changeId;
        if (currentBGMSrc.isPlaying)
        {
            CancelCrossFadeBGM();
            nextBGMSrc.clip = clip;
            nextBGMSrc.time = 0f;
            nextBGMSrc.volume = 0f;
            if (soundOn)
            {
                nextBGMSrc.Play();
                // iTween finds the callbacks by name, so renaming OnUpdteCrossFadeBgm or
                // OnCompleteCrossFadeBgm would stop the fade from updating or finishing.
                iTween.ValueTo(gameObject,
                    iTween.Hash(
                        "from", 0f,
                        "to", bgmVolume,
                        "time", BGM_CROSS_FADE_SECONDS,
                        "onupdate", "OnUpdteCrossFadeBgm",
                        "onupdatetarget", gameObject,
                        "oncomplete", "OnCompleteCrossFadeBgm",
                        "oncompletetarget", gameObject)
                );
                isPlayingCrossFadeBgm = true;
            }
        }
        else {
            currentBGMSrc.clip = clip;
            currentBGMSrc.time = 0f;

            if (soundOn)
            {
                currentBGMSrc.Play();
            }
        }
    }

    /// <summary>
    /// Keeps the two volumes summing to bgmVolume: with bgmVolume 0.5 and val 0.2, the old track
    /// plays at 0.3 and the new one at 0.2.
    /// </summary>
    void OnUpdteCrossFadeBgm(float val)
    {
        currentBGMSrc.volume = bgmVolume - val;
        nextBGMSrc.volume = val;
    }

    /// <summary>
    /// Stops the faded-out source and swaps roles so the new track is current; clearing the clip
    /// leaves the idle source empty for the next fade.
    /// </summary>
    void OnCompleteCrossFadeBgm()
    {
        currentBGMSrc.Stop();
        AudioSource temSrc = currentBGMSrc;
        currentBGMSrc = nextBGMSrc;
        nextBGMSrc = temSrc;
        nextBGMSrc.clip = null;
        isPlayingCrossFadeBgm = false;
    }

    public void UpdateBGM()
    {
    }

    /// <summary>
    /// Runs every frame but fills the dictionary only once per loader: when it is still empty and
    /// the loader exists and has finished without error. Clip names must be unique, because
    /// Dictionary.Add throws on a repeated key.
    /// </summary>
    public void UpdateBgmCacheLoader()
    {
        if (cacheBgmDic.Count == 0 &&
            (cacheBgmLoader != null && cacheBgmLoader.IsDone()))
        {
            if (!cacheBgmLoader.IsError())
            {
                AudioClip[] clips = cacheBgmLoader.GetAudioClips();
                if (clips != null)
                {
                    foreach (AudioClip clip in clips)
                    {
                        cacheBgmDic.Add(clip.name, clip);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same rule as UpdateBgmCacheLoader, applied to effect clips.
    /// </summary>
    public void UpdateSeCacheLoader()
    {
        if (cacheSeDic.Count == 0 &&
            (cacheSeLoader != null && cacheSeLoader.IsDone()))
        {
            if (!cacheSeLoader.IsError())
            {
                AudioClip[] clips = cacheSeLoader.GetAudioClips();
                if (clips != null)
                {
                    foreach (AudioClip clip in clips)
                    {
                        cacheSeDic.Add(clip.name, clip);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Touches only the current source, not one being faded in.
    /// </summary>
    void UpdateFadeBgmVolume(float vol)
    {
        if (currentBGMSrc != null)
        {
            currentBGMSrc.volume = vol;
        }
    }

    /// <summary>
    /// Does nothing while soundOn is false; otherwise it first finishes any fade, so both sources
    /// end up stopped.
    /// </summary>
    public void StopBGM()
    {
        if (soundOn)
        {
            CancelCrossFadeBGM();
            currentBGMSrc.Stop();
        }
    }

    public void PauseBGM()
    {
        if (soundOn)
        {
            CancelCrossFadeBGM();
            currentBGMSrc.Pause();
        }
    }

    /// <summary>
    /// Only the current source is unpaused; PauseBGM has already folded any fade into it.
    /// </summary>
    public void ResumeBGM()
    {
        if (soundOn)
        {
            currentBGMSrc.UnPause();
        }
    }

    /// <summary>
    /// Writes the defaults through the setters, so they are also saved to OmPlayerPrefs.
    /// </summary>
    public void ResetVolume()
    {
        SetVolumeBGM(BGM_DEFAULT_VOL);
        SetVolumeSE(SE_DEFAULT_VOL);
    }

    /// <summary>
    /// Applies the volume to the current source only and saves it; the next cross-fade uses it as
    /// its target.
    /// </summary>
    public void SetVolumeBGM(float vol)
    {
        currentBGMSrc.volume = vol;
        OmPlayerPrefs.SetFloat(BGM_VOL_PREF_KEY, vol, true);
        OmPlayerPrefs.Save();
        bgmVolume = vol;
        vol += 0.001f;
    }

    public float GetVolumeBGM()
    {
        return bgmVolume;
    }

    /// <summary>
    /// Jumps a running fade to its end state. iTween.Stop ends every tween on this object, the
    /// outgoing source is stopped, and the incoming one becomes current at full bgmVolume. Unlike
    /// OnCompleteCrossFadeBgm, this leaves the idle source's clip in place.
    /// </summary>
    void CancelCrossFadeBGM()
    {
        if (isPlayingCrossFadeBgm)
        {
            iTween.Stop(gameObject);
            AudioSource temSrc = currentBGMSrc;
            currentBGMSrc.Stop();
            currentBGMSrc = nextBGMSrc;
            currentBGMSrc.volume = bgmVolume;
            nextBGMSrc = temSrc;
            isPlayingCrossFadeBgm = false;
        }
    }

    /// <summary>
    /// Sets the effect source volume and the volume PlaySE uses when called without one, and saves
    /// it.
    /// </summary>
    public void SetVolumeSE(float vol)
    {
        seSrc.volume = vol;
        OmPlayerPrefs.SetFloat(SE_VOL_PREF_KEY, vol, true);
        OmPlayerPrefs.Save();
        seVolume = vol;
        vol += 0.001f;
    }

    public float GetVolumeSE()
    {
        return seVolume;
    }

    /// <summary>
    /// Saves the flag and reapplies the stored volumes, saving them again. It then starts or stops
    /// the current source, so enabling plays whatever clip that source holds.
    /// </summary>
    public void SetBGMEnable(bool enable)
    {
        soundOn = enable;

        OmPlayerPrefs.SetInt(SOUND_ON, soundOn ? 1 : 0, true);
        OmPlayerPrefs.Save();

        // Set Volume
        float bgmVol = OmPlayerPrefs.GetFloat(BGM_VOL_PREF_KEY, BGM_DEFAULT_VOL, true);
        SetVolumeBGM(bgmVol);
        float seVol = OmPlayerPrefs.GetFloat(SE_VOL_PREF_KEY, SE_DEFAULT_VOL, true);
        SetVolumeSE(seVol);

        if (soundOn)
        {
            currentBGMSrc.Play();
        }
        else
        {
            currentBGMSrc.Stop();
        }
    }
    
    /// <summary>
    /// Only affects later PlaySE calls; effects already started keep playing.
    /// </summary>
    public void SetSEEnable(bool enable)
    {
        seOn = enable;
        OmPlayerPrefs.SetInt(SE_ON, seOn ? 1 : 0, true);
        OmPlayerPrefs.Save();
    }

    // -------------------------------------------------------

    void UpdateDebugBgm()
    {
    }
    
    /// <summary>
    /// Once started, takes one step of effect loading per frame and marks setting done as soon as a
    /// step finds nothing left. With three entries in seSettingTable and LOAD_CLIP_COUNT_IN_FRAME
    /// at 1, frames one to three each load one clip and frame four sets IsDoneSetting.
    /// </summary>
    void ProcessLoadSettingClip()
    {
        if (IsDoneSetting)
        {
            return;
        }

        if( !isProcessSettingSound)
        {
            return;
        }

        bool isLoad = false;

        if (!isLoad)
        {
            isLoad = _ProcessLoadSettingSe();
        }

        if (!isLoad)
        {
			IsDoneSetting = true;
        }
	}

    /// <summary>
    /// Loads up to LOAD_CLIP_COUNT_IN_FRAME clips per call. Keys are collected and removed after
    /// the loop because changing the IDictionary while enumerating it would throw. A key whose clip
    /// failed to load is removed too, so it is not retried. Returns true while entries remained at
    /// the start of the call.
    /// </summary>
    bool _ProcessLoadSettingBgm()
    {
        if (bgmSettingTable != null && bgmSettingTable.Count > 0)
        {
            List<string> removeKeys = new List<string>();

            var count = 0;
            foreach (string key in bgmSettingTable.Keys)
            {
                string filename = Path.GetFileNameWithoutExtension(bgmSettingTable[key].ToString());

                AudioClip clip = ResourceManager.LoadLocalBgm("Bgm/" + filename);
                if(clip != null){
                    bgmClipTable.Add(key, clip);
                }
                removeKeys.Add(key);
                count++;
                if (count >= LOAD_CLIP_COUNT_IN_FRAME)
                {
                    break;
                }
            }
            foreach (var key in removeKeys)
            {
                bgmSettingTable.Remove(key);
            }
            return true;
        }
        return false;
    }


    /// <summary>
    /// Keys already in seClipTable are removed from the list without loading; count still stops the
    /// pass after LOAD_CLIP_COUNT_IN_FRAME new loads.
    /// </summary>
    bool _ProcessLoadSettingSe()
    {
        if (seSettingTable != null && seSettingTable.Count > 0)
        {
            List<string> removeKeys = new List<string>();

            var count = 0;
            foreach (string key in seSettingTable.Keys)
            {
                string filename = Path.GetFileNameWithoutExtension(seSettingTable[key].ToString());
                if (seClipTable.ContainsKey(key))
                {
                    removeKeys.Add(key);
                    continue;
                }
                // A call that only removes already-loaded keys still returns true, so finishing
                // can take one extra frame; as with BGM, failed loads are dropped rather than
                // retried.
                AudioClip clip = ResourceManager.LoadLocalSe("Se/" + filename);
                if(clip != null){
                    seClipTable.Add(key, clip);
                }
                removeKeys.Add(key);
                count++;
                if (count >= LOAD_CLIP_COUNT_IN_FRAME)
                {
                    break;
                }
            }
            foreach (var key in removeKeys)
            {
                seSettingTable.Remove(key);
            }
            return true;
        }
        return false;
    }
}
