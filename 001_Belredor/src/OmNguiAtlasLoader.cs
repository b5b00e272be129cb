using UnityEngine;
using Torteza.Resource;

/// <summary>
/// Has no behaviour; attaching it changes nothing at runtime.
/// </summary>
public class OmNguiAtlasLoader : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
