// Stand-in for NGUI's widgets and panels (state only, nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	protected Color mColor = Color.white;
	protected int mWidth = 100, mHeight = 100, mDepth;

	/// <summary>
	/// Setters here only store the value. In NGUI, changing a widget's color or depth also
	/// invalidates it or re-sorts its panel so the change is redrawn.
	/// </summary>
	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public virtual int width { get { return mWidth; } set { mWidth = Mathf.Max(value, 2); } }
	public virtual int height { get { return mHeight; } set { mHeight = Mathf.Max(value, 2); } }

	public void SetDimensions(int w, int h) { width = w; height = h; }

	// Marks the widget for redrawing; nothing is drawn here.
	public virtual void MarkAsChanged() { }
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline, Outline8 }

	string mText = "";
	int mFontSize = 16;
	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;
	public Vector2 effectDistance = Vector2.one;

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Max(value, 1); } }
}

public class UISprite : UIWidget
{
	float mFill = 1f;
	public UIAtlas atlas;
	public string spriteName;
	public float fillAmount { get { return mFill; } set { mFill = Mathf.Clamp01(value); } }
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UISpriteData
{
	public string name;
	public int x, y, width, height;
	public int borderLeft, borderRight, borderTop, borderBottom;
	public int paddingLeft, paddingRight, paddingTop, paddingBottom;
}

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
	public List<UISpriteData> spriteList = new List<UISpriteData>();


	// Tells the sprites using this atlas to redraw; nothing is drawn here.
	public void MarkAsChanged() { }
}

public class UIPanel : UIRect
{
	float mAlpha = 1f;
	public int depth, sortingOrder;
	// Clip regions are (centre x, centre y, width, height); the offset moves the clipped area.
	public Vector2 clipOffset;
	public Vector4 baseClipRegion;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public Vector4 finalClipRegion { get { return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w); } }
}

public class UIRoot : MonoBehaviour
{
	public int manualWidth = 1280, manualHeight = 720;
}
