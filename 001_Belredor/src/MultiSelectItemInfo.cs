/*
 * Press-and-hold info popup for a reward icon: after the press lasts more than one second, the
 * popup sprite fades in over 0.15 seconds, and it is hidden again on release.
 */
using UnityEngine;
using Torteza;
using Torteza.Resource;


public class MultiSelectItemInfo : MonoBehaviour {

    [SerializeField] private UISprite   sprite;
    [SerializeField] private UILabel    name;
    [SerializeField] private UILabel    text;

    bool isPress;
    /// <summary>
    /// Wall-clock time of the latest press, compared with DateTime.Now each frame.
    /// </summary>
    System.DateTime start;

    void Start()
    {
        sprite.enabled = false;
        sprite.alpha = 0;
    }

    void Update()
    {
        if (isPress)
        {
            if (sprite.enabled == false)
            {
                // Starts the fade only once, because the sprite becomes enabled here and the outer
                // check then fails.
                if ((System.DateTime.Now - start).TotalSeconds > 1)
                {
                    sprite.enabled = true;
                    sprite.alpha = 0;

                    // iTween calls OnUpdteFadeTween on this object with values from 0 to 1.
                    iTween.ValueTo(sprite.gameObject, iTween.Hash(
                        "from", 0f, "to", 1f, "time", 0.15d, "onupdate", "OnUpdteFadeTween", "onupdatetarget", gameObject
                    ));
                }
            }
        }
        else
        {
            // Hides the popup every frame while not pressed.
            sprite.enabled = false;
            sprite.alpha = 0;
        }
    }

    public void OnPress()
    {
        start = System.DateTime.Now;
        isPress = true;
    }

    public void OnRelease()
    {
        sprite.enabled = false;
        sprite.alpha = 0;

        isPress = false;
    }

    public void OnUpdteFadeTween(float val)
    {
        sprite.alpha = val;
    }

    public void setName(string _name)
    {
        name.text = _name;
    }

    public void setText(string _text)
    {
        text.text = _text;
    }
}
