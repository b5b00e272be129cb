/*
 * Queues HTTP requests made through Unity's WWW and runs them a few at a time from a callback that
 * Init registers with Main. Each Request builds an HttpThread and queues it. Http.Process moves
 * queued entries into the active list up to ParallelNum, staggers their starts and calls each
 * entry's Process until Run reports completion. Run starts the WWW and watches for stalled
 * progress. It retries on failure or timeout using the RetryInfo of the mode captured when the
 * request was made, and it fills an HttpData that callers poll or receive through callbacks. A
 * timeout with no retries left switches the shared mode to Long, and a fast success switches it
 * back to Normal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;
using Ionic.Zip;

namespace Torteza.Net
{
	public class Http
	{
		/// <summary>
		/// Normal and Long are used as indexes into retryInfos, so their order must match that
		/// array.
		/// </summary>
		public enum RetryMode
		{
			Normal,
			Long,
			Max
		}
		/// <summary>
		/// Shared by all requests. Each request copies it when it is created, so a change affects
		/// only requests made later.
		/// </summary>
		static private RetryMode currentRetryMode = RetryMode.Normal;

		/// <summary>
		/// Timing for one mode, in seconds. GetTimeOutSeconds, GetWaitSeconds and GetRetryMax show
		/// how the fields combine with the retry count.
		/// </summary>
		private class RetryInfo
		{
			public int TimeOutSecond;
			public int RetryWaitSecond;
			public int RetryTimeOutAddSecond;
			public int RetryMax;
			public bool IsMultRetryCount;		//リトライするたびに待ち時間などを＊リトライ回数を計算するか（しない場合は、常に最初の値を利用します）
			public RetryInfo(int _timeOutSecond, int _retryWaitSecond, int _retryAddSecond, int _retryMax, bool _isMultRetryCount)
			{
				TimeOutSecond = _timeOutSecond;
				RetryWaitSecond = _retryWaitSecond;
				RetryTimeOutAddSecond = _retryAddSecond;
				RetryMax = _retryMax;
				IsMultRetryCount = _isMultRetryCount; 
			}
		}
		/// <summary>
		/// With Normal, an attempt times out after 10 s of stalled progress and one retry follows 5
		/// s later. With Long, the first attempt gets 15 s, the retry waits 5*(0+1)=5 s and then
		/// gets 15+10*1=25 s.
		/// </summary>
		static private RetryInfo[] retryInfos =
		{
			new RetryInfo(10, 5, 0, 1, false),	// Normal
			new RetryInfo(15, 5, 10, 1, true),	// Long
		};

		/// <summary>
		/// Gap between the starts of requests that join the active list in the same Process call.
		/// Three of them start after 0, 0.3 and 0.6 s.
		/// </summary>
		static private float WAIT_START_SECONDS = 0.3f;

		static List<HttpThread> HttpThreadList = new List<HttpThread>();

		static public void SetCurrentRetryMode(RetryMode mode)
		{
			currentRetryMode = mode;
			WebViewObject.SetRetryMode((int)currentRetryMode);
		}

		static public RetryMode GetCurrentRetryMode()
		{
			return currentRetryMode;
		}

		static object QueueLockObj = new object();
		static Queue<HttpThread> HttpThreadQueue = new Queue<HttpThread>();
		/// <summary>
		/// How many requests may be active at once. A change made with SetParallelCount takes
		/// effect at the next Process.
		/// </summary>
		static int ParallelNum = 1;

		public static float WaitSeconds = 0.0f;
		static bool isPlayingAllCancel = false;

		/// <summary>
		/// Registering Process with Main is what moves queued requests forward; Dispose removes it
		/// again.
		/// </summary>
		static public void Init()
		{
			Main.RegistProceses(Process);
		}

		static public void Dispose()
		{
			Main.DeleteProceses(Process);
		}

		static public void SetParallelCount(int count)
		{
			ParallelNum = count;
		}

		private static void AddThread(HttpThread _Thread)
		{
			HttpThreadQueue.Enqueue(_Thread);
		}

		/// <summary>
		/// Fills free active slots from the queue. For example, with ParallelNum 2, one active
		/// entry and three queued, one entry moves over. It then gives newly moved entries their
		/// start delays, advances every entry and drops those whose IsExit is set. Always returns
		/// false.
		/// </summary>
		public static bool Process()
		{
			if (HttpThreadList.Count < ParallelNum && HttpThreadQueue.Count > 0) {
				lock (QueueLockObj) {
					int addCount = Math.Min(ParallelNum - HttpThreadList.Count, HttpThreadQueue.Count);
					for (int i = 0; i < addCount; i++) {
						HttpThreadList.Add(HttpThreadQueue.Dequeue());
					}
				}
			}

			float nextDelaySeconds = 0;
			foreach (HttpThread ri in HttpThreadList) {
				if (ri.IsFirstProcess) {
					ri.DelaySeconds = nextDelaySeconds;
					nextDelaySeconds += WAIT_START_SECONDS;
				}
				ri.Process();
			}

			// Removal happens after the loop because a List cannot change while foreach enumerates
			// it. Finished entries and cancelled ones both leave here.
			HttpThreadList.RemoveAll((HttpThread _Thread) => {
				return _Thread.IsExit;
			});

			if (HttpThreadList.Count == 0) {
			};

			return false;
		}

		/// <summary>
		/// 特定のリクエストをキャンセルする
		/// </summary>
		/// <param name='data'>
		/// キャンセルするリクエストのデータ
		/// </param>
		static public void CancelRequest(IHttpData data)
		{
			// Matches by HttpData reference, since HttpData does not override Equals. An entry is
			// in either the queue or the list, and Cancel on an entry that has already exited does
			// nothing.
			foreach (HttpThread ri in HttpThreadQueue) {
				if (ri.Data.Equals(data)) {
					ri.Cancel();
					break;
				}
			}
			foreach (HttpThread ri in HttpThreadList) {
				if (ri.Data.Equals(data)) {
					ri.Cancel();
					break;
				}
			}
		}

		/// <summary>
		/// すべてのHTTPリクエストをキャンセルする
		/// </summary>
		static public void CancelAllRequest()
		{
			// Cancel calls ErrorCallback synchronously, so a callback that calls CancelAllRequest
			// again returns here instead of re-entering the loops. Cancelled entries stay in the
			// queue or list until Process removes them.
			if (isPlayingAllCancel) {
				return;
			}
			isPlayingAllCancel = true;

			foreach (HttpThread ri in HttpThreadQueue) {
				ri.Cancel();
			}
			foreach (HttpThread ri in HttpThreadList) {
				ri.Cancel();
			}
			isPlayingAllCancel = false;
		}

		static public IHttpData Request(string url)
		{
			// Resolves to the five-argument GET overload with no parameters and no callbacks.
			return Request(url, null, null, null, null);
		}

		static public IHttpData Request(string url, Dictionary<string, object> getParams)
		{
			// The public overload this reaches is POST with a null form, so it sends a POST with
			// an empty body and getParams in the query string.
			return Request(url, getParams, null, null, null, null, true);
		}

		/// <summary>
		/// リクエストの作成と追加を行う
		/// </summary>
		/// <param name='url'>
		/// Http URL
		/// </param>
		/// <param name='done'>
		/// 終了コールバック このHTTPDataを元に、WWWを取得できる 終了判定はDoneで行なうこと。
		/// </param>
		/// <param name='progress'>
		/// 進行随時コールバック このHTTPDataを元に、WWWを取得できる
		/// </param>
		/// <param name='error'>
		/// エラーコールバック このHTTPDataを元に、WWWを取得できる
		/// </param>
		static public IHttpData Request(string url, Action<IHttpData> done, Action<IHttpData> progress, Action<IHttpData> error)
		{
			// Also reaches the POST overload with both dictionaries null, so this request is a
			// POST with an empty form, not a GET.
			return Request(url, null, null, done, progress, error, true);
		}

		static public IHttpData Request(string url, Dictionary<string, object> getParams, Action<IHttpData> done, Action<IHttpData> progress, Action<IHttpData> error)
		{
			return Request(url, Methods.GET, getParams, null, done, progress, error, true);
		}

		static public IHttpData Request(string url, Dictionary<string, object> getParams, Dictionary<string, object> postParams)
		{
			return Request(url, Methods.POST, getParams, postParams, null, null, null, true);
		}

		static public IHttpData Request(string url, Dictionary<string, object> getParams, Dictionary<string, object> postParams, Action<IHttpData> done, Action<IHttpData> progress, Action<IHttpData> error, bool isAutoRetry=true)
		{
			return Request(url, Methods.POST, getParams, postParams, done, progress, error, isAutoRetry);
		}

		/// <summary>
		/// Query parameters are appended after '?', or after '&amp;' if the URL already has a '?':
		/// "a/b?x=1" with {y:2} becomes "a/b?x=1&amp;y=2". The retry mode is read once here and
		/// stays fixed for the life of the request. The returned HttpData is the object the
		/// callbacks receive and the key CancelRequest uses.
		/// </summary>
		private static IHttpData Request(string url, Methods method, Dictionary<string, object> getParams, Dictionary<string, object> postParams, Action<IHttpData> done, Action<IHttpData> progress, Action<IHttpData> error, bool isAutoRetry)
		{
			string getString = DictionaryToStringParam(getParams);
			if (getString.Length > 0) {
				if (url.IndexOf('?') >= 0) {
					url = url + '&' + getString;
				} else {
					url = url + '?' + getString;
				}
			}

			RetryMode mode = GetCurrentRetryMode();
			WWWForm form = DictionaryToWWWForm(postParams);
			HttpThread thread = new HttpThread(url, method, form, mode, isAutoRetry);
			thread.SetCallbacks(done, progress, error);
			thread.Start();
			return thread.Data;
		}

		/// <summary>
		/// Returns null when postParams is null, and Run then uses an empty WWWForm. Only int,
		/// string and byte[] values are added; any other value, including null, is skipped.
		/// </summary>
		private static WWWForm DictionaryToWWWForm(Dictionary<string, object> postParams)
		{
			WWWForm wwwForm = null;
			if (postParams != null) {
				wwwForm = new WWWForm();
				foreach (KeyValuePair<string, object> pair in postParams) {
					string key = pair.Key;
					if (pair.Value is int) {
						int i = (int)(pair.Value);
						wwwForm.AddField(key, i);
					} else if (pair.Value is string) {
						string s = pair.Value as string;
						wwwForm.AddField(key, s);
					} else if (pair.Value is byte[]) {
						byte[] data = pair.Value as byte[];
						wwwForm.AddBinaryData(key, data);
					} else {
						continue;
					}
				}
			}
			return wwwForm;
		}

		/// <summary>
		/// Joins int and string values as key=value pairs separated by '&amp;', in enumeration
		/// order and as they are. Other types and nulls are skipped, so {a:1, b:"x", c:2.5} gives
		/// "a=1&amp;b=x".
		/// </summary>
		private static string DictionaryToStringParam(Dictionary<string, object> getParams)
		{
			string result = string.Empty;

			if (getParams != null) {
				foreach (KeyValuePair<string, object> pair in getParams) {
					string key = pair.Key;
					string val = string.Empty;
					if (pair.Value is int) {
						val = ((int)(pair.Value)).ToString();
					} else if (pair.Value is string) {
						val = pair.Value as string;
					} else {
						continue;
					}
					if (result.Length > 0) {
						result += "&";
					}
					result = result + key + "=" + val;
				}
			}

			return result;
		}

		public enum Methods
		{
			GET,
			POST
		}

		/// <summary>
		/// Result that the HttpThread writes and the caller reads. done is set once the request has
		/// ended in any way, and errorString stays null until an error sets it.
		/// </summary>
		private class HttpData : IHttpData
		{
			internal bool done;
			internal int progress;
			internal HttpStatus status;
			internal byte[] bytes;
			internal string errorString;
			internal string url;
			internal string text;
			internal Texture2D image;

			public HttpData()
			{
				done = false;
				progress = 0;
				status = HttpStatus.NONE;
				bytes = null;
				text = string.Empty;
				url = string.Empty;
				image = null;
			}

			#region implemented abstract members of IHttpData
			public bool IsDone {
				get {
					return this.done;
				}
			}
			public int Progress {
				get {
					return this.progress;
				}
			}
			public HttpStatus Status {
				get {
					return this.status;
				}
			}
			public string ErrorString {
				get {
					return this.errorString;
				}
			}
			public byte[] Bytes {
				get {
					return this.bytes;
				}
			}
			public string Url {
				get {
					return this.url;
				}
			}
			public string Text {
				get {
					return this.text;
				}
			}
			public Texture2D Image {
				get {
					return this.image;
				}
				set {
					this.image = value;
				}
			}
			#endregion

		}


		/// <summary>
		/// One request together with its retry state, driven by Http.Process through Process and
		/// Run. www is non-null only while an attempt is in flight.
		/// </summary>
		private class HttpThread
		{
			internal HttpData Data;
			internal WWW www;
			internal string Url;
			internal WWWForm Form;
			internal Hashtable header;
			internal Thread Thread;
			private int MaxRetryCount;
			private int NowRetryCount;
			/// <summary>
			/// timeOutTime moves forward whenever progress rises. retryStartTime holds back the
			/// next attempt, and wwwStartTime marks when the current attempt began.
			/// </summary>
			private DateTime timeOutTime = DateTime.MaxValue;
			private DateTime retryStartTime = DateTime.MinValue;
			private DateTime wwwStartTime = DateTime.MaxValue;
			private Action<IHttpData> DoneCallback;
			private Action<IHttpData> ProgressCallback;
			private Action<IHttpData> ErrorCallback;
			private int beforeProgress;
			private RetryMode ThreadRetryMode;
			private Methods Method;

			public HttpThread(string url, Methods method, RetryMode mode) : this(url, method, null, mode, true) {}

			/// <summary>
			/// With isAutoRetry false, MaxRetryCount is 0, so the first failure or stall is final.
			/// Otherwise the mode's RetryMax allows one retry, since RetryMax is 1 for both modes.
			/// </summary>
			public HttpThread(string url, Methods method, WWWForm form, RetryMode mode, bool isAutoRetry)
			{
				IsExit = false;
				Data = new HttpData();
				Url = url;
				Form = form;
				Method = method;
				ThreadRetryMode = mode;
				NowRetryCount = 0;
				if(isAutoRetry) {
					MaxRetryCount = GetRetryMax();
				}else {
					MaxRetryCount = 0;
				}
				
			}

			/// <summary>
			/// Stays true until the first Process call, so Http.Process assigns a start delay only
			/// once.
			/// </summary>
			public bool IsFirstProcess = true;
			public bool IsExit {
				get;
				set;
			}

			private float _DelaySeconds;
			public float DelaySeconds {
				get {
					return _DelaySeconds;
				}
				// Setting the delay fixes startTime relative to the current time. Before any delay
				// is set, startTime is MinValue and Process runs the entry at once.
				set {
					_DelaySeconds = value;
					startTime = DateTime.Now.AddSeconds(_DelaySeconds);
				}
			}
			private DateTime startTime = DateTime.MinValue;

			public void SetCallbacks(Action<IHttpData> done, Action<IHttpData> progress, Action<IHttpData> error)
			{
				DoneCallback = done;
				ProgressCallback = progress;
				ErrorCallback = error;
			}

			internal void Start()
			{
				Http.AddThread(this);
			}

			/// <summary>
			/// Waits until startTime, then calls Run unless the entry was cancelled. When Run
			/// reports completion, the entry is marked exited and Http.Process removes it.
			/// </summary>
			internal void Process()
			{
				if (IsFirstProcess) {
					IsFirstProcess = false;
				}
				if (DateTime.Now < startTime) {
					return;
				}

				if (!IsExit && Run()){
					IsExit = true;
					www = null;
				}
			}

			/// <summary>
			/// Disposes any WWW in flight and reports ERROR_ROUTE through ErrorCallback. The IsExit
			/// check makes a second Cancel, or a Cancel after completion, do nothing.
			/// </summary>
			internal void Cancel()
			{
				if (!IsExit) {
					IsExit = true;
					if (www != null) {
						www.Dispose();
					}
					www = null;

					Data.status = HttpStatus.ERROR_ROUTE;
					Data.done = true;
					if (ErrorCallback != null) {
						ErrorCallback(Data);
					}
				}
			}

			//通信終了検出されて、Textが存在していたとしてもDispose次第で分らなくなる。ファイル系かどうか・・・
			private bool IsFileDataUrl() {
				// Responses for these URLs keep only Bytes, and Text stays empty.
				if (!String.IsNullOrEmpty(Url)) {
					if (Url.EndsWith(AppConfig.AssetBundleExtension) || Url.EndsWith(".zip") ) {
						return true;
					}
				}
				return false;
			}

			string mLastHttpProgressString = string.Empty;
			int mLastHttpProgressStringCount = 0;

			/// <summary>
			/// Returns true only once the request has ended in success, error or a final timeout.
			/// Each call handles one of three states: no WWW yet, a finished WWW, or a WWW still in
			/// progress.
			/// </summary>
			internal bool Run()
			{
				bool res = false;
				DateTime nowTime = DateTime.Now;

				if (www == null) {
					// Before a retry, waits until retryStartTime. The first attempt starts as soon
					// as Process lets it run.
					if (NowRetryCount >= 1 && nowTime < retryStartTime) {
						return false;
					}

					try {
						WWWForm form = Form;
						if (form == null) {
							form = new WWWForm();
						}

						Dictionary<string, string> headerss = new Dictionary<string, string>();
						foreach (KeyValuePair<string,string> pair in form.headers) {
							headerss.Add(System.Convert.ToString(pair.Key), System.Convert.ToString(pair.Value));
						}
						
						// GET ignores the form. POST sends form.data with the form's own headers,
						// copied into the string dictionary that WWW takes.
						www = (Method == Methods.GET) ? new WWW(Url) : new WWW(Url, form.data , headerss);
						Data.url = Url;
						wwwStartTime = nowTime;
						int secondInt = GetTimeOutSeconds();
						timeOutTime = nowTime.AddSeconds(secondInt);
						beforeProgress = 0;
						Data.progress = 0;
						Data.status = HttpStatus.COMMUNICATING;
					} catch(Exception e) {
						Data.status = HttpStatus.ERROR_APP;
						Data.errorString = e.ToString();
						Data.done = true;
						res = true;
						if (ErrorCallback != null) {
							ErrorCallback(Data);
						}
					} finally {
					}
				}
				else if (www.isDone) {
					HttpStatus status;
					string errorString = string.Empty;
					bool isNeedRetry = false;

					if (!String.IsNullOrEmpty(www.error)) {
						status = HttpStatus.ERROR_SERVER;
						errorString = www.error;
						// Errors mentioning 404 or FileNotFoundException are final. Any other
						// error text is retried while attempts remain.
						if(www.error.IndexOf("404") != -1 || www.error.IndexOf("FileNotFoundException") != -1)
						{
							isNeedRetry = false;
						}
						else
						{
							isNeedRetry = true;
						}
					}
					else if(www.bytes.Length == 0) {
						// An empty body with no error counts as ERROR_ROUTE and is retried.
						status = HttpStatus.ERROR_ROUTE;
						errorString = www.error;
						isNeedRetry = true;
					}
					else {
						status = HttpStatus.OK;
					}

					// When a retry is scheduled, www becomes null, so the result block below is
					// skipped and the next Run starts a new attempt after the wait. GetWaitSeconds
					// is read before NowRetryCount is raised.
					if (isNeedRetry && (MaxRetryCount > NowRetryCount)) {
						// リトライ設定
						www.Dispose();
						www = null;
						//レスポンスデータが無いなどの場合も、リトライすることにした。
						int secondInt = GetWaitSeconds();
						retryStartTime = nowTime.AddSeconds(secondInt);
						NowRetryCount++;
					}

					// Reached only when the attempt is final: a success, an error that is not
					// retried, or a retryable error with no attempts left.
					if (www != null) {
						Data.progress = 100;
						Data.status = status;
						Data.errorString = errorString;
						if (Data.status == HttpStatus.OK) {
							if (!IsFileDataUrl() && !string.IsNullOrEmpty(www.text) && www.text.Length > 0) {
								Data.text = string.Copy(www.text);
							}
							// Copied into a new array, so Data still holds the bytes after www is
							// disposed below.
							if (www.bytes != null && www.bytes.Length > 0) {
								Data.bytes = new byte[www.bytes.Length];
								Array.Copy(www.bytes, Data.bytes, www.bytes.Length);
							}
							// www.texture makes a new texture on each read, and a placeholder for an answer that is no image.
							Texture2D texture = new Texture2D(2, 2);
							// Data.image is set only when the bytes decode as an image; otherwise
							// the texture is destroyed.
							if (texture.LoadImage(www.bytes)) {
								Data.image = texture;
							} else {
								UnityEngine.Object.Destroy(texture);
							}
						}
						Data.done = true;
						res = true;

						if (status == HttpStatus.OK) {

							// A success that took less than Normal's 10 s timeout, measured from
							// the start of this attempt, returns the shared mode to Normal for
							// later requests.
							if (Http.GetCurrentRetryMode() != Http.RetryMode.Normal)
							{
								//最長なら、通常に戻す
								TimeSpan span = nowTime.Subtract(wwwStartTime);
								if (span.TotalSeconds < Http.retryInfos[(int)RetryMode.Normal].TimeOutSecond) {
									Http.SetCurrentRetryMode(RetryMode.Normal);
								}
							}

							if (DoneCallback != null) {
								DoneCallback(Data);
							}
						}else{
							if (ErrorCallback != null) {
								ErrorCallback(Data);
							}
						}
						
						// www is disposed only after the callbacks have run.
						www.Dispose();
						www = null;
					}
				}
				else {
					// 作業中

					// 進行中
					Data.progress = (int)(www.progress * 100 + 0.1f);
					string str = Url;
					if(!mLastHttpProgressString.Equals(str) || mLastHttpProgressStringCount >= 20) {
						//ログに最大20回までしかださないようにするための制御
						mLastHttpProgressString = str;
						mLastHttpProgressStringCount = 1;
					} else {
						mLastHttpProgressStringCount ++;
					}

					if (ProgressCallback != null) {
						ProgressCallback(Data);
					}

					// タイムアウト判定
					if (Data.progress > beforeProgress) {
						// 進行中
						int secondInt = GetTimeOutSeconds();
						// Any rise in progress restarts the timeout, so the limit applies to
						// stalls and not to total time. With Normal, a download whose percentage
						// rises at least once every 10 s never times out.
						timeOutTime = nowTime.AddSeconds(secondInt);
						beforeProgress = Data.progress;
					}else {
						// A stall past timeOutTime is retried like an error while attempts remain,
						// and unused assets are unloaded first. Otherwise the request ends with
						// ERROR_TIME_OUT.
						if (nowTime > timeOutTime) {
							if ((MaxRetryCount > NowRetryCount)) {
								// リトライ設定
								www.Dispose();
								www = null;
								//レスポンスデータが無いなどの場合も、リトライすることにした。
								int secondInt = GetWaitSeconds();
								retryStartTime = nowTime.AddSeconds(secondInt);
								NowRetryCount++;

								Resources.UnloadUnusedAssets();
								
							} else {
								// タイムアウトで、再リトライが出来ないのは、ネットワーク状態がよくない時なのでリトライモードを変更する
								Data.status = HttpStatus.ERROR_TIME_OUT;
								Data.done = true;
								res = true;
								if (ErrorCallback != null) {
									ErrorCallback(Data);
								}

								// Only later requests use Long, since each request copied its mode
								// when it was created.
								Http.SetCurrentRetryMode(RetryMode.Long);
							}
						}
					}
				}

				return res;
			}
			
			
			/// <summary>
			/// Normal always gives 10. Long gives 15 plus 10 for each retry already made, so 15 and
			/// then 25. The initial 10 is overwritten in both branches.
			/// </summary>
			private int GetTimeOutSeconds() {

				int ret = 10;	// 成り立たない狭いとき
				RetryInfo ri = Http.retryInfos[(int)ThreadRetryMode];

				if (ri.IsMultRetryCount) {
					ret = ri.TimeOutSecond + (ri.RetryTimeOutAddSecond * NowRetryCount);
				}
				else {
					ret = ri.TimeOutSecond;
				}
				return ret;
			}
			
			/// <summary>
			/// Called before NowRetryCount is raised, so Long waits 5*(0+1)=5 s before its first
			/// retry. Normal always waits 5.
			/// </summary>
			private int GetWaitSeconds() {

				int ret = 10;	// 成り立たない狭いとき
				RetryInfo ri = Http.retryInfos[(int)ThreadRetryMode];
				
				if (ri.IsMultRetryCount) {
					ret = ri.RetryWaitSecond * (NowRetryCount + 1);
				}
				else {
					ret = ri.RetryWaitSecond;
				}
				return ret;
			}

			private int GetRetryMax() {
				int ret = Http.retryInfos[(int)ThreadRetryMode].RetryMax;

				return ret;
			}
		}
	}
}
