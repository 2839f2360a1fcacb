/*
 * Event data that carries a numeric job error code and a free-text detail, both fixed at
 * construction.
 */
using System;

namespace Pelnemex.Setup
{
	public class JobErrorEventArgs : EventArgs
	{

		public JobErrorEventArgs(int errorCode, string otherInfo)
		{
			ErrorCode = errorCode;
			OtherInfo = otherInfo;
		}
		public int ErrorCode { get; private set; }
		public string OtherInfo { get; private set; }
	}
}
