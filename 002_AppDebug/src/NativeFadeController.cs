/// <summary>
/// フェード
/// </summary>
public class NativeFadeController
{
	/// <summary>
	/// 黒でFadeIn開始
	/// </summary>
	public static void PlayFadeIn()
	{
	}

	/// <summary>
	/// 黒でFadeOut開始
	/// </summary>
	public static void PlayFadeOut()
	{
	}

	/// <summary>
	/// FadeOut終了検知
	/// </summary>
	public static bool IsEndFadeOut()
	{
		// Always false, so a caller that waits on this for the end of a fade never sees it finish.
		return false;
	}

	/// <summary>
	/// 黒(消える)
	/// </summary>
	public static void FadeOn()
	{
	}

	/// <summary>
	/// フェードしない(表示)
	/// </summary>
	public static void FadeOff()
	{
	}
}
