using UnityEngine;

public class AchievementTest : MonoBehaviour
{

	public string testID;

	// Use this for initialization
	void Start ()
	{
		AchievementController.getInstance ().startSignIn ();
	}

	// Update is called once per frame
	void Update ()
	{
		// Sends a progress report every frame once signed in.
		AchievementController.getInstance ().sendReportProgress (testID, 100);
	}

}
