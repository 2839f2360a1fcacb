/*
 * Callback signatures handed to unmanaged code for error reports, import status figures and
 * progress ranges; each integer is marshalled as a 4-byte int and the per-minute rate as a 4-byte
 * float.
 */
using System.Runtime.InteropServices;

namespace Pelnemex.Setup.Helper.Delegates
{
	/// <summary>
	/// otherInfo arrives as a raw pointer whose layout this signature does not describe.
	/// </summary>
	public delegate void ErrorHandler([MarshalAs(UnmanagedType.I4)] int errorCode, System.IntPtr otherInfo);

	public delegate void StatusInfo([MarshalAs(UnmanagedType.I4)] int recordCount, [MarshalAs(UnmanagedType.I4)] int totalSeconds, [MarshalAs(UnmanagedType.I4)] int lastSeconds, [MarshalAs(UnmanagedType.R4)] float averagePerMinute);

	public delegate void ProgressInfo([MarshalAs(UnmanagedType.I4)] int minValue, [MarshalAs(UnmanagedType.I4)] int maxValue, [MarshalAs(UnmanagedType.I4)] int value);

	/// <summary>
	/// Asked by pelnemexU.dll's ImportEx whether to stop the import (PelnemexJob.AbortHandlerFunc's form).
	/// </summary>
	public delegate int AbortFunction();

}
