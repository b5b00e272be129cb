/*
 * Serializes values into a fixed byte buffer through one cursor, point, and persists the buffer
 * with a trailing checksum. Push methods write big-endian values at point while state is READY.
 * save or saveoverwrite then appends an 8-byte CRC32 of the bytes before point, writes everything
 * up to point to strageName, and switches state to STORE. load reads the whole file into buff,
 * checks that trailing CRC, sets STORE and rewinds point, so pop methods read the values back in
 * the order they were pushed. An overflow or a failed read or write moves state to a negative
 * code, which blocks later pushes and pops.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Torteza.Utility
{
	public class Storage
	{
		/// <summary>
		/// 1024 * 1024 * 1 = 1,048,576 bytes. The buffer never grows, so all pushed data plus the
		/// 8-byte checksum must fit in it.
		/// </summary>
		public const int WLSTRAGE_DEFAULT_BUFFER_SIZE 		= (1024*1024 * 1);
		/// <summary>
		/// save and saveoverwrite take the directory from the text before the last '/', so the name
		/// they use must contain one. With this bare default, Substring receives -1 and throws, and
		/// the state becomes WLSTRAGE_STATE_ERROR_SAVE.
		/// </summary>
		public const string WLSTRAGE_DEFAULT_STRAGE_NAME 	= "saveData.bin";
		/// <summary>
		/// This byte is written after each pushed string. popString stops at the first 0x00, so a
		/// string that contains U+0000 comes back cut short.
		/// </summary>
		public const byte WLSTRAGE_STRING_ENDCODE 			= 0x00;
		
		// 状態
		public const int WLSTRAGE_STATE_ERROR 				= -1;
		/// <summary>
		/// No method here leaves a negative state except setBuff, which moves to STORE; push needs
		/// READY and pop needs STORE, so an error blocks both.
		/// </summary>
		public const int WLSTRAGE_STATE_ERROR_LOAD 			= -2;
		public const int WLSTRAGE_STATE_ERROR_CRC 			= -3;
		public const int WLSTRAGE_STATE_ERROR_SAVE 			= -4;
		public const int WLSTRAGE_STATE_NONE 				= 0;
		public const int WLSTRAGE_STATE_READY 				= 1;
		public const int WLSTRAGE_STATE_STORE 				= 2;

		// point of save allocator
		private byte[] buff;
		private int point;
		private string strageName;
		private int state;
		private CRC32 crc;

		/**
		 * Default constructor
		 */
		public Storage()
		{
			crc = new CRC32();
			buffInit(WLSTRAGE_DEFAULT_BUFFER_SIZE);
			setStrageName(WLSTRAGE_DEFAULT_STRAGE_NAME);
		}
		public Storage(int buffSize)
		{
			crc = new CRC32();
			buffInit(buffSize);
			setStrageName(WLSTRAGE_DEFAULT_STRAGE_NAME);
		}
		private void buffInit(int buffSize)
		{
			buff = null;
			buff = new byte[buffSize];
			state = WLSTRAGE_STATE_READY;
			point = 0;
		}
		public void release()
		{
			buff = null;
			point = 0;
			state = WLSTRAGE_STATE_NONE;
			// Once state is NONE, save and load return false before they touch crc. Only setBuff
			// gives the object a usable buffer again.
			crc = null;
		}
		public void init()
		{
			setStrageName(WLSTRAGE_DEFAULT_STRAGE_NAME);
		}
		public void init(string strName)
		{
			setStrageName(strName);
		}
		private void setStrageName(string strName)
		{
			strageName = strName;
		}

		public void checkState(int id)
		{
		}

		/**
		 * getState
		 * @return torteza state
		 */
		public int getState()
		{
			return state;
		}

		public byte[] getBuff()
		{
			// Returns the internal array itself at its full capacity, and only bytes before point
			// were written. After load it holds the whole file, checksum included.
			return buff;
		}
		public void setBuff(byte[] temp)
		{
			// Copies the caller's bytes and sets STORE with point at 0, so values can be popped at
			// once. No checksum is checked or stripped, and later pushes are refused.
			buff = new byte[temp.Length];
			temp.CopyTo(buff, 0);
			state = WLSTRAGE_STATE_STORE;
			point = 0;
		}
		/**
		 * Save
		 * @throw 
		 */
		public bool save()
		{
			bool ret = false;

			if(state != WLSTRAGE_STATE_READY)
			{
				return ret;
			}
			try
			{
				crc.Initialize();
				// The checksum covers bytes 0 to point-1 and is appended as 8 big-endian bytes;
				// for example, 12 pushed bytes give a 20-byte file.
				crc.Update(buff, 0, point);
				long ccrc = crc.GetValue();
				pushLong(ccrc);
				if(state != WLSTRAGE_STATE_READY)
				{
					return ret;
				}
				
				string strPath = strageName;
				strPath = strPath.Substring(0, strPath.LastIndexOf("/"));
				if(!Directory.Exists(strPath))
				{
					Directory.CreateDirectory(strPath);
				}
				// Returns false and leaves state at READY, but the checksum bytes stay pushed and
				// are counted in point.
				if(File.Exists(strageName))
				{
					return false;
				}
				using (BinaryWriter b = new BinaryWriter(File.Open(strageName, FileMode.Create)))
				{
					b.Write(buff, 0, point);
				}
				state = WLSTRAGE_STATE_STORE;
				ret =  true;
			}
			catch(Exception i) 
			{
				state = WLSTRAGE_STATE_ERROR_SAVE;
			}
			return ret;
		}
		/// <summary>
		/// Follows the same steps as save but has no existence check, so FileMode.Create truncates
		/// an existing file.
		/// </summary>
		public bool saveoverwrite()
		{
			bool ret = false;

			if(state != WLSTRAGE_STATE_READY)
			{
				return ret;
			}
			try
			{
				crc.Initialize();
				crc.Update(buff, 0, point);
				long ccrc = crc.GetValue();
				pushLong(ccrc);
				if(state != WLSTRAGE_STATE_READY)
				{
					return ret;
				}

				string strPath = strageName;
				strPath = strPath.Substring(0, strPath.LastIndexOf("/"));
				if(!Directory.Exists(strPath))
				{
					Directory.CreateDirectory(strPath);
				}
				using (BinaryWriter b = new BinaryWriter(File.Open(strageName, FileMode.Create)))
				{
					b.Write(buff, 0, point);
				}
				state = WLSTRAGE_STATE_STORE;
				ret =  true;
			}
			catch(Exception i) 
			{
				state = WLSTRAGE_STATE_ERROR_SAVE;
			}
			return ret;
		}

		/**
		 * load
		 */
		public bool load()
		{
			bool ret = false;
			// Requires READY, so load works only on a freshly constructed object, not after a save
			// or another load.
			if(state != WLSTRAGE_STATE_READY)
			{
				return ret;
			}
			try
			{
				int len = 0;
				buff = File.ReadAllBytes(strageName);
				
				len = buff.Length;
				state=WLSTRAGE_STATE_STORE;
				// STORE is set first so that popLong is allowed. With point at len-8, the CRC
				// covers the payload and popLong reads the last 8 bytes; for example, a 20-byte
				// file gets its CRC over bytes 0–11 and its stored value from bytes 12–19.
				point=len-8;
				crc.Initialize();
				crc.Update(buff, 0, point);
				long ccrc = popLong();
				point = 0;
				if(ccrc != crc.GetValue())
				{
					state = WLSTRAGE_STATE_ERROR_CRC;
				}
				else
				{
					ret=true;
				}
				point=0;
			}
			catch(Exception i) 
			{
				state = WLSTRAGE_STATE_ERROR_LOAD;
				ret =  false;
			}
			return ret;
		}


		/**
		 * Check buffer flow on push/pop
		 */
		private bool checkBufferFlow(int ip)
		{
			bool ret = true;
			int predPoint = (point + ip);
			// An exact fit passes: point 1,048,572 plus 4 equals the length. This check runs
			// before the state check, so an overflow sets WLSTRAGE_STATE_ERROR even on a call that
			// the state would refuse.
			if(predPoint > buff.Length )
			{
				state = WLSTRAGE_STATE_ERROR;
				ret = false;

			}
			return ret;
		}
		/**
		 * check push param
		 */
		private bool checkPushParam()
		{
			bool ret = false;
			if(state == WLSTRAGE_STATE_READY)
			{
				ret = true;
			}
			return ret;
		}
		/**
		 * check pop param
		 */
		private bool checkPopParam()
		{
			bool ret = false;
			if(state == WLSTRAGE_STATE_STORE)
			{
				ret = true;
			}
			return ret;	
		}
		/**
		 * push の処理をまとめる
		 */
		public void pushLong(long prm)
		{
			// Like every push, a refused or overflowing write returns silently without moving
			// point, and only getState shows the failure. Bytes go most significant first:
			// 0x0102030405060708 is stored as 01 02 03 04 05 06 07 08.
			int addPoint = 8;
			if(checkBufferFlow(addPoint) != true)
			{
				return;
			}
			if(checkPushParam() != true)
			{
				return;
			}
			buff[point]		= (byte)((prm >> 56) & 0xff);
			buff[point+1]	= (byte)((prm >> 48) & 0xff);
			buff[point+2]	= (byte)((prm >> 40) & 0xff);
			buff[point+3]	= (byte)((prm >> 32) & 0xff);
			buff[point+4]	= (byte)((prm >> 24) & 0xff);
			buff[point+5]	= (byte)((prm >> 16) & 0xff);
			buff[point+6]	= (byte)((prm >> 8) & 0xff);
			buff[point+7]	= (byte)((prm >> 0) & 0xff);
			point += addPoint;
		}
		public void pushInt(int prm)
		{
			int addPoint = 4;
			if(checkBufferFlow(addPoint) != true)
			{
				return;
			}
			if(checkPushParam() != true)
			{
				return;
			}
			buff[point]		= (byte)((prm >> 24) & 0xff);
			buff[point+1]	= (byte)((prm >> 16) & 0xff);
			buff[point+2]	= (byte)((prm >> 8)  & 0xff);
			buff[point+3]	= (byte)((prm >> 0)  & 0xff);
			point += addPoint;
		}
		public void pushShort(short prm)
		{
			int addPoint = 2;
			if(checkBufferFlow(addPoint) != true)
			{
				return;
			}
			if(checkPushParam() != true)
			{
				return;
			}
			buff[point]		= (byte)((prm >> 8)  & 0xff);
			buff[point+1]	= (byte)((prm >> 0)  & 0xff);
			point += addPoint;
		}
		public void pushBoolean(bool prm)
		{
			byte tmp = 0;
			if(prm == true){tmp = 0x01;}
			pushByte(tmp);
		}
		public void pushByte(byte prm)
		{
			int addPoint = 1;
			if(checkBufferFlow(addPoint) != true)
			{
				return;
			}
			if(checkPushParam() != true)
			{
				return;
			}
			buff[point] = (byte)((prm >> 0) & 0xff);
			point += addPoint;
		}
		public void pushString(string str)
		{
			// No length prefix is written; a reader finds the end by the 0x00 that follows. If the
			// bytes overflow, state is already ERROR and the terminator step stops as well. If
			// only the terminator fails to fit, the bytes stay written without it.
			byte[] inStr = Encoding.UTF8.GetBytes(str);
			pushByteArray(inStr, inStr.Length);
			
			int addPoint = 1;
			if(checkBufferFlow(addPoint) != true)
			{
				return;
			}
			if(checkPushParam() != true)
			{
				return;
			}
			buff[point] = (WLSTRAGE_STRING_ENDCODE);
			point += addPoint;
		}
		public void pushByteArray(byte[] bAry)
		{
			pushByteArray(bAry, bAry.Length);
		}
		public void pushByteArray(byte[] bAry, int length)
		{
			// Writes the first length bytes with no length marker, so a reader must pass the same
			// length to popByteArray.
			int addPoint = length;
			if(checkBufferFlow(addPoint) != true)
			{
				return;
			}
			if(checkPushParam() != true)
			{
				return;
			}
			for(int i = 0; i < length; i++)
			{
					buff[point+i] = bAry[i];
			}
			point += addPoint;
		}
		/**
		 * pop 
		 */
		public long popLong()
		{
			long ret = 0;
			int addPoint = 8;
			if(checkBufferFlow(addPoint) != true)
			{
				return ret;
			}
			if(checkPopParam() != true)
			{
				return ret;
			}
			ret = ((long)(buff[point] & 0xff) << 56);
			ret |= ((long)(buff[point+1] & 0xff) << 48);
			ret |= ((long)(buff[point+2] & 0xff) << 40);
			ret |= ((long)(buff[point+3] & 0xff) << 32);
			ret |= ((long)(buff[point+4] & 0xff) << 24);
			ret |= ((long)(buff[point+5] & 0xff) << 16);
			ret |= ((long)(buff[point+6] & 0xff) << 8);
			ret |= ((long)(buff[point+7] & 0xff) << 0);
			point += addPoint;
			return ret;
		}
		public int popInt()
		{
			int ret = 0;
			int addPoint = 4;
			if(checkBufferFlow(addPoint) != true)
			{
				return ret;
			}
			if(checkPopParam() != true)
			{
				return ret;
			}
			// A first byte of 0x80 or more lands in the sign bit, so negative ints round-trip; for
			// example, FF FF FF FE reads as -2. A refused pop returns 0, and only getState tells
			// it apart from a stored 0.
			ret  = ( (buff[point]	 &0xff) << 24 );
			ret |= ( (buff[point+1] &0xff) << 16 );
			ret |= ( (buff[point+2] &0xff) << 8 );
			ret |= ( (buff[point+3] &0xff) << 0 );
			point += addPoint;
			return ret;
		}
		public short popShort()
		{
			short ret = 0;
			int addPoint = 2;
			if(checkBufferFlow(addPoint) != true)
			{
				return ret;
			}
			if(checkPopParam() != true)
			{
				return ret;
			}
			ret  = ( (short)((buff[point] &0xff) << 8) );
			ret |= ( (short)((buff[point+1] &0xff) << 0) );
			
			point += addPoint;
			return ret;
		}
		public bool popBoolean()
		{
			bool ret = false;
			byte tmp = popByte();
			// Only 0x01 means true, so any other byte, or a refused pop, gives false.
			if(tmp == 0x01){ret = true;}
			return ret;
		}
		public byte popByte()
		{
			byte ret = 0;
			int addPoint = 1;
			if(checkBufferFlow(addPoint) != true)
			{
				return ret;
			}
			if(checkPopParam() != true)
			{
				return ret;
			}
			ret = (byte)(buff[point] & 0xff);
			point += addPoint;
			return ret;
		}
		public string popString()
		{
			string ret = null;
			int addPoint = 0;
			int strLenCnt = 0;
			bool endflg = false;
			// Scans for the terminator before any state check. If none is found, the state becomes
			// ERROR and null is returned.
			for(int p = point; p < buff.Length; p++)
			{
				if(buff[p] == WLSTRAGE_STRING_ENDCODE)
				{
					// For example, with bytes 61 62 00 at point the length is 2, point advances by
					// 3 and the result is "ab". A 0x00 right at point gives an empty string.
					strLenCnt = p - point;
					endflg = true;
					break;
				}
			}
			if(endflg)
			{
				addPoint = strLenCnt+1;
				if(checkBufferFlow(addPoint) != true)
				{
					return ret;
				}
				if(checkPopParam() != true)
				{
					return ret;
				}
				byte[] bStr = new byte[strLenCnt];
				Array.Copy(buff, point, bStr, 0, strLenCnt);
				ret = Encoding.UTF8.GetString(bStr);
				point += addPoint;
			}
			else
			{
				state = WLSTRAGE_STATE_ERROR;
			}
			return ret;
		}
		public bool popByteArray(byte[] bAry)
		{
			return popByteArray(bAry, bAry.Length);
		}
		public bool popByteArray(byte[] bAry, int length)
		{
			bool ret = false;
			int addPoint = length;
			if(checkBufferFlow(addPoint) != true)
			{
				return ret;
			}
			if(checkPopParam() != true)
			{
				return ret;
			}
			for(int i = 0; i < length; i++)
			{
				bAry[i] = buff[point+i];
			}
			point += addPoint;
			ret = true;
			return ret;
		}
		public void testClearPoint()
		{
			// Rewinds only the cursor and leaves state unchanged. In READY the next push
			// overwrites from the start; in STORE pops re-read from the first value.
			point = 0;
		}
	}
}
