using UnityEngine;
using System;
using System.Collections.Generic;
using Torteza.Net;


namespace Belredor
{
	/// <summary>
	/// ゲーム共通API提供クラス
	/// </summary>
	public class GameApi
	{
		#region Private Methods
		
		/// <summary>
		/// The sending API controller.
		/// </summary>
		private class ApiProcess
		{

			/// <summary>
			/// The API.
			/// </summary>
			private ApiConnect api;

			/// <summary>
			/// The callback finish.
			/// </summary>
			private Action<bool, string> callbackFinish;

			/// <summary>
			/// Initializes a new instance of the <see cref="ApiProcess"/> class.
			/// api：送信ApiClass
			/// callback：完了後を処理するコールバック
			/// </summary>
			/// <param name="_api">API.</param>
			/// <param name="callback">Callback.</param>
			public ApiProcess(ApiConnect _api, Action<bool, string> callback)
			{
				this.api = _api;
				this.callbackFinish = callback;
				// The request starts as soon as the object is built, before it is added to the
				// process list.
				this.api.Start(true, true);
			}

			/// <summary>
			/// 処理
			/// </summary>
			public bool Execute()
			{
				this.api.Process();
				if (this.api.IsDone)
				{
					bool isSuccess = false;
					string resStr = string.Empty;
					// Only STATE_SUCCESS counts as success; any other finished state reports false
					// with an empty string.
					if (this.api.State == ApiConnect.STATE_SUCCESS)
					{
						resStr = this.api.ResponseJson;
						isSuccess = true;
					}
					
					if (this.callbackFinish != null)
					{
						this.callbackFinish(isSuccess, resStr);
						// The callback is cleared after it is called, so it runs at most once even
						// if Execute is called again.
						this.callbackFinish = null;
					}

					// 送信完了
					return true;
				}

				// 処理中.
				return false;
			}
		}
		
		/// <summary>
		/// 処理中かどうか
		/// </summary>
		private static bool isPlaying = false;
		/// <summary>
		/// The process list.
		/// </summary>
		private static List<ApiProcess> processList = new List<ApiProcess>();
		/// <summary>
		/// The remove list.
		/// </summary>
		private static List<ApiProcess> removeList = new List<ApiProcess>();
		
		#endregion
		
		#region Static Methods
		
		/// <summary>
		/// Completed items go into a separate list first because processList cannot be changed
		/// while foreach runs over it.
		/// </summary>
		private static bool Update()
		{
			// 削除リストを初期化
			removeList.Clear();

			// 処理
			foreach (var p in processList.ToArray())
			{
				bool isCompleted = p.Execute();
				if (isCompleted)
				{
					// 削除リストへ追加
					removeList.Add(p);
				}
			}

			// 削除
			foreach (var p in removeList)
			{
				processList.Remove(p);
			}

			// すべての処理が終わっているので、すべて削除された
			if (processList.Count == 0)
			{
				// Returning true once the list is empty removes this from Main's processes;
				// isPlaying is reset so the next Start registers it again.
				isPlaying = false;
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// 動作管理に渡した後、Update関数を毎フレーム呼び出してください。
		///         完了後 callbackFinish|ApiDataInterface| 応答（認証済みオブジェクト）
		/// </summary>
		/// <param name="con">Con.</param>
		/// <param name="callbackFinish">Callback finish.</param>
		private static void Start(ApiConnect con, Action<bool, string> callbackFinish = null)
		{
			// 送信Apiコントローラーを生成.
			ApiProcess addApi = new ApiProcess(con, callbackFinish);

			// 管理リストに追加する.
			processList.Add(addApi);

			// 処理がなければ処理を追加する.
			if (!isPlaying)
			{
				// Registers only if nothing is running; isPlaying prevents Update from being
				// registered twice.
				Main.RegistProceses(Update);
				isPlaying = true;
			}
		}
		
		#endregion
	}
}
