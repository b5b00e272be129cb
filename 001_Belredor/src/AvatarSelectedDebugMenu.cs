/*
 * Builds a two-level debug picker for avatar parts. Start asks the resource manager for a
 * server-side list, and Update polls that loader each frame until it finishes. The list's JSON
 * keys are then grouped by category, and one tappable label per category is cloned under the
 * category root. Tapping a category stores it and rebuilds the parts column from the grouped
 * paths. Tapping a part or a colour button only raises onSelectedParts or onChangeColor with the
 * stored category, so the listener applies the change. The selected category is the state the
 * three tap handlers share.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Belredor;
using Belredor.Avatar;
using Belredor.Data;
using Torteza;
using Torteza.Resource;


/// <summary>
/// アバターのカテゴリー選択ができるメニュー
/// </summary>
public class AvatarSelectedDebugMenu : MonoBehaviour
{

	public GameObject categoryRootObj;	// カテゴリ選択用
	public GameObject categoryBaseItemObj;
	public GameObject partsRootObj;		// パーツ選択用
	public GameObject partsBaseItemObj;	
	[SerializeField]
	private GameObject partsColorObj = null;


	/// <summary>
	/// Stays None until the first category tap; RemakePartsList builds no parts while it is None,
	/// and both callbacks pass it on as it is.
	/// </summary>
	private AvatarEquipmentInfo.Category selectedCategory = AvatarEquipmentInfo.Category.None;	// 選択しているカテゴリ
	/// <summary>
	/// Non-null only while the list download is pending; UpdateLoadAvatarList disposes it and sets
	/// it to null, so the list is parsed once.
	/// </summary>
	private AesBaseFileLoader listLoader = null;	// ダウンロードファイルロード用

	/// <summary>
	/// Receives category, manage id, a colour number and the sex read from the file-name suffix;
	/// while it is null, part taps do nothing.
	/// </summary>
	public Action<AvatarEquipmentInfo.Category, string, int, PlayerData.PlayerSex> onSelectedParts = null;	// 選択したパーツ通知用
	public Action<AvatarEquipmentInfo.Category, int> onChangeColor = null;	// 色変更通知用

	/// <summary>
	/// Holds categories in the order first met in the downloaded list, which sets the top-to-bottom
	/// order of the category labels.
	/// </summary>
	private List<AvatarEquipmentInfo.Category> categoryList = new List<AvatarEquipmentInfo.Category>();
	/// <summary>
	/// Maps each category to the full file paths, taken from the downloaded JSON keys, that belong
	/// to it; only categories with at least one path get an entry.
	/// </summary>
	private Dictionary<AvatarEquipmentInfo.Category, List<string>> avatarPartsTabele = new Dictionary<AvatarEquipmentInfo.Category, List<string>>();	// パーツ情報

	/// <summary>
	/// Holds the part labels cloned by the last rebuild, which the next rebuild destroys.
	/// </summary>
	private List<GameObject> partsItemObjList = new List<GameObject>();

	/// <summary>
	/// スタート
	/// </summary>
	void Start()
	{
		LoadAvatarPartsInfo();
	}


	/// <summary>
	/// アップデート
	/// </summary>
	void Update()
	{
		UpdateLoadAvatarList();
	}


	/// <summary>
	/// アバターパーツの情報などを DL
	/// </summary>
	private void LoadAvatarPartsInfo()
	{
		listLoader = ResourceManager.LoadServerAsync("download_files.bin", null); 
	}


	/// <summary>
	/// アバターパーツリストをロードする
	/// </summary>
	private void UpdateLoadAvatarList()
	{
		if(listLoader != null && listLoader.IsDone())
		{
			// Only the first text asset is read, and its top level must be a JSON object whose
			// keys are file paths; the values are not used.
			IDictionary data = MiniJSON.Json.Deserialize(listLoader.GetTextAssets()[0].text) as IDictionary;
			if(data != null)
			{
				foreach(string item in data.Keys)
				{
					string fileName = Path.GetFileNameWithoutExtension(item);
					// Paths whose category resolves to None are dropped, so they appear in neither
					// collection.
					AvatarEquipmentInfo.Category category = AvatarEquipmentInfo.GetCategoryByFilePath(item);
					if(category != AvatarEquipmentInfo.Category.None)
					{
						List<string> partsList;
						// The first sighting of a category creates its list and appends the
						// category to categoryList, keeping the two collections in step.
						if( avatarPartsTabele.ContainsKey(category) )
						{
							partsList = avatarPartsTabele[category];
						}
						else
						{
							partsList = new List<string>();
							avatarPartsTabele.Add(category, partsList);
							categoryList.Add(category);
						}

						partsList.Add(item);
					}
				}

				CreateCategoryList();
			}

			// Dispose runs even when the JSON did not parse, so a bad list leaves the menu empty
			// and is not retried.
			listLoader.Dispose();
			listLoader = null;
		}
	}


	/// <summary>
	/// アバターカテゴリリストを生成
	/// </summary>
	private void CreateCategoryList()
	{
		if(categoryBaseItemObj != null)
		{
			// Rows start 32 units below the root and step down by 64 each; for example, the third
			// category sits at y = -32 - 128 = -160.
			float y = -16 * 2;
			foreach(var category in categoryList)
			{
				GameObject obj = GameObject.Instantiate<GameObject>(categoryBaseItemObj) as GameObject;
				obj.transform.parent = categoryRootObj.transform;
				obj.transform.localPosition = new Vector3(0, y);
				obj.transform.localScale = Vector3.one;

				UILabel label = obj.GetComponent<UILabel>();
				if(label != null)
				{
					label.text = category.ToString();
				}

				UIEventTrigger eventTrigger = obj.GetComponent<UIEventTrigger>();
				// A trigger is bound only when the clone has none, so a template that already
				// carries a UIEventTrigger gets no click binding here.
				if(eventTrigger == null)
				{
					eventTrigger = obj.AddComponent<UIEventTrigger>();
					// NGUI's EventDelegate finds the public method by name, so renaming
					// OnTapCategory breaks the click; its first parameter is preset to this row's
					// category.
					EventDelegate eventDelegate = new EventDelegate(this, "OnTapCategory");
					eventDelegate.parameters[0].value = category;	// 引数を指定
					eventTrigger.onClick.Add(eventDelegate);
				}

				y -= 64;
			}

			// The template is hidden only after every clone is made, so the clones start out
			// active like the template.
			categoryBaseItemObj.gameObject.SetActive(false);
		}
	}


	/// <summary>
	/// 選択したカテゴリ情報を変更
	/// </summary>
	public void OnTapCategory(AvatarEquipmentInfo.Category category)
	{
		selectedCategory = category;
		RemakePartsList();
	}


	/// <summary>
	/// 選択したパーツを反映
	/// </summary>
	public void OnTapParts(string filePath)
	{
		if(onSelectedParts != null)
		{
			string manageId = AvatarEquipmentInfo.GetManageIdByFilePath(filePath);

			string fileName = Path.GetFileNameWithoutExtension(filePath);
			PlayerData.PlayerSex sex = PlayerData.PlayerSex.None;
			// Sex comes only from a "_m" or "_w" suffix on the file name; any other name sends
			// None, which SceneDebugAvatar.OnChangeAvatarParts replaces with the player's current
			// sex.
			if(fileName.EndsWith("_m"))
			{
				sex = PlayerData.PlayerSex.Man;
			}
			else if(fileName.EndsWith("_w"))
			{
				sex = PlayerData.PlayerSex.Woman;
			}

			// The colour number passed is always 1.
			onSelectedParts(selectedCategory, manageId, 1, sex);	// とりあえずカラー1に固定
		}
	}


	/// <summary>
	/// 色情報を変更
	/// </summary>
	/// <param name="colorObj"></param>
	public void OnTapColor(GameObject colorObj)
	{
		// The colour number is read from the button object's name after "Color" is removed; for
		// example, "Color3" gives 3, and names that leave no integer are ignored.
		string name = colorObj.name.Replace("Color", string.Empty);

		int colorNum = 0;
		if(int.TryParse(name, out colorNum))
		{
			if(onChangeColor != null)
			{
				onChangeColor(selectedCategory, colorNum);
			}
		}
	}


	/// <summary>
	/// パーツリストを作りなおす
	/// </summary>
	private void RemakePartsList()
	{
		foreach(GameObject obj in partsItemObjList)
		{
			// Destroy takes effect at the end of the frame, so the old rows still exist while the
			// new ones are created below.
			GameObject.Destroy(obj);
		}

		if(partsRootObj != null)
		{
			UIScrollView scrollView = partsRootObj.GetComponent<UIScrollView>() as UIScrollView;
			if(scrollView != null)
			{
				// The scroll position is reset before the new rows are added, so the list reopens
				// at its top.
				scrollView.ResetPosition();
				scrollView.UpdateScrollbars();
			}
		}

		// With no category chosen, the old rows are cleared and nothing new is built.
		if(selectedCategory == AvatarEquipmentInfo.Category.None)
		{
			return;
		}

		if(partsBaseItemObj != null)
		{
			float y = -16 * 2;
			// The indexer requires the category to be in the table; taps only come from labels
			// built out of categoryList, which matches the table's keys.
			List<string> partsList = avatarPartsTabele[selectedCategory];
			foreach(var item in partsList)
			{
				string fileName = Path.GetFileNameWithoutExtension(item);
				GameObject obj = GameObject.Instantiate<GameObject>(partsBaseItemObj) as GameObject;
				obj.transform.parent = partsRootObj.transform;
				obj.transform.localPosition = new Vector3(0, y);
				obj.transform.localScale = Vector3.one;
				// Activated explicitly because after the first rebuild the template is inactive,
				// and its clones would otherwise start inactive.
				obj.SetActive(true);

				UILabel label = obj.GetComponent<UILabel>();
				if(label != null)
				{
					// The label shows the file name without folder or extension, while the click
					// passes the full path.
					label.text = fileName;
				}

				UIEventTrigger eventTrigger = obj.GetComponent<UIEventTrigger>();
				if(eventTrigger == null)
				{
					eventTrigger = obj.AddComponent<UIEventTrigger>();
					EventDelegate eventDelegate = new EventDelegate(this, "OnTapParts");
					eventDelegate.parameters[0].value = item;	// 引数を指定
					eventTrigger.onClick.Add(eventDelegate);
				}

				y -= 64;
				partsItemObjList.Add(obj);
			}

			partsBaseItemObj.gameObject.SetActive(false);
		}

		if(partsColorObj != null)
		{
			// The colour panel is shown only for categories that have colours.
			partsColorObj.SetActive(AvatarEquipmentInfo.HasColorByCategory(selectedCategory));
		}
	}
}
