using UnityEngine;

/// <summary>
/// 映画の再生クラス
/// </summary>
internal static class Movie
{
	private const float BACK_ORIENTATION_WAIT = 1f;
	private const float START_DELAY_IOS = 0.1f;
	
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="Movie"/> is playing.
	/// </summary>
	/// <value><c>true</c> if playing; otherwise, <c>false</c>.</value>
	public static bool IsPlaying
	{
		get;
		private set;
	}
	
	/// <summary>
	/// The start time.
	/// </summary>
	private static float startTime;
	/// <summary>
	/// The old orientation.
	/// </summary>
	private static ScreenOrientation oldOrientation;
	/// <summary>
	/// The current name of the movie.
	/// </summary>
	private static string currentMovieName = string.Empty;
	
	/// <summary>
	/// 映画を再生
	/// </summary>
	public static void playMovie()
	{
		playMovieDirect("movie_sephi");
	}

	/// <summary>
	/// 映画を再生
	/// </summary>
	/// <param name="movieName">Movie name.</param>
	public static void playMovieDirect(string movieName)
	{
		IsPlaying = true;
		
		currentMovieName = movieName + ".mp4";
		
		oldOrientation = Screen.orientation;
		// The orientation is saved before it is forced to landscape, so Update can put it back.
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		
		startTime = Time.time;
		
		// PlayFullScreenMovie blocks on mobile while it plays, so Time.time has jumped by the time
		// Update runs again.
		Handheld.PlayFullScreenMovie( currentMovieName, 
			Color.black,
			FullScreenMovieControlMode.Hidden,
			FullScreenMovieScalingMode.AspectFit );
	}
	
	/// <summary>
	/// 更新
	/// </summary>
	/// <returns><c>true</c>, if update was ised, <c>false</c> otherwise.</returns>
	public static bool Update()
	{
		// Returns true once more than one second has passed since the start; for example, a start
		// at 10.0 ends on the first Update after 11.0.
		var delta = Time.time - startTime;
		
		if (delta > BACK_ORIENTATION_WAIT)
		{
			IsPlaying = false;
			// The old orientation is restored first and then AutoRotation is set, so the last
			// assignment is the one that stays.
			Screen.orientation = oldOrientation;
			Screen.orientation = ScreenOrientation.AutoRotation;
			return true;
		}
		
		return false;
	}
}
