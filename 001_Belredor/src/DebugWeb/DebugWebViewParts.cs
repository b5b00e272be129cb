/*
 * Starts hidden with no load timeout and sets up a web view object; if a URL is set and the
 * account is logged on, loads it with the session id appended as a sid query parameter.
 */
using System;
using UnityEngine;
using Torteza;
using Torteza.Resource;

namespace DebugWeb
{
public class DebugWebViewParts : Gui.WebViewParts
{
	public DebugWebViewParts(int type) : base(type) {}

	void Start()
	{
		Visibility = false;
		loadTimeOut = DateTime.MaxValue;

		int standingPosition = 0;
		int pixelRate = AppConfig.BuildTarget;
		webViewObject = new WebViewObject();
		webViewObject.Init( name, standingPosition, pixelRate );

		partsType = standingPosition;

		if ( !System.String.IsNullOrEmpty( url ) && Account.Controller.IsLogon() ) {
            url += "?sid=" + Account.Controller.SessionID;
			LoadURL( url );
		}

	}
}
}
