/*
 * Pulses a sprite's alpha between EffectAlphaMin and EffectAlphaMax, on a 0 to 255 scale, through
 * a state machine stepped from Update. INIT moves to LIGHT_UP, which raises alpha until it passes
 * the maximum; LIGHT_DOWN then lowers it until it drops below the minimum, and the cycle repeats.
 */
using UnityEngine;

public class UiSpriteLightEffect : MonoBehaviour {

    enum State
    {
        INIT,
        LIGHT_UP,
        LIGHT_DOWN,
        END
    }
	[SerializeField] UISprite LightEffectSprite;
	[SerializeField] float	EffectAlphaMax = 255.0f;
	[SerializeField] float	EffectAlphaMin = 30.0f;
	[SerializeField] float	EffectAlphaSpeed = 4.6f;

	/// <summary>
	/// Starts at 0, so the first rise begins from fully transparent.
	/// </summary>
	float	nowEffectAlpha;
	[SerializeField] State	nowState;


	private void Init()
	{
		nowState = State.LIGHT_UP;
	}

	private void LightUp()
	{
		// The step is scaled to 60 frames per second: at 30 fps deltaTime is about 0.033, so each
		// frame adds about 4.6 × 2 = 9.2.
		nowEffectAlpha += EffectAlphaSpeed * (Time.deltaTime * 60f);		
		if( nowEffectAlpha <= EffectAlphaMax )
		{
		    // RGB is kept and alpha is divided by 255. The step that crosses a bound only switches
		    // state without touching the color, so nowEffectAlpha briefly overshoots before the
		    // next step brings it back.
		    LightEffectSprite.color = new Vector4(LightEffectSprite.color.r , LightEffectSprite.color.g , LightEffectSprite.color.b , nowEffectAlpha/255.0f ) ;		
		}
		else
		{
			nowState = State.LIGHT_DOWN;
		}
		
	}

	private void LightDown()
	{
		nowEffectAlpha -= EffectAlphaSpeed * (Time.deltaTime * 60f);		
		if( nowEffectAlpha >= EffectAlphaMin )
		{
		    LightEffectSprite.color = new Vector4(LightEffectSprite.color.r , LightEffectSprite.color.g , LightEffectSprite.color.b , nowEffectAlpha/255.0f ) ;		
		}
		else
		{
			nowState = State.LIGHT_UP;
		}		
	}


	// Update is called once per frame
	void Update () {

		switch( nowState )
		{
			case State.INIT :
			{
				Init();
				break;
			}
			case State.LIGHT_UP :
			{
				LightUp();
				break;
			}
			case State.LIGHT_DOWN :
			{
				LightDown();
				break;
			}
		}
	}
}
