/*
 * Builds a face-textured copy of a Spine skeleton's atlas pages and switches the skeleton over to
 * those copies. AttachFace starts an asynchronous image load, and each Update then advances a
 * state machine through LoadImages, BindImages, AttachImages and End. Before that, a one-time
 * UpdateFirst step records the renderer's materials, creates a blank-texture copy of each one and
 * parses the first atlas text into region rectangles. The avatarTexBytesList table links each copy
 * material to a raw byte buffer taken from the original texture; binding passes those buffers to
 * the part writer, and attaching uploads them. Callers poll IsDone and IsError, and the cached
 * slot tables let listed layers be hidden or restored after the skeleton is rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using System.IO;
using Spine;
using Spine.Unity;

namespace Belredor
{
	namespace Avatar
	{
		//-------------------------------------------------------------------------
		public partial class AvatarSkeletonAttach : MonoBehaviour
		{
			/// <summary>
			/// Phases run in declaration order; in Default and End the Update switch does nothing.
			/// </summary>
			private enum State
			{
				Default = 0,
				LoadImages,
				BindImages,
				AttachImages,
				End,
			}

			/// <summary>
			/// Serialized so the current phase is visible in the Unity inspector.
			/// </summary>
			[SerializeField]
			private State				state = State.Default;
			/// <summary>
			/// Replaced in UpdateFirst by the SkeletonAnimation found on this GameObject.
			/// </summary>
			[SerializeField]
			private SkeletonAnimation	skeletonAnim = null;
			/// <summary>
			/// Holds the copy materials built by CreateAvatarBaseTexture; it is cleared and
			/// refilled each time that method runs, and becomes the override target list once
			/// attaching finishes.
			/// </summary>
			[SerializeField]
			private List<Material>		avatarMaterialList = new List<Material>();

			/// <summary>
			/// Snapshot of the renderer's shared materials, used later as the keys of
			/// CustomMaterialOverride.
			/// </summary>
			private List<Material>						baseMaterialList = new List<Material>();
			private List<TextAsset>						atlasJsonList = new List<TextAsset>();

			private AvatarEquipmentInfo					attachAvatarInfo = null;
			private TextAsset							atlasJson = null;
			/// <summary>
			/// Region names in the order they were first seen, so BindImages can walk
			/// atlasRectTable by index across several frames or loops.
			/// </summary>
			private List<string>						atlasRectKeys = new List<string>();
			/// <summary>
			/// Region name mapped to its page file name without ".png".
			/// </summary>
			private Dictionary<string, string>			atlasMaterialTable = new Dictionary<string, string>();
			private Dictionary<string, Rect>			atlasRectTable = new Dictionary<string, Rect>();
			/// <summary>
			/// Loaded part textures keyed by region name; set when loading completes.
			/// </summary>
			private Dictionary<string, Texture2D>		avatarPartsTextureTable = null;
			private int									avatarPartsIndex = 0;
			/// <summary>
			/// Copy material mapped to the raw bytes of the original page texture; binding hands
			/// these buffers to the part writer and attaching uploads them.
			/// </summary>
			private Dictionary<Material, byte[]>		avatarTexBytesList = new Dictionary<Material, byte[]>();
			/// <summary>
			/// -1 while idle; set to 0 when binding ends and advanced once per uploaded material.
			/// </summary>
			private int									avatarAttachTexIndex = -1;
			/// <summary>
			/// Seconds left before the next material upload.
			/// </summary>
			private float								avatarAttachDelay = 0;
			private MeshRenderer						meshRenderer = null;

			/// <summary>
			/// Every skeleton slot mapped to its attachments in the default skin; rebuilt by
			/// RemakeAttachSlot.
			/// </summary>
			private Dictionary<Spine.Slot, List<Spine.Attachment>>		currentAttachmentTable = new Dictionary<Slot, List<Spine.Attachment>>();
			/// <summary>
			/// The attachment to put back when a hidden slot is shown again.
			/// </summary>
			private Dictionary<Slot, Attachment>						cacheVisibleAttachmentTable = new Dictionary<Slot, Attachment>();
			private bool												isUpdated = false;
			/// <summary>
			/// Starts true so polling before any AttachFace call reports finished.
			/// </summary>
			private bool												isDone = true;
			private bool												isError = false;

			//-----
			// Func
			//-----
			//-------------------------------------------------------------------------
			private void Start()
			{
			}

			//-------------------------------------------------------------------------
			public void AttachFace(AvatarEquipmentInfo info)
			{
				// Later phases read only this face-parts info, not the full equipment info.
				attachAvatarInfo = info.GetFacePartsInfo();
				attachAvatarInfo.LoadSpineImageAsync();
				// The flags are reset here so a second AttachFace call can be polled from scratch.
				state = State.LoadImages;
				isDone = false;
				isError = false;
			}

			//-------------------------------------------------------------------------
			public bool IsDone()
			{
				return isDone;
			}

			//-------------------------------------------------------------------------
			public bool IsError()
			{
				return isError;
			}

			//-------------------------------------------------------------------------
			private void Update()
			{
				// Setup runs on the first frame only and comes before the switch, so the atlas
				// tables exist before BindImages reads them even if AttachFace was called earlier.
				if( isUpdated == false )
				{
					UpdateFirst();
					isUpdated = true;
				}
				
				switch( state )
				{
				case State.LoadImages:
					UpdateAvatarImages();
					break;

				case State.BindImages:
					UpdateAvatarBind();
					break;

				case State.AttachImages:
					UpdateAvatarAttach();
					break;

				default:
					break;
				}
			}

			//-------------------------------------------------------------------------
			private void UpdateFirst()
			{
				skeletonAnim = GetComponent<SkeletonAnimation>();
				// If any of these is missing, no tables are filled; BindImages then finds zero
				// regions and moves straight on to attaching.
				if( skeletonAnim != null && skeletonAnim.skeletonDataAsset != null && skeletonAnim.skeletonDataAsset.atlasAssets != null )
				{
					InitializeBaseMaterials();
					// The copies must exist before the atlas is parsed, because
					// GetMaterialByImageName searches avatarTexBytesList for them.
					CreateAvatarBaseTexture( baseMaterialList );
					RemakeAttachSlot();

					atlasJsonList.Clear();
					foreach( AtlasAsset atlasAsset in skeletonAnim.skeletonDataAsset.atlasAssets )
					{
						atlasJsonList.Add( atlasAsset.atlasFile );
					}
					if( atlasJsonList.Count > 0 )
					{
						// Only the first atlas file is parsed, so regions defined only in later
						// atlas files get no rectangle and are never bound.
						atlasJson = atlasJsonList[0];
					}

					LoadAtlasInfo();
				}
			}

			//-------------------------------------------------------------------------
			private void UpdateAvatarImages()
			{
				// Polled once per frame; an error ends the sequence with both flags true.
				if( attachAvatarInfo.IsDoneLoadSpineImage() == true )
				{
					avatarPartsTextureTable = attachAvatarInfo.GetPartsSpineImages();
					avatarPartsIndex = 0;
					state = State.BindImages;
				}
				else if( attachAvatarInfo.IsErrorLoadSpineImage() == true )
				{
					isDone = true;
					isError = true;
					state = State.End;
				}
			}

			//-------------------------------------------------------------------------
			private void UpdateAvatarBind()
			{
				// All regions are processed in one frame. Each pass either writes one part or
				// skips a region, and the index always grows, so the loop ends when it reaches the
				// region count; with 5 regions, it breaks on the sixth pass.
				while( true )
				{
					// atlasRectKeys gains a key exactly when atlasRectTable gains a new one, so
					// both have the same count.
					if( avatarPartsIndex >= atlasRectTable.Count )
					{
						avatarAttachTexIndex = 0;
						state = State.AttachImages;
						break;
					}
					
					string regionName = atlasRectKeys[avatarPartsIndex].ToString();
					// Regions without a loaded part are skipped, so the copy keeps the original
					// pixels from the stored bytes.
					if( avatarPartsTextureTable.ContainsKey( regionName ) == true )
					{
						Texture2D partsTex = avatarPartsTextureTable[regionName];
						Rect partsRect = atlasRectTable[regionName];
						// The material comes from the region's page name, and rawData is that
						// material's stored buffer, or null when no copy material matches.
						Material material = GetMaterialByImageName( regionName );
						byte[] rawData = GetTextureBytesByImageName( regionName );
						UnitySpine.SpineBaseSprite.WriteTextureRGBA16( material, rawData, partsTex, partsRect );
						avatarPartsIndex++;
					}
					else
					{
						avatarPartsIndex++;
						continue;
					}
				}
			}

			//-------------------------------------------------------------------------
			private void UpdateAvatarAttach()
			{
				// The delay starts at 0, so the first upload happens on the first frame; after
				// that, one material is uploaded every 0.1 seconds. With 3 copies, the uploads
				// fall at about 0, 0.1 and 0.2 s, and finishing takes one more 0.1 s wait.
				avatarAttachDelay -= Time.deltaTime;
				if( avatarAttachDelay > 0 )
				{
					return;
				}
						
				if( avatarAttachTexIndex < avatarTexBytesList.Count )
				{
					// The keys are copied on each call and indexed by position; their order stays
					// the same because the dictionary is not changed while this phase runs.
					List<Material> keyList = new List<Material>( avatarTexBytesList.Keys );
					Material material = keyList[avatarAttachTexIndex];
					ChangeAvatarTextureRGBA16( material, avatarTexBytesList[material] );
					avatarAttachTexIndex++;
					avatarAttachDelay = 0.1f;
				}
				else
				{
					avatarPartsIndex = -1;
					avatarPartsIndex = -1;
					avatarAttachTexIndex = -1;
					avatarAttachDelay = 0;
					isDone = true;

					// The overrides are added before Initialize(true), which rebuilds the skeleton
					// and makes the cached Slot objects stale. RemakeAttachSlot must therefore run
					// after it and before SetHiddenLayer.
					ReplaseMaterials( avatarMaterialList );
					skeletonAnim.Initialize( true );
					RemakeAttachSlot();

					List<string> hiddenList = attachAvatarInfo.GetHiddenLayerNameList( false, false );
					SetHiddenLayer( hiddenList );

					state = State.End;
				}
			}

			//-------------------------------------------------------------------------
			private void InitializeBaseMaterials()
			{
				// Takes the MeshRenderer of the SkeletonRenderer component.
				meshRenderer = skeletonAnim.GetComponent<SkeletonRenderer>().GetComponent<MeshRenderer>();
				baseMaterialList.Clear();
				Material[] materials = meshRenderer.sharedMaterials;
				foreach( Material material in materials )
				{
					baseMaterialList.Add( material );
				}
			}

			//-------------------------------------------------------------------------
			private void CreateAvatarBaseTexture( List<Material> materialList )
			{
				avatarMaterialList.Clear();

				// Only textured materials are copied. Each copy gets a new, blank texture with the
				// same size and format and no mipmaps, and that texture stays blank until its
				// stored bytes are uploaded.
				foreach( Material material in materialList )
				{
					if( material.mainTexture != null )
					{
						Material baseMaterial = new Material( material );
						// Removing "(Instance)" lets name matching in ReplaseMaterials and
						// GetMaterialByImageName work against the plain name; for example, "Face
						// (Instance)" becomes "Face".
						baseMaterial.name = baseMaterial.name.Replace( "(Instance)", string.Empty ).Trim();

						Texture2D texture2D = material.mainTexture as Texture2D;
						Texture2D avatarTexture2D = null;
							avatarTexture2D = new Texture2D( texture2D.width, texture2D.height, texture2D.format, false );
						baseMaterial.mainTexture = avatarTexture2D;
						byte[] rawDataBase = texture2D.GetRawTextureData();
						// Every copy is a new object, so these keys never collide.
						avatarTexBytesList.Add( baseMaterial, rawDataBase );
						avatarMaterialList.Add( baseMaterial );
					}
				}
			}

			//-------------------------------------------------------------------------
			private void ChangeAvatarTextureRGBA16( Material material, byte[] rawData )
			{
				if( material != null )
				{
					Texture2D baseTex = material.mainTexture as Texture2D;
					if( baseTex != null )
					{
						// Replaces the texture's pixels with the buffer, and Apply uploads them to
						// the GPU.
						baseTex.LoadRawTextureData( rawData );
						baseTex.Apply();
					}
				}
			}

			//-------------------------------------------------------------------------
			private void ReplaseMaterials( List<Material> materials )
			{
				if( skeletonAnim == null )
				{
					return;
				}

				// For each original material, the first copy whose name ends its name is chosen,
				// for example "Face" for "Face". Originals that already have an override keep it.
				for( int i = 0; i < baseMaterialList.Count; i++ )
				{
					Material baseMaterial = baseMaterialList[i];
					
					Material attachMaterial = null;
					foreach( Material material in materials )
					{
						if( baseMaterial.name.EndsWith( material.name ) == true )
						{
							attachMaterial = material;
							break;
						}
					}
					
					if( attachMaterial != null && skeletonAnim.CustomMaterialOverride.ContainsKey( baseMaterial ) == false )
					{
						skeletonAnim.CustomMaterialOverride.Add( baseMaterial, attachMaterial );
					}
				}
			}

			//-------------------------------------------------------------------------
			private byte[] GetTextureBytesByImageName( string imgName )
			{
				Material material = GetMaterialByImageName( imgName );
				if( material != null && avatarTexBytesList.ContainsKey( material ) == true )
				{
					return avatarTexBytesList[material];
				}
			
				return null;
			}

			//-------------------------------------------------------------------------
			private void UpdateVisibleSlot()
			{
				List<string> hiddenLayerList = attachAvatarInfo.GetHiddenLayerNameList( false, false );
			}

			//-------------------------------------------------------------------------
			private void LoadAtlasInfo()
			{
				// Reads the Spine atlas text. An unindented line ending in ".png" starts a page,
				// any other unindented line without a colon names a region, and indented "xy:" and
				// "size:" lines give that region's position and size.
				if( atlasJson != null )
				{
					string[] lines = atlasJson.text.Split( new string[]{ "\n" }, StringSplitOptions.None );
					bool isVisibleInfo = false;
					Vector2 pos = Vector3.zero;
					Vector2 size = Vector3.zero;
					
					string rectKey = string.Empty;
					string lastMaterialName = string.Empty;
					List<string> rectKeys = new List<string>();
					atlasRectKeys.Clear();
					atlasRectTable.Clear();
					atlasMaterialTable.Clear();
					foreach( var line in lines)
					{
						// "^.*:" matches any line that contains a colon, so unindented page
						// properties such as "size: 1024,1024" fall through to the property branch
						// and are ignored while no region is open.
						if( Regex.IsMatch( line, @"^\s") == false &&
						   Regex.IsMatch( line, @"^.*:") == false )
						{
							if( line.EndsWith( ".png" ) == true )
							{
								// A new page first closes the region that is still open, so that
								// region is stored under the previous page name.
								if( isVisibleInfo == true && string.IsNullOrEmpty( rectKey ) == false )
								{
									Rect rect = new Rect( pos, size );
									// For a repeated region name, the later rectangle wins, but
									// the name keeps its first place in the key order.
									if( atlasRectTable.ContainsKey( rectKey ) == false ) { atlasRectKeys.Add( rectKey ); }
									atlasRectTable[ rectKey ] = rect;
									if( string.IsNullOrEmpty( lastMaterialName ) == false )
									{
										atlasMaterialTable[ rectKey ] = lastMaterialName;
									}
									isVisibleInfo = false;
								}
								// For example, "face.png" becomes page name "face".
								lastMaterialName = line.Replace( ".png", string.Empty );
								continue;
							}
							else if( line.Length > 0 )
							{
								// A new region name stores the previous region, then opens a new
								// one with zero position and size.
								if( isVisibleInfo == true && string.IsNullOrEmpty( rectKey ) == false )
								{
									Rect lastRect = new Rect( pos, size );
									if( atlasRectTable.ContainsKey( rectKey ) == false ) { atlasRectKeys.Add( rectKey ); }
									atlasRectTable[ rectKey ] = lastRect;
									if( string.IsNullOrEmpty( lastMaterialName ) == false )
									{
										atlasMaterialTable[ rectKey ] = lastMaterialName;
									}
								}
								isVisibleInfo = true;
								rectKey = string.Copy( line );
								pos = Vector2.zero;
								size = Vector2.zero;
								continue;
							}
							else
							{
								continue;
							}
						}
						else if( isVisibleInfo == true )
						{
							string info = line.Trim();
							if( info.StartsWith( "xy:" ) == true )
							{
								pos = GetAtlasParamVector2( info, "xy:" );
								continue;
							}
							else if( info.StartsWith( "size:" ) == true )
							{
								size = GetAtlasParamVector2( info, "size:" );
								continue;
							}
						}
					}
					// The last region has no following line to close it, so it is stored here.
					if( isVisibleInfo == true && string.IsNullOrEmpty( rectKey ) == false )
					{
						Rect lastRect = new Rect( pos, size );
						if( atlasRectTable.ContainsKey( rectKey ) == false ) { atlasRectKeys.Add( rectKey ); }
						atlasRectTable[ rectKey ] = lastRect;
						if( string.IsNullOrEmpty( lastMaterialName ) == false )
						{
							atlasMaterialTable[ rectKey ] = lastMaterialName;
						}
					}
				}
			}

			//-------------------------------------------------------------------------
			private Vector2 GetAtlasParamVector2( string paramStr, string key )
			{
				// For example, "xy: 2, 40" becomes "2,40" and then (2,40). Anything other than two
				// parts gives zero, and a non-integer part makes int.Parse throw.
				Vector2 value = Vector2.zero;
				paramStr = paramStr.Replace( key, string.Empty );
				paramStr = paramStr.Replace( " ", string.Empty );
				string[] values = paramStr.Split( new char[]{ ',' } );
				if (values.Length == 2) {
					value = new Vector2( int.Parse (values [0]), int.Parse (values [1]) );
				}

				return value;
			}

			//-------------------------------------------------------------------------
			private Material GetMaterialByImageName( string imgName )
			{
				// When the atlas asset name starts with "AVT_", its name without extension plus
				// "_" is added in front. For example, atlas "AVT_x" and page "face" look for a
				// material whose name starts with "AVT_x_face"; the first such copy is returned.
				string startStr = string.Empty;
				if( atlasJson != null && atlasJson.name.StartsWith( "AVT_" ) == true )
				{
					startStr = Path.GetFileNameWithoutExtension( atlasJson.name ) + "_";
				}
				
				if( atlasMaterialTable.ContainsKey( imgName ) == true )
				{
					string materialName = startStr + atlasMaterialTable[imgName];
					foreach( Material material in avatarTexBytesList.Keys )
					{
						if( material.name.StartsWith( materialName ) == true )
						{
							return material;
						}
					}
				}
				return null;
			}

			//-------------------------------------------------------------------------
			private void SetHiddenLayer( List<string> hiddenList )
			{
				// Every known slot is set, so slots that were hidden but are no longer in the list
				// are shown again.
				foreach( KeyValuePair<Slot, List<Attachment>> kv in currentAttachmentTable )
				{
					if( hiddenList.Contains( kv.Key.Data.Name ) == true )
					{
						SetVisibleSlot( kv.Key.Data.Name, false );
					}
					else
					{
						SetVisibleSlot( kv.Key.Data.Name, true );
					}
				}
			}

			//-----------------------------------------------------------------
			private void SetVisibleSlot( string slotName, bool visible )
			{
				Slot slot;
				GetSlot( slotName, out slot );
				if( slot != null )
				{
					if( visible == true )
					{
						// Showing restores the cached attachment; a slot with no cache entry stays
						// as it is.
						if( cacheVisibleAttachmentTable.ContainsKey( slot ) == true )
						{
							slot.attachment = cacheVisibleAttachmentTable[slot];
						}
					}
					else
					{
						// Hiding replaces any old cache entry with the current attachment, then
						// clears the slot. A slot that is already empty keeps its old cache, so
						// showing it later still restores that attachment.
						if( slot.attachment != null )
						{
							if( cacheVisibleAttachmentTable.ContainsKey( slot ) == true )
							{
								cacheVisibleAttachmentTable.Remove( slot );
							}
							cacheVisibleAttachmentTable.Add( slot, slot.attachment );
							slot.attachment = null;
						}
						else
						{
						
						}
					}
				}
				else
				{
					
				}
			}

			//-----------------------------------------------------------------
			private void GetSlot( string slotName, out Slot findSlot )
			{
				// Linear search by slot name; the first match wins, and findSlot stays null when
				// no slot matches.
				findSlot = null;
				foreach( KeyValuePair<Slot, List<Attachment>> kv in currentAttachmentTable )
				{
					if( kv.Key.Data.Name.Equals( slotName ) == true )
					{
						findSlot = kv.Key;
						return;
					}
				}
			}

			//-----------------------------------------------------------------
			private bool RemakeAttachSlot()
			{
				if( skeletonAnim != null )
				{
					Spine.Skeleton skeleton = skeletonAnim.skeleton;
					if( skeleton != null )
					{
						cacheVisibleAttachmentTable.Clear();
						currentAttachmentTable.Clear();
						// The index i is used both for the slot list and for
						// FindAttachmentsForSlot, which takes a slot index; only the default skin
						// is searched.
						for( int i = skeleton.Slots.Count - 1; i >= 0; i-- )
						{
							List<Spine.Attachment> attachList = new List<Spine.Attachment>();
							skeleton.Data.DefaultSkin.FindAttachmentsForSlot( i, attachList );
							currentAttachmentTable.Add( skeleton.Slots.Items[i], attachList );
							// The cache holds the current attachment, or the first default-skin
							// attachment if the slot starts empty, so showing an initially empty
							// slot fills it. Slots with no default-skin attachments get no cache
							// entry.
							if( attachList.Count > 0 )
							{
								if( skeleton.Slots.Items[i].attachment != null )
								{
									cacheVisibleAttachmentTable.Add( skeleton.Slots.Items[i], skeleton.Slots.Items[i].attachment );
								}
								else
								{
									cacheVisibleAttachmentTable.Add( skeleton.Slots.Items[i], attachList[0] );
								}
							}
						}
						return true;
					}
				}
				return false;
			}
		}
	}
}
