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

		/// <summary>
		/// Starts a header for a record of the given total size; the result code is kept in the
		/// low byte of Flags.
		/// </summary>
		public RecordHeader(uint size, ResultCode result)
		{
			Flags = (uint)result;
			Address = IntPtr.Zero;
			Length = (int)size;
		}

		/// <summary>
		/// The marshalled size of this header.
		/// </summary>
		public static uint Size => (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(RecordHeader));

		public ResultCode Version => (ResultCode)(Flags & 0xFF);

		public string Name => Version.ToString();
	}
}
