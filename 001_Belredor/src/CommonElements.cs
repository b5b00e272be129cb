/// <summary>
/// 共通の属性 (木火土金水) の絞り込み値.
/// </summary>
public class CommonElements
{
	/// <summary>
	/// Values start at 1 (0 means none); OmProjectSettings.Attribute is the same order plus one.
	/// </summary>
	public enum Type
	{
		Fire = 1,	//火
		Water,		//水
		Wood,		//木
		Metal,		//金
		Earth,		//土
	}
}
