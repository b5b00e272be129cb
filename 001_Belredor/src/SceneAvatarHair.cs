/*
 * Drives the hair page of the avatar editor: the player picks the front or style category, browses
 * the matching parts a page at a time, and picks a colour. A category handler builds a filtered,
 * sorted list from the parent SceneAvatar and sets how many pages it has. ShowSelectObject then
 * chooses between the parts grid and the colour palette, and PageRefresh fills the grid's fixed
 * slots. Clicks on a part or a colour are passed back to SceneAvatar, but only once its previous
 * avatar change has finished. Boot must run before anything else, because every other path reads
 * sceneAvatar.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SceneAvatarHair : MonoBehaviour
{
	private const string ICON_BG_NORMAL = "bg_item";
    private const string ICON_BG_COLLABO = "Icon_Collaboration_Bg";

    // "パーツ選択" のフレーム位置微調整値
    private const float SELECT_FRAME_POS_DELTA_Y_PARTS = -7.0f;
    private const float SELECT_FRAME_POS_DELTA_X_PARTS = 4.0f;

    // "カラー選択" のフレーム位置微調整値
    private const float SELECT_FRAME_POS_DELTA_Y_COLOR = 5.0f;
    private const float SELECT_FRAME_POS_DELTA_X_COLOR = -4.0f;

    // "カラー選択" のフレームサイズ調整値
    private const float SELECT_COLOR_FRAME_WIDTH_DEF  = 108.0f;
    private const float SELECT_COLOR_FRAME_WIDTH_ORI  = 160.0f;

    /// <summary>
    /// The category being browsed. None means the front/style chooser is showing, and PageRefresh
    /// does nothing in that state.
    /// </summary>
    public enum HairCategory
	{
        None = 0,
		Front,
		Style,
    }


    [SerializeField]
    private GameObject categoryBtns		= null;
    [SerializeField]
    private GameObject arrowBtnRight	= null;
    [SerializeField]
    private GameObject arrowBtnLeft		= null;

    [Header("パーツ選択")]
    [SerializeField]
    private GameObject partsSelectView				= null;
    [SerializeField]
    private GameObject partsSelectFrame				= null;
    [SerializeField]
    private List<GameObject> partsParentList		= null;
    [SerializeField]
    private List<UITexture> partsThumbnailTexture	= new List<UITexture>();
    [SerializeField]
    private List<GameObject> partsSelectFrameList	= null;

    [Header("カラー選択")]
    [SerializeField]
    private GameObject colorPalletView				= null;
    [SerializeField]
    private GameObject colorSelectFrame				= null;
    [SerializeField]
    private GameObject originColorGray              = null;
    [SerializeField]
    private List<GameObject> colorSelectObjList     = null;


    private HairCategory category					= HairCategory.None;
    private SceneAvatar sceneAvatar					= null;
    private List<GameObject> partsSelectableObjList = new List<GameObject>();
    /// <summary>
    /// Zero-based page index into the current list, ranging from 0 to maxPage.
    /// </summary>
    private int page								= 0;
    private int maxPage								= 0;

    /// <summary>
    /// The parts shown on the current page, in slot order. OnPartsSelectButton maps a slot number
    /// to a part through this list.
    /// </summary>
    private List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo> pageList = new List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo>();
    private List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo> hairFrontList;
    private List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo> hairStyleList;

    [HideInInspector]
    public Belredor.Avatar.AvatarEquipmentInfo.PartsInfo equippedHairFrontInfo;
    [HideInInspector]
    public Belredor.Avatar.AvatarEquipmentInfo.PartsInfo equippedHairStyleInfo;


    public void Boot( SceneAvatar _scene )
	{
		// Must run before any other call, because every method here reads sceneAvatar.
		sceneAvatar = _scene;
	}


	public void ShowReset()
	{
        // Returns to the category chooser and hides the arrows, the grid and the palette. The
        // filtered lists and maxPage are kept until a category is picked again.
        category = HairCategory.None;
        this.categoryBtns.SetActive( true );
        this.arrowBtnRight.SetActive( false );
        this.arrowBtnLeft.SetActive( false );
        this.partsSelectView.SetActive( false );
        this.colorPalletView.SetActive( false );
    }


    /// <summary>
    /// Shows the grid or the palette according to SceneAvatar's select type. In either case it
    /// restarts at page 0 and redraws that page.
    /// </summary>
    public void ShowSelectObject()
    {
        if ( category != HairCategory.None ) {
            if ( sceneAvatar.selectType == SceneAvatar.SelectType.Parts ) {
                this.partsSelectView.SetActive( true );
                this.colorPalletView.SetActive( false );
            }
            else if ( sceneAvatar.selectType == SceneAvatar.SelectType.Color ) {
                this.partsSelectView.SetActive( false );
                this.colorPalletView.SetActive( true );
                this.arrowBtnLeft.SetActive( false );
                this.arrowBtnRight.SetActive( false );

                if ( category == HairCategory.Front ) {
                    // Moves the colour frame to the colour stored for the half being edited: the
                    // front colour for Front, the back colour for Style.
                    SetColorFrameSelect( sceneAvatar.hairFrontColorNum );
                } else if ( category == HairCategory.Style ) {
                    SetColorFrameSelect( sceneAvatar.hairBackColorNum );
                }
            }
        }
        this.page = 0;
        // The left arrow starts hidden on page 0. The right arrow appears only when there is a
        // second page. With 13 parts and 6 slots, maxPage is 2, so it shows; with 6 parts, maxPage
        // is 0, so it stays hidden.
        if ( sceneAvatar.selectType == SceneAvatar.SelectType.Parts && maxPage > 0 ) {
            this.arrowBtnRight.SetActive( true );
            this.arrowBtnLeft.SetActive( false );
        }
        this.PageRefresh();
    }


    private void PageRefresh()
    {
        if ( category == HairCategory.None )
            return;

        if ( pageList != null && pageList.Count > 0 ) {
            pageList.Clear();
        }

        if ( partsSelectableObjList != null && partsSelectableObjList.Count > 0 ) {
            foreach ( GameObject obj in partsSelectableObjList ) {
                Destroy( obj );
            }
            partsSelectableObjList.Clear();
        }

        // Slice of the current list for this page. With 6 slots on page 1, start is 6 and end is
        // 12, and the loop stops early at the end of the list.
        int start	= page * partsSelectFrameList.Count;
		int end		= start + partsSelectFrameList.Count;
		if ( category == HairCategory.Front ) {
			for ( int i = start; i < end; i++ ) {
				if ( i >= hairFrontList.Count ) {
					break;
				}
				pageList.Add( hairFrontList[i] );
			}
		}
		else if ( category == HairCategory.Style ) {
			for ( int i = start; i < end; i++ ) {
				if ( i >= hairStyleList.Count ) {
					break;
				}
				pageList.Add( hairStyleList[i] );
			}
		}

		if ( pageList != null && pageList.Count > 0 ) {
			// Hidden first so the frame stays off when the equipped part is on a different page.
			// It is turned back on below only if a slot holds that part.
			this.partsSelectFrame.SetActive( false );

			// The part currently equipped in SceneAvatar's active category. Matching its manage id
			// decides where the selection frame goes.
			var equippedInfo = sceneAvatar.GetPlayerData().avatarInfo.GetCategoryParts( sceneAvatar.partsCategory );
			// Loops over the thumbnails while indexing partsSelectFrameList and partsParentList by
			// the same i, so those lists must be at least as long as partsThumbnailTexture.
			for ( int i = 0; i < partsThumbnailTexture.Count; i++ ) {
				var selectFrameBg = partsSelectFrameList[i].GetComponent<UISprite>();

				var button = partsSelectFrameList[i].GetComponent<UIButton>();
				// Slots past the end of pageList fall to the else branch: they are hidden, given
				// the plain background and their button re-enabled.
				if ( i < pageList.Count ) {
					this.partsThumbnailTexture[i].gameObject.SetActive( true );
					var comp = this.partsThumbnailTexture[i].GetComponent<OmIconTextureAttach>();
					if ( comp != null ) {
						// Clears the previous texture before the asynchronous icon load, so the
						// slot does not keep showing the part from the last page.
						this.partsThumbnailTexture[i].mainTexture = null;
						comp.Load( pageList[i].GetIconInfo( Belredor.Data.PlayerData.PlayerSex.None ), null );
						// A part is selectable when it has no gender or matches the local player's
						// sex. Other parts are tinted gray and their button disabled.
						if ( pageList[i].GetGender() == Belredor.Data.PlayerData.PlayerSex.None || pageList[i].GetGender() == OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex ) {
							partsThumbnailTexture[i].color = Color.white;
                            if ( button != null) button.isEnabled = true;
						}
						else {
							partsThumbnailTexture[i].color = Color.gray;
                            if ( button != null) button.isEnabled = false;
                        }
					}

                    if ( selectFrameBg != null ) {
                        // A filled slot gets no background sprite, while an empty slot gets
                        // ICON_BG_NORMAL.
                        selectFrameBg.spriteName = string.Empty;
                    }

                    if ( equippedInfo.GetManageId().Equals( pageList[i].GetManageId() ) ) {
						this.partsSelectFrame.SetActive( true );
                        Vector3 pos = Vector3.zero;
                        pos.x   = partsParentList[i].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
                        pos.y   = partsParentList[i].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
						this.partsSelectFrame.transform.localPosition = pos;

                        // The "Original" swatch depends on the equipped part. It is offered only
                        // when that part is a collaboration part, otherwise the gray placeholder
                        // replaces it.
                        if ( pageList[i].IsCollaborate() ) {
                            originColorGray.SetActive( false );
                            colorSelectObjList[(colorSelectObjList.Count - 1)].SetActive( true );

                        } else {
                            originColorGray.SetActive( true );
                            colorSelectObjList[(colorSelectObjList.Count - 1)].SetActive( false );
                        }
                    }
				}
				else {
                    this.partsThumbnailTexture[i].gameObject.SetActive( false );
                    if ( selectFrameBg != null ) selectFrameBg.spriteName = ICON_BG_NORMAL;
                    if ( button != null ) button.isEnabled = true;
                }
			}
		}
		else {
			foreach ( var item in partsThumbnailTexture ) {
				item.gameObject.SetActive( false );
			}
			foreach ( var item in partsSelectFrameList ) {
                var selectFrameBg = item.GetComponent<UISprite>();
                if ( selectFrameBg != null ) selectFrameBg.spriteName = ICON_BG_NORMAL;                    
            }
		}
	}


    public void SetColorFrameSelect( int colorNum )
    {
        // colorNum is 1-based and must lie in 1..colorSelectObjList.Count. A stored value of 0
        // (none chosen) shows colour 1.
        GameObject selectObj = colorSelectObjList[( Mathf.Max( colorNum, 1 ) - 1 )];
        if ( selectObj != null ) {
            Vector3 pos = Vector3.zero;

            pos.x = selectObj.transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_COLOR;
            // Colour 11 is the value the "Original" button sends, and its swatch is wider. The
            // frame is nudged one unit right and widened from 108 to 160 to fit it.
            if ( colorNum == 11 )   pos.x ++;
            pos.y = selectObj.transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_COLOR;
            this.colorSelectFrame.transform.localPosition = pos;
            UISprite selectFrame = colorSelectFrame.gameObject.GetComponent<UISprite>();
            if ( selectFrame != null ) {
                if ( colorNum == 11 )   selectFrame.width = (int)SELECT_COLOR_FRAME_WIDTH_ORI;
                else                    selectFrame.width = (int)SELECT_COLOR_FRAME_WIDTH_DEF;
            }
        }
    }

    void SortHairFrontList()
    {
        // Filtering by gender keeps unisex parts (gender None) for both Male and Female.
        // Collaborate keeps only collaboration parts, and any other filter takes the full
        // HairFront list.
        switch ( sceneAvatar.sortFilter ) {
        case SceneAvatar.Filter.Male:
            hairFrontList = sceneAvatar.GetPartsInfoList( Belredor.Avatar.AvatarEquipmentInfo.Category.HairFront ).FindAll( x => x.GetGender() == Belredor.Data.PlayerData.PlayerSex.None || x.GetGender() == Belredor.Data.PlayerData.PlayerSex.Man );
            break;
        case SceneAvatar.Filter.Female:
            hairFrontList = sceneAvatar.GetPartsInfoList( Belredor.Avatar.AvatarEquipmentInfo.Category.HairFront ).FindAll( x => x.GetGender() == Belredor.Data.PlayerData.PlayerSex.None || x.GetGender() == Belredor.Data.PlayerData.PlayerSex.Woman );
            break;
        case SceneAvatar.Filter.Collaborate:
            hairFrontList = sceneAvatar.GetPartsInfoList( Belredor.Avatar.AvatarEquipmentInfo.Category.HairFront ).FindAll( x => x.IsCollaborate() == true );
            break;
        default:
            hairFrontList = sceneAvatar.GetPartsInfoList( Belredor.Avatar.AvatarEquipmentInfo.Category.HairFront );
            break;
        }

        // Date order parses each part's creation day with DateTime.Parse, so an unparsable string
        // throws here. Otherwise parts are ordered by parts id. OrderBy is stable, so ties keep
        // the filtered order.
        if ( sceneAvatar.sortBase == SceneAvatar.Sort.Date ) {
                        hairFrontList = hairFrontList.OrderBy( x => DateTime.Parse( x.GetCreateDay() ) ).ToList();
        } else {
                        hairFrontList = hairFrontList.OrderBy( x => x.GetPartsId() ).ToList();
        }
    }


    void SortHairStyleList()
    {
        // Same filtering and ordering as SortHairFrontList, applied to the HairStyle parts.
        switch ( sceneAvatar.sortFilter ) {
        case SceneAvatar.Filter.Male:
            hairStyleList = sceneAvatar.GetPartsInfoList( Belredor.Avatar.AvatarEquipmentInfo.Category.HairStyle ).FindAll( x => x.GetGender() == Belredor.Data.PlayerData.PlayerSex.None || x.GetGender() == Belredor.Data.PlayerData.PlayerSex.Man );
            break;
        case SceneAvatar.Filter.Female:
            hairStyleList = sceneAvatar.GetPartsInfoList( Belredor.Avatar.AvatarEquipmentInfo.Category.HairStyle ).FindAll( x => x.GetGender() == Belredor.Data.PlayerData.PlayerSex.None || x.GetGender() == Belredor.Data.PlayerData.PlayerSex.Woman );
            break;
        case SceneAvatar.Filter.Collaborate:
            hairStyleList = sceneAvatar.GetPartsInfoList( Belredor.Avatar.AvatarEquipmentInfo.Category.HairStyle ).FindAll( x => x.IsCollaborate() == true );
            break;
        default:
            hairStyleList = sceneAvatar.GetPartsInfoList( Belredor.Avatar.AvatarEquipmentInfo.Category.HairStyle );
            break;
        }

        if ( sceneAvatar.sortBase == SceneAvatar.Sort.Date ) {
            hairStyleList = hairStyleList.OrderBy( x => DateTime.Parse( x.GetCreateDay() ) ).ToList();
        } else {
            hairStyleList = hairStyleList.OrderBy( x => x.GetPartsId() ).ToList();
        }
    }


    /// <summary>
    /// Rebuilds the list for SceneAvatar's current category by re-running that category's button
    /// handler. This re-applies the filter and sort and returns to page 0. Any other category is
    /// left untouched.
    /// </summary>
    public void UpdateHairList()
    {
        if ( sceneAvatar.partsCategory == Belredor.Avatar.AvatarEquipmentInfo.Category.HairFront ) {
            this.OnCategoryFrontButton();
        } else if ( sceneAvatar.partsCategory == Belredor.Avatar.AvatarEquipmentInfo.Category.HairStyle ) {
            this.OnCategoryBackButton();
        }
    }


    public void OnCategoryFrontButton()
    {
        this.category = HairCategory.Front;
        // Keeps SceneAvatar's category in step, since PageRefresh reads the equipped part and
        // ChangeAvatarParts works from sceneAvatar.partsCategory.
        sceneAvatar.partsCategory   = Belredor.Avatar.AvatarEquipmentInfo.Category.HairFront;
        this.categoryBtns.SetActive( false );

        if ( hairFrontList != null && hairFrontList.Count > 0 ) {
            hairFrontList.Clear();
        }

        SortHairFrontList();

        // The index of the last page is ceil(count / size) - 1. For example, 13 parts in 6 slots
        // gives 2 remainder 1, so maxPage is 2; 12 parts gives 2 remainder 0, so maxPage is 1; an
        // empty list gives -1, which keeps both arrows hidden.
        maxPage = hairFrontList.Count / partsSelectFrameList.Count;
        if ( hairFrontList.Count % partsSelectFrameList.Count == 0 ) {
            --maxPage;
        }

        // When the palette is already open, its frame is moved to the front colour right away, so
        // switching categories does not leave it on the other half's colour.
        if ( this.colorPalletView.activeSelf ) {
            SetColorFrameSelect( sceneAvatar.hairFrontColorNum );
        }

        this.ShowSelectObject();
    }


    public void OnCategoryBackButton()
    {
        this.category = HairCategory.Style;
        sceneAvatar.partsCategory = Belredor.Avatar.AvatarEquipmentInfo.Category.HairStyle;
        this.categoryBtns.SetActive( false );

        if ( hairStyleList != null && hairStyleList.Count > 0 ) {
            hairStyleList.Clear();
        }

        SortHairStyleList();

        // Same last-page index as the front list: ceil(count / size) - 1.
        maxPage = hairStyleList.Count / partsSelectFrameList.Count;
        if ( hairStyleList.Count % partsSelectFrameList.Count == 0 ) {
			--maxPage;
		}

        if ( this.colorPalletView.activeSelf ) {
            SetColorFrameSelect( sceneAvatar.hairBackColorNum );
        }

        this.ShowSelectObject();
    }


    public void OnPartsSelectButton( GameObject obj )
    {
        // Ignores clicks while SceneAvatar reports the previous change as not done, so a second
        // change never starts on top of an unfinished one.
        if ( sceneAvatar.AvatarChangeIsDone() == false ) return;

        if ( obj != null && partsSelectFrame != null ) {
            // Slot objects are named "IconBg" followed by a 1-based number. "IconBg3" gives slot
            // 3, which is index 2 in partsParentList and pageList. A name that is not in that form
            // makes int.Parse throw.
            string      slotNumberText = obj.name.Replace( "IconBg", string.Empty );
            int         slotNumber = int.Parse( slotNumberText );

            var thum = partsParentList[( slotNumber - 1 )].GetComponentInChildren<UITexture>();
            // Only a visible thumbnail can be picked, so an empty slot on the last page does
            // nothing.
            if ( thum != null && thum.gameObject.activeSelf ) {
                if ( partsSelectFrame.activeSelf == false ) {
                    partsSelectFrame.SetActive( true );
                }
                // 選択した位置にパーツ選択フレーム位置を設定
                Vector3 pos = Vector3.zero;

                pos.x   = partsParentList[( slotNumber - 1 )].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
                pos.y   = partsParentList[( slotNumber - 1 )].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
                partsSelectFrame.transform.localPosition = pos;

                // 選んだパーツの装備パーツ情報を取得
                Belredor.Avatar.AvatarEquipmentInfo.PartsInfo selectInfo = pageList[( slotNumber - 1 )];

                // Colour sent with the new part. It defaults to 1, becomes 11 for a collaboration
                // part, or keeps the stored colour unless that colour is 11. For example, a stored
                // colour of 11 followed by picking a normal part sends 1, since "Original" is
                // offered only for collaboration parts. A stored colour of 0 also sends 1.
                int colorId = 1;

                if ( category == HairCategory.Front && sceneAvatar.hairFrontColorNum != 0 ) {
                    if ( selectInfo.IsCollaborate() ) {
                        colorId     = 11;

                    } else if ( sceneAvatar.hairFrontColorNum != 11 ) {
                        colorId = sceneAvatar.hairFrontColorNum;
                    }

                } else if ( category == HairCategory.Style && sceneAvatar.hairBackColorNum != 0 ) {
                    if ( selectInfo.IsCollaborate() ) {
                        colorId     = 11;

                    } else if ( sceneAvatar.hairBackColorNum != 11 ) {
                        colorId = sceneAvatar.hairBackColorNum;
                    }
                }

                // Shows or hides the "Original" swatch for the part just picked, the same way
                // PageRefresh does for the equipped part.
                if ( selectInfo.IsCollaborate() ) {
                    originColorGray.SetActive( false );
                    colorSelectObjList[( colorSelectObjList.Count - 1 )].SetActive( true );

                } else {
                    originColorGray.SetActive( true );
                    colorSelectObjList[( colorSelectObjList.Count - 1 )].SetActive( false );
                }

                sceneAvatar.ChangeAvatarParts( selectInfo, colorId );
            }
        }
    }


    public void OnColorSelectButton( GameObject obj )
    {
        if ( sceneAvatar.AvatarChangeIsDone() == false ) return;

        if ( obj != null && colorSelectFrame != null ) {

            Vector3 pos = Vector3.zero;
            UISprite selectFrame = colorSelectFrame.gameObject.GetComponent<UISprite>();

            // Swatch objects are named "Color" plus a number, or "ColorOriginal". Stripping
            // "Color" leaves either the colour id or "Original".
            string  colorName = obj.name.Replace( "Color", string.Empty );
            int     colorId;

	        // カラー選択フレーム位置を設定
            if ( colorName.Equals( "Original" ) ) {
                if ( selectFrame != null ) {
                    selectFrame.width = (int)SELECT_COLOR_FRAME_WIDTH_ORI;

                    // Choosing "Original" stores colour 11. Its wider frame sits one unit further
                    // right, matching SetColorFrameSelect.
                    sceneAvatar.ChangeAvatarColor( 11 );
                    pos.x = obj.transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_COLOR + 1.0f;
                }

            } else if ( int.TryParse( colorName, out colorId ) ) {
                if ( selectFrame != null ) selectFrame.width = (int)SELECT_COLOR_FRAME_WIDTH_DEF;

                sceneAvatar.ChangeAvatarColor( colorId );
                pos.x = obj.transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_COLOR;
            }

            // The vertical offset is applied for every swatch, whichever branch above ran.
            pos.y = obj.transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_COLOR;
            colorSelectFrame.transform.localPosition = pos;
        }
    }


    public void OnRightArrowButton()
    {
        // Moves forward only while pages remain. After redrawing, it hides the right arrow on the
        // last page and shows the left one, since any page past 0 can go back.
        if ( page < maxPage ) {
            ++page;
            PageRefresh();
            if ( page >= maxPage ) {
                this.arrowBtnRight.SetActive( false );
            }
            if ( page > 0 ) {
                this.arrowBtnLeft.SetActive( true );
            }
        }
    }


    public void OnLeftArrowButton()
    {
        // Mirror of the right arrow: it moves back, redraws, re-shows the right arrow and hides
        // the left one on page 0.
        if ( page > 0 ) {
            --page;
            PageRefresh();
            if ( page < maxPage ) {
                this.arrowBtnRight.SetActive( true );
            }
            if ( page <= 0 ) {
                this.arrowBtnLeft.SetActive( false );
            }
        }
    }
}
