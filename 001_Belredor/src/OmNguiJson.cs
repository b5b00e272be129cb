using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza;

/// <summary>
/// TexturePacker 形式の JSON からアトラスのスプライト情報を作る.
/// </summary>
public static class OmNguiJson
{
	/// <summary>
	/// Replaces the atlas's sprite list with the frames of the JSON ("frames" as an object keyed by
	/// file name, or as a list with "filename"). Borders are not in the JSON, so a sprite keeps the
	/// borders of the old sprite with the same name.
	/// </summary>
	public static void LoadSpriteData(UIAtlas atlas, TextAsset asset)
	{
		if (atlas == null || asset == null) {
			return;
		}
		IDictionary json = MiniJSON.Json.Deserialize(asset.text) as IDictionary;
		if (json == null || json["frames"] == null) {
			return;
		}

		List<UISpriteData> spriteList = new List<UISpriteData>();
		IDictionary frameTable = json["frames"] as IDictionary;
		if (frameTable != null) {
			foreach (DictionaryEntry entry in frameTable) {
				AddSprite(atlas, spriteList, entry.Key.ToString(), entry.Value as IDictionary);
			}
		} else if (json["frames"] is IList) {
			foreach (object frame in (IList)json["frames"]) {
				IDictionary info = frame as IDictionary;
				AddSprite(atlas, spriteList, info.TryGetValueJ("filename", string.Empty), info);
			}
		}
		atlas.spriteList = spriteList;
	}

	private static void AddSprite(UIAtlas atlas, List<UISpriteData> spriteList, string fileName, IDictionary info)
	{
		IDictionary frame = info.TryGetValueJ<IDictionary>("frame", null);
		if (frame == null) {
			return;
		}

		// 拡張子を外した名前 ("icon_01.png" → "icon_01")
		string name = fileName;
		int dot = name.LastIndexOf('.');
		if (dot > 0) {
			name = name.Substring(0, dot);
		}

		UISpriteData sprite = new UISpriteData();
		sprite.name = name;
		sprite.x = frame.TryGetValueJ("x", 0);
		sprite.y = frame.TryGetValueJ("y", 0);
		sprite.width = frame.TryGetValueJ("w", 0);
		sprite.height = frame.TryGetValueJ("h", 0);

		// 余白を詰めた (trimmed) 画像は元の大きさとの差を padding にする
		IDictionary sourceRect = info.TryGetValueJ<IDictionary>("spriteSourceSize", null);
		IDictionary sourceSize = info.TryGetValueJ<IDictionary>("sourceSize", null);
		if (info.TryGetValueJ("trimmed", false) && sourceRect != null && sourceSize != null) {
			int left = sourceRect.TryGetValueJ("x", 0);
			int top = sourceRect.TryGetValueJ("y", 0);
			sprite.paddingLeft = left;
			sprite.paddingTop = top;
			sprite.paddingRight = sourceSize.TryGetValueJ("w", 0) - (left + sourceRect.TryGetValueJ("w", sprite.width));
			sprite.paddingBottom = sourceSize.TryGetValueJ("h", 0) - (top + sourceRect.TryGetValueJ("h", sprite.height));
		}

		UISpriteData old = atlas.spriteList.Find(x => x.name == name);
		if (old != null) {
			sprite.borderLeft = old.borderLeft;
			sprite.borderRight = old.borderRight;
			sprite.borderTop = old.borderTop;
			sprite.borderBottom = old.borderBottom;
		}
		spriteList.Add(sprite);
	}
}
