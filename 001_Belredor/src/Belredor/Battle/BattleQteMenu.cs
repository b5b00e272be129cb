/*
 * Runs a timed choice menu and then shows everyone's choices. Open fades the panel in, then a
 * countdown starts during which the player may pick one Select button. When time runs out, the
 * pick is reported through the selection callback, with 0 meaning no pick. ShowResult lays out
 * each player's choice in two coloured columns for 1.5 seconds, then Close fades the panel out,
 * deactivates it and calls the close callback. qteTime, shared by these steps, gates the countdown
 * and the picks.
 */
namespace Belredor.Battle
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	using Belredor.Data;

	public class BattleQteMenu : MonoBehaviour
	{
		/// <summary>
		/// Countdown length. OnCompleteOpenValue adds one second because the countdown ends when
		/// qteTime reaches 1, so the label shows 3, 2, 1.
		/// </summary>
		private const float									QTE_WAIT_SECONDS				 = 3.0f;
		private const float									QTE_RESULT_SECONDS				 = 1.5f;

		private const string								QTE_MENU_PREFIX					 = "Select";
		private const string								QTE_RESULT_PREFIX				 = "Result";

		private static Color								QTE_SELECT_COLOR				 = Color.yellow;

		/// <summary>
		/// Result labels stack in two columns at x = -160 and 160, starting at y = -60 and moving
		/// down 32 per label.
		/// </summary>
		private const float									QTE_RESULT_LEFT_X				 = -160.0f;
		private const float									QTE_RESULT_RIGHT_X				 = 160.0f;
		private const float									QTE_RESULT_TOP					 = -60.0f;
		private const float									QTE_RESULT_HEIGHT				 = 32.0f;

		private static Color								QTE_RESULT_LEFT_COLOR			 = Color.yellow;
		private static Color								QTE_RESULT_RIGHT_COLOR			 = new Color(0.0f, 0.9568627f, 1.0f);

		/** QTE menu root panel */
		public UIPanel										rootPanel;
		/** QTE count time */
		public UILabel										countTimeLabel;

		PlayerData											myselfData						 = null;
		Action<int>											callbackSelected				 = null;
		Action												callbackClosed					 = null;
		/// <summary>
		/// Holds -1 while idle or fading, more than 1 while counting down, and 0 once time has run
		/// out. Picks are accepted only while it is positive.
		/// </summary>
		float												qteTime							 = 0.0f;
		float												resultTime						 = 0.0f;
		/// <summary>
		/// 0 means no choice yet. A non-zero value locks the menu until ResetSelectedMenu runs on
		/// the next Open.
		/// </summary>
		int													selectedMenuNumber				 = 0;

		Dictionary<string, UISprite>						menuSpriteTable					 = new Dictionary<string, UISprite>();

		bool												isInitializedMenu				 = false;

		Dictionary<string, UILabel>							resultLabelTable				 = new Dictionary<string, UILabel>();

		bool												isInitializedResult				 = false;

		public BattleQteMenu() { }

		/// <summary>
		/// Builds the lookup tables once, then hides the panel and the object so nothing shows
		/// before Open.
		/// </summary>
		void Start()
		{
			if (rootPanel != null)
			{
				InitializedMenu();

				InitializedResult();

				rootPanel.gameObject.SetActive(false);
			}

			gameObject.SetActive(false);
		}

		void Update()
		{
			UpdateQteTime();

			UpdateResult();
		}

		/// <summary>
		/// Updates the qte time.
		/// </summary>
		void UpdateQteTime()
		{
			// Runs only while counting down; for example, with 3.7 s left the label shows 3. When
			// qteTime drops to 1 or below, the count stops and the callback receives the pick.
			if (qteTime >= 1.0f)
			{
				qteTime -= Time.deltaTime;
				if (qteTime <= 1.0f)
				{
					qteTime					 = 0.0f;
				
					countTimeLabel.text		 = string.Empty;

					if (callbackSelected != null)
					{
						callbackSelected(selectedMenuNumber);
					}
				}
				else
				{
					int		second			 = (int)Mathf.Floor(qteTime);
					countTimeLabel.text		 = second.ToString();
				}
			}
		}
		/// <summary>
		/// Updates the result.
		/// </summary>
		void UpdateResult()
		{
			// After ShowResult, closes the menu once its 1.5 s display time has passed.
			if (resultTime > 0.0f)
			{
				resultTime -= Time.deltaTime;
				if (resultTime <= 0.0f)
				{
					resultTime	 = 0.0f;

					Close();
				}
			}
		}

		/// <summary>
		/// Open the specified _myselfData and callback.
		/// </summary>
		/// <param name="_myselfData">My self data.</param>
		/// <param name="callback">Callback.</param>
		public void Open(PlayerData _myselfData, Action<int> callback)
		{
			myselfData			 = _myselfData;
			callbackSelected	 = callback;

			gameObject.SetActive(true);
			rootPanel.gameObject.SetActive(true);

			countTimeLabel.text	 = string.Empty;

			// Keeps the countdown and picks off during the 0.2 s fade-in. OnCompleteOpenValue
			// starts the countdown.
			qteTime				 = -1.0f;
			ResetSelectedMenu();

			ResetResuleLabel();

			iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 0.2f,
				"onupdate", "OnUpdtePanelValue", "onupdatetarget", this.gameObject,
				"oncomplete", "OnCompleteOpenValue", "oncompletetarget", this.gameObject));
		}

		/// <summary>
		/// Shows the result.
		/// </summary>
		/// <param name="playerDataList">Player data list.</param>
		/// <param name="callback">Callback.</param>
		public void ShowResult(List<PlayerData> playerDataList, Action callback)
		{
			resultTime					 = QTE_RESULT_SECONDS;
			callbackClosed				 = callback;

			// Players are matched to labels by list position, so the first player uses Result1.
			// Each player needs a label, or the dictionary lookup throws.
			int										playerLocalIndex		 = 1;

			bool									isSelected				 = false;

			float									p1StartRositionY		 = QTE_RESULT_TOP;
			float									p2StartRositionY		 = QTE_RESULT_TOP;

			foreach (PlayerData data in playerDataList)
			{
				UILabel								resultLabel				 = resultLabelTable[playerLocalIndex.ToString()];

				PlayerBattleStatus					battleStatus			 = data.battleStatus;
				int									qteNumber				 = battleStatus.SelectedQteNumber;
				// Once the first player has made a pick, every later player is overwritten:
				// positions 2 and 3 get 1, and positions 4 and up get 2. The new value is written
				// back to their status.
				if (isSelected == true)
				{
					int								rondomNumber			 = 1;
					if (playerLocalIndex >= 4)
					{
						rondomNumber										 = 2;
					}

					qteNumber												 = rondomNumber;
				}

				if (qteNumber > 0)
				{
					battleStatus.SelectedQteNumber							 = qteNumber;

					resultLabel.gameObject.SetActive(true);
					resultLabel.text										 = data.PlayerName;

					// Odd numbers go to the left yellow column and even numbers to the right cyan
					// one. For example, if player 1 picked 2, they sit right at y -60, player 2
					// sits left at -60, player 3 left at -92, and player 4 right at -92.
					if (battleStatus.SelectedQteNumber % 2 != 0)
					{
						resultLabel.transform.localPosition					 = new Vector3(QTE_RESULT_LEFT_X, p1StartRositionY);
						resultLabel.color									 = QTE_RESULT_LEFT_COLOR;
						p1StartRositionY									-= QTE_RESULT_HEIGHT;
					}
					else
					{
						resultLabel.transform.localPosition					 = new Vector3(QTE_RESULT_RIGHT_X, p2StartRositionY);
						resultLabel.color									 = QTE_RESULT_RIGHT_COLOR;
						p2StartRositionY									-= QTE_RESULT_HEIGHT;
					}

					// ランダム
					if (playerLocalIndex == 1)
					{
						// Only the first player's non-zero pick triggers the override. If player 1
						// chose nothing, each later player keeps their own number.
						isSelected											 = true;
					}
				}
				else
				{
					// Players with no pick (0) have their label hidden.
					resultLabel.gameObject.SetActive(false);
				}

				playerLocalIndex++;
			}
		}

		/// <summary>
		/// Close this instance.
		/// </summary>
		public void Close()
		{
			countTimeLabel.text	 = string.Empty;

			// start close time
			this.qteTime		 = -1.0f;

			iTween.ValueTo(this.gameObject, iTween.Hash("from", 1f, "to", 0f, "time", 0.1f,
				"onupdate", "OnUpdtePanelValue", "onupdatetarget", this.gameObject,
				"oncomplete", "OnCompleteCloseValue", "oncompletetarget", this.gameObject));
		}


		/// <summary>
		/// Initializeds the menu.
		/// </summary>
		void InitializedMenu()
		{
			if (isInitializedMenu == true)
			{
				return;
			}

			selectedMenuNumber							 = 0;

			int									index					 = 1;
			// Collects Select1, Select2 and so on under the root panel, stopping at the first
			// missing name or one without a UISprite. Keys are the number as a string, matching
			// what OnSelectedMenu strips from a name.
			while (true)
			{
				string							objectName				 = QTE_MENU_PREFIX + index;

				if (rootPanel != null)
				{
					Transform					trans					 = rootPanel.transform.Find(objectName);
					
					if (trans != null)
					{
						UISprite				menuSprite				 = trans.gameObject.GetComponent<UISprite>();
						if (menuSprite != null)
						{
							menuSprite.color = Color.white;

							menuSpriteTable.Add(index.ToString(), menuSprite);

							index++;

							continue;
						}
					}

					break;
				}
				else
				{
					break;
				}
			}

			isInitializedMenu										 = true;
		}

		/// <summary>
		/// Initializeds the result.
		/// </summary>
		void InitializedResult()
		{
			if (isInitializedResult == true)
			{
				return;
			}

			int									index					 = 1;
			// Same scan for Result1, Result2 and so on, stopping at the first missing name or one
			// without a UILabel.
			while (true)
			{
				string							objectName				 = QTE_RESULT_PREFIX + index;

				if (rootPanel != null)
				{
					Transform					trans					 = rootPanel.transform.Find(objectName);

					if (trans != null)
					{
						UILabel					resultLabel				 = trans.gameObject.GetComponent<UILabel>();
						if (resultLabel != null)
						{
							resultLabel.text								 = string.Empty;

							resultLabelTable.Add(index.ToString(), resultLabel);

							index++;

							continue;
						}
					}

					break;
				}
				else
				{
					break;
				}
			}

			isInitializedResult										 = true;
		}


		/// <summary>
		/// Resets the selected menu.
		/// </summary>
		void ResetSelectedMenu()
		{
			selectedMenuNumber										 = 0;

			foreach (KeyValuePair<string, UISprite> pair in menuSpriteTable)
			{
				pair.Value.color									 = Color.white;
			}
		}

		/// <summary>
		/// Resets the resule label.
		/// </summary>
		void ResetResuleLabel()
		{
			foreach (KeyValuePair<string, UILabel> pair in resultLabelTable)
			{
				pair.Value.text										 = string.Empty;
			}
		}

		/// <summary>
		/// コールバック： 選択されたとき
		/// </summary>
		/// <param name="obj">Object.</param>
		public void OnSelectedMenu(GameObject obj)
		{
			// "Select2" gives "2". The pick is ignored if a choice already exists or the countdown
			// is not running.
			string					menuNumberStr			 = obj.name.Replace(QTE_MENU_PREFIX, string.Empty);
			int						menuNumber				 = 0;

			if (selectedMenuNumber != 0)
			{
				return;
			}
			if (qteTime <= 0.0f)
			{
				return;
			}

			if (int.TryParse(menuNumberStr, out menuNumber) == true)
			{
				selectedMenuNumber							 = menuNumber;
				// Written to the local player's status so ShowResult can read it from the player
				// list.
				myselfData.battleStatus.SelectedQteNumber	 = selectedMenuNumber;

				if (menuSpriteTable.ContainsKey(menuNumberStr) == true)
				{
					menuSpriteTable[menuNumberStr].color	 = QTE_SELECT_COLOR;
				}
			}
		}

		private void OnUpdtePanelValue(float val)
		{
			if (rootPanel != null)
			{
				rootPanel.alpha			 = val;
			}
		}

		private void OnCompleteOpenValue()
		{
			if (rootPanel != null)
			{
				rootPanel.alpha			 = 1.0f;
			}

			// Starts the countdown at QTE_WAIT_SECONDS + 1, which is 4.
			qteTime						 = QTE_WAIT_SECONDS + 1.0f;
		}

		private void OnCompleteCloseValue()
		{
			if (rootPanel != null)
			{
				rootPanel.alpha			 = 0.0f;
			}

			// Deactivating here runs after the fade-out, and the close callback passed to
			// ShowResult fires afterwards.
			gameObject.SetActive(false);

			if (callbackClosed != null)
			{
				callbackClosed();
			}
		}
	}
}
