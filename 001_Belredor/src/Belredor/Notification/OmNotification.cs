/*
 * Schedules or cancels device local notifications from a dictionary whose values are per-notice
 * dictionaries. Each entry is handled inside its own try block, so a failure in one entry does not
 * stop the loop over the rest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using System;


namespace Belredor.Notification
{

	/// <summary>
	/// ローカル通知の呼び出し用クラス
	/// </summary>
	public class OmNotification
	{

		/// <summary>
		/// ローカルノーティフィケーションの解析、実行
		/// </summary>
		/// <param name="noticeDic">Notice dic.</param>
		public static void ParseNotice(IDictionary noticeDic)
		{
			if (noticeDic == null) return;

			foreach (string key in noticeDic.Keys)
			{
				var noticeObject = noticeDic[key] as IDictionary;
				if (noticeObject != null)
				{
					string localId = JsonAccessor.TryGetValueJ(noticeObject, "id", string.Empty);

					// cancel defaults to 1 when the key is absent, so an entry is cancelled unless
					// it carries a cancel of 0 or less.
					var id_cancel = JsonAccessor.TryGetValueJ(noticeObject, "cancel", 1);
					string id_execute_at_str = JsonAccessor.TryGetValueJ(noticeObject, "execute_at", string.Empty);
					string id_message = JsonAccessor.TryGetValueJ(noticeObject, "messege", string.Empty);

					if (string.IsNullOrEmpty(localId)) continue;

					try
					{
						if (id_cancel > 0)
						{
							AppLocalNotification.Cancel(localId);
						}
						else
						{
							// An entry that is not cancelled but lacks either a time or a message
							// does nothing.
							if (!string.IsNullOrEmpty(id_execute_at_str) &&
							    !string.IsNullOrEmpty(id_message))
							{
								// The text must match this pattern exactly. A null provider means
								// the current culture, and a mismatch throws FormatException,
								// which the empty catch swallows so that entry is skipped.
								DateTime fireTime = DateTime.ParseExact(
									id_execute_at_str, 
									"yyyy-MM-dd HH:mm:ss", 
									null);
								
								AppLocalNotification.Notify(localId, fireTime, id_message);
							}
						}
					}
					catch
					{
					}
				}
			}
		}
	}
}
