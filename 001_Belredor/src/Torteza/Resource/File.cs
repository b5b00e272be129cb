/*
 * Wraps System.IO file access so that read and write failures come back as null or false instead
 * of exceptions, and adds asynchronous load and save. LoadAsync and SaveAsync run the synchronous
 * Load and Save through delegate BeginInvoke and return a status object shared with the completion
 * callback. That callback stores the data and error flag and sets IsDone last, so a caller polling
 * IsDone finds the result already in place.
 */
using System;
using System.IO;
using UnityEngine;

namespace Torteza.Resource
{
	public class File
	{
		/// <summary>
		/// Status object shared by the caller and the completion callback; its protected internal
		/// fields are written only by the async helper classes below.
		/// </summary>
		private class FileAsyncAccessObject : IFileAsyncAccess
		{
			protected internal bool _IsDone = false;
			protected internal byte[] _Data;
			protected internal bool _IsError = false;

			public bool IsDone
			{
				get
				{
					return this._IsDone;
				}
			}

			public bool IsError
			{
				get
				{
					return this._IsError;
				}
			}

			public byte[] Bytes
			{
				get
				{
					return this._Data;
				}
			}
		}

		public interface IFileAsyncAccess
		{
			bool IsDone { get; }

			bool IsError { get; }

			byte[] Bytes { get; }

		}

		public File()
		{
		}

		public static byte[] Load(string filename)
		{
			return File.Load(filename, 0, 0);
		}

		public static byte[] Load(string filename, int offset, int count)
		{
			byte[] buffer = null;
			int loadSize = count;
			try
			{
				using (FileStream fs = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read))
				{
					// A count of zero or less reads the whole file, e.g. Load(name) on a 2048-byte
					// file allocates and fills 2048 bytes.
					if (count <= 0)
					{
						loadSize = ((int)fs.Length);
					}
					buffer = new byte[loadSize];
					int allSize = fs.Read(buffer, offset, loadSize);
					fs.Close();
				}
			}
			catch (System.Exception)
			{
				// Any failure while opening or reading, such as a missing file, yields null rather
				// than an exception.
				buffer = null;
			}
			return buffer;
		}

		public static bool TextSave(string filename, string data)
		{
			string filepath = filename;
			// Missing parent folders are created first, so a new nested path can be written.
			string directoryPath = Path.GetDirectoryName(filepath);
			if (!Directory.Exists(directoryPath))
			{
				Directory.CreateDirectory(directoryPath);
			}
			bool ret = true;
			try
			{
				TextWriter tw = System.IO.File.CreateText(filename);

				//TextWriterに文字列を書き込む
				tw.Write(data);

				//TextWriterを閉じる
				tw.Close();
			}
			catch (Exception)
			{
				// A failure while writing reports false instead of throwing.
				ret = false;
			}
			return ret;
		}
		public static bool Save(string filename, byte[] data)
		{
			string filepath = filename;
			string directoryPath = Path.GetDirectoryName(filepath);
			if (!Directory.Exists(directoryPath))
			{
				Directory.CreateDirectory(directoryPath);
			}
			bool ret = true;

            // FileMode.Create replaces any existing file, truncating it.
            using (var fs = System.IO.File.Open(filename, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    fs.Write(data, 0, data.Length);
                    fs.Close();
                }
                catch (Exception)
                {
                    ret = false;
                }
                finally
                {
                    // 確実にファイルを閉じておく
                    fs.Close();
                }
            }
            return ret;
		}
		public static void Delete(string name)
		{
			System.IO.File.Delete(name);
		}
		public static IFileAsyncAccess LoadAsync(string name)
		{
			return new FileAsyncLoad(name).AsyncObject;
		}
		private sealed class FileAsyncLoad
		{
			public FileAsyncLoad(string filename)
			{
				// BeginInvoke runs Load on a worker thread and passes the delegate as state so
				// that LoadEnd can call EndInvoke on it.
				Func<string, byte[]> func = Load;
				this.AsyncObject = new FileAsyncAccessObject();
				func.BeginInvoke(filename, LoadEnd, func);
			}
			public FileAsyncAccessObject AsyncObject { get; set; }
			private byte[] Load(string filename)
			{
				return Torteza.Resource.File.Load(filename, 0, 0);
			}
			private void LoadEnd(IAsyncResult ar)
			{
				Func<string, byte[]> func = ar.AsyncState as Func<string, byte[]>;
				byte[] data = func.EndInvoke(ar);
				// The data is stored before _IsDone is set, so a caller that sees IsDone true also
				// sees the bytes; null data, meaning Load failed, is flagged as an error.
				this.AsyncObject._Data = data;
				if (data == null)
				{
					this.AsyncObject._IsError = true;
				}
				this.AsyncObject._IsDone = true;
			}
		}
		public static IFileAsyncAccess SaveAsync(string name, byte[] data)
		{
			return new FileAsyncSave(name, data).AsyncObject;
		}
		private sealed class FileAsyncSave
		{
			public FileAsyncSave(string filename, byte[] data)
			{
				Func<string, byte[], bool> func = Save;
				this.AsyncObject = new FileAsyncAccessObject();
				func.BeginInvoke(filename, data, SaveEnd, func);
			}
			public FileAsyncAccessObject AsyncObject { get; set; }
			private bool Save(string filename, byte[] data)
			{
				return Torteza.Resource.File.Save(filename, data);
			}
			private void SaveEnd(IAsyncResult ar)
			{
				Func<string, byte[], bool> func = ar.AsyncState as Func<string, byte[], bool>;
				bool ret;
				// An exception from the save is turned into the error flag rather than escaping
				// the callback.
				try
				{
					ret = func.EndInvoke(ar);
				}
				catch (Exception)
				{
					ret = false;
				}
				if (ret == false)
				{
					this.AsyncObject._IsError = true;
				}
				this.AsyncObject._IsDone = true;
			}
		}
	}
}
