namespace Belredor.Gui
{
	/// <summary>
	/// Inherited class from UIButtonScale.
	/// </summary>
	public class OmNguiButtonScale : UIButtonScale
	{

		void Awake ()
		{
			// Values are set in Awake, overriding whatever was assigned in the inspector.
			hover						= new UnityEngine.Vector3(1.05f, 1.05f, 1.05f);
			pressed						= new UnityEngine.Vector3(0.95f, 0.95f, 0.95f);
			duration					= 0.1f;
		}
	}

}
