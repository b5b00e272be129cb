/*
 * Closes the stamp input through an overridable hook, then reports the chosen stamp number to any
 * registered callback.
 */
using UnityEngine;
using System;

namespace Belredor.Gui
{
	public class OmBaseStampInput : MonoBehaviour
	{
		public Action<int> CallbackSelectedStamp;
		
		public virtual void OnSelectedStamp( int stampNumber )
		{
			Close();
			
			if(null != CallbackSelectedStamp)
			{
				CallbackSelectedStamp(stampNumber);
			}
		}

		protected virtual void Close()
		{
		}
	}
}
