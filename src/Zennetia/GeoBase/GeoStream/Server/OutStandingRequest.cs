/*
 * Tracks a named request with its UTC start time and a process-wide sequence number, so its
 * elapsed running time can be reported.
 */
using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
	public class OutStandingRequest
	{
		public string MethodName { get; private set; }

		private readonly DateTime StartTime = DateTime.UtcNow;
		private readonly ulong requestNum;

		private static object thisLock = new object();
		private static ulong NextRequestNum = 0;

		public OutStandingRequest(string methodName)
		{
			// The shared lock stops concurrent constructors from taking the same number; the first
			// request gets 0.
			lock(thisLock)
				requestNum = NextRequestNum++;
			MethodName = methodName;
		}
		
		public TimeSpan RunningTime
		{
			// Both times are UTC, so daylight-saving shifts don't distort the elapsed time.
			get{return DateTime.UtcNow-StartTime;}
		}

		public ulong RequestNum
		{
			get{ return requestNum; }
		}

		public override string ToString()
		{
			return "Runningtime: " + RunningTime + " ID: " + RequestNum + " MethodName: " + MethodName;
		}

	}
}
