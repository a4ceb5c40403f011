using System;

namespace Routing
{
	/// <summary>
	/// Address is an IntPtr, so this struct's size depends on whether the process is 32-bit or
	/// 64-bit.
	/// </summary>
	internal struct RecordHeader
	{
		public uint Flags;
		public IntPtr Address;
		public int Length;
	}
}
