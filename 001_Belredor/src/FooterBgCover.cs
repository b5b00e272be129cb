/*
 * Slides a footer button's background cover between a local y of -73 (down) and 0 (up). When
 * isAllPush is false and the cover's scene is the parent's current top page, it pins the cover up
 * and disables its button. OnMoveFlagON and OnMoveFlagOFF toggle the direction, and Update reads
 * the parent Footer's nowSceneName and nowTopPage every frame. Footer.ButtonColorReset sets
 * initFlag, after which LateUpdate drops the icon sprite to alpha 0.01 once.
 */
using UnityEngine;

public class FooterBgCover : MonoBehaviour
{
    private float downMax = -73.0f;
    private float upMax = 0.0f;
    private float moveSpeed = 22.0f;
    private bool moveFlag = false;
    public string mySceneName = string.Empty;
    public Footer ParentFooter;
    public GameObject ParentBtn;
    public GameObject BtnIconOn;
    public UISprite BtnIconOnSprite;
    public UIButton BtnIconOnButton;

    public bool initFlag = true;

    private bool isAllPush = true;

    // Update is called once per frame
    void Update()
    {
        // When pinned, the cover snaps up and the icon becomes opaque. The UIButton and the
        // collider are disabled so the current scene's button can't be pressed again.
        if (!isAllPush && mySceneName == ParentFooter.nowSceneName && ParentFooter.nowTopPage)
        {
            gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, upMax, gameObject.transform.localPosition.z);
            BtnIconOnSprite.color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            BtnIconOnButton.enabled = false;

            // The collider may be 3D or 2D, because Footer converts between them by layer.
            // Whichever one exists is toggled.
            if (BtnIconOn.GetComponent<BoxCollider>() != null)
            {
                BtnIconOn.GetComponent<BoxCollider>().enabled = false;
            }
            else if (BtnIconOn.GetComponent<BoxCollider2D>() != null)
            {
                BtnIconOn.GetComponent<BoxCollider2D>().enabled = false;
            }
        }
        else
        {
            BtnIconOnButton.enabled = true;

            if (BtnIconOn.GetComponent<BoxCollider>() != null)
            {
                BtnIconOn.GetComponent<BoxCollider>().enabled = true;
            }
            else if (BtnIconOn.GetComponent<BoxCollider2D>() != null)
            {
                BtnIconOn.GetComponent<BoxCollider2D>().enabled = true;
            }

            if (moveFlag)
            {
                if (upMax >= gameObject.transform.localPosition.y)
                {
                    // The speed is scaled to 60 fps, which is 22 units per 1/60 s frame. Example:
                    // at 30 fps deltaTime is about 0.033, giving about 44 units per frame, so from
                    // -73 the cover moves to -29 and then past 0, where it is clamped.
                    float moveU = moveSpeed * (Time.deltaTime * 60f);
                    gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y + moveU, gameObject.transform.localPosition.z);
                }
                // Any overshoot past upMax is clamped back in the same frame.
                if (upMax < gameObject.transform.localPosition.y)
                {
                    gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, upMax, gameObject.transform.localPosition.z);
                }
            }
            else
            {
                if (downMax < gameObject.transform.localPosition.y)
                {
                    float moveD = moveSpeed * (Time.deltaTime * 60f);
                    gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y - moveD, gameObject.transform.localPosition.z);
                }
                // Any overshoot below downMax is clamped back in the same frame.
                if (downMax > gameObject.transform.localPosition.y)
                {
                    gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, downMax, gameObject.transform.localPosition.z);
                }
            }
        }
    }

    private void LateUpdate()
    {
        initButtonColor();
    }

    private void initButtonColor()
    {
        if (initFlag)
        {
            // Only the alpha changes here. The pinned branch of Update sets it back to 1 every
            // frame.
            BtnIconOnSprite.color = new Vector4(1.0f, 1.0f, 1.0f, 0.01f);
            initFlag = false;
        }
    }

    public void OnMoveFlagON()
    {
        moveFlag = true;
    }

    public void OnMoveFlagOFF()
    {
        moveFlag = false;
    }
}
