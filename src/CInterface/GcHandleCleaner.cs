using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace GARTARO.CameraSdk.CInterface
{
	/// <summary>
	/// Keeps the GC handles and delegates handed to native code alive for the span of a call,
	/// and frees the handles when disposed.
	/// </summary>
	internal class GcHandleCleaner : IDisposable
	{
		internal readonly string mName;
		private readonly List<GCHandle> mHandles = new List<GCHandle>();
		private readonly List<Delegate> mDelegates = new List<Delegate>();

		public GcHandleCleaner(string name)
		{
			mName = name;
		}

		/// <summary>Frees the handle when this cleaner is disposed.</summary>
		public void CleanEventually(GCHandle handle)
		{
			lock (mHandles)
			{
				mHandles.Add(handle);
			}
		}

		/// <summary>Keeps the delegate, whose function pointer native code holds, alive until this cleaner is disposed.</summary>
		public void CleanEventually(Delegate func)
		{
			lock (mHandles)
			{
				mDelegates.Add(func);
			}
		}

		public void Dispose()
		{
			lock (mHandles)
			{
				foreach (var handle in mHandles)
				{
					if (handle.IsAllocated)
					{
						handle.Free();
					}
				}
				mHandles.Clear();
				mDelegates.Clear();
			}
		}
	}
}
