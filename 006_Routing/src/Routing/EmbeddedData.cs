using System;

namespace Routing
{
	/// <summary>
	/// A container for the embedded data in this application.
	/// </summary>
	internal class EmbeddedData
	{
		/// <summary>
		/// Embedded data.
		/// </summary>
		internal static readonly Byte[] Data;

		internal readonly Int32 ReservedInt;

		/// <summary>
		/// Loads the embedded data from the manifest resources.
		/// </summary>
		static EmbeddedData()
		{
			if (Data == null)
			{
				// The resource name is stored base64-encoded and is decoded to UTF-8 text before
				// the lookup.
				var v = ResourceStrings.GetString(63523);
				var u = Convert.FromBase64String(v);
				v = System.Text.Encoding.UTF8.GetString(u, 0, u.Length);
				var g = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(v);
				// The settings block is decoded once per process; every Read method below depends
				// on it and fails if loading failed.
				Data = PayloadDecoder.ReadDecodedSafe(97L, g);
			}
		}

		// ReSharper disable once EmptyConstructor
		public EmbeddedData()
		{
			/* Do Nothing */
		}

		/// <summary>
		/// Reads a 32-bit integer from the data.
		/// </summary>
		/// <param name="offset">The offset of the value.</param>
		/// <returns>The 32-bit integer.</returns>
		internal static Int32 ReadInt32(Int32 offset)
		{
			// The offset is a byte offset, with the machine's byte order; it must leave 4 bytes in
			// range.
			return BitConverter.ToInt32(Data, offset);
		}

		/// <summary>
		/// Reads a 64-bit integer from the data.
		/// </summary>
		/// <param name="offset">The offset of the value.</param>
		/// <returns>The 64-bit integer.</returns>
		internal static Int64 ReadInt64(Int32 offset)
		{
			return BitConverter.ToInt64(Data, offset);
		}

		/// <summary>
		/// Reads a Single from the data.
		/// </summary>
		/// <param name="offset">The offset of the value.</param>
		/// <returns>The Single.</returns>
		internal static Single ReadSingle(Int32 offset)
		{
			return BitConverter.ToSingle(Data, offset);
		}

		/// <summary>
		/// Reads a Double from the data.
		/// </summary>
		/// <param name="offset">The offset of the value.</param>
		/// <returns>The Double.</returns>
		internal static Double ReadDouble(Int32 offset)
		{
			return BitConverter.ToDouble(Data, offset);
		}

		/// <summary>
		/// Copies a length-prefixed block of the data into an array.
		/// </summary>
		/// <param name="target">The array that receives the block.</param>
		/// <param name="offset">The offset of the length prefix in the data.</param>
		internal static void CopyLengthPrefixed(Array target, Int32 offset)
		{
			Int32 length;
			// The length prefix uses 1, 2 or 4 bytes: a clear top bit means 7 bits, the pattern 10
			// means 14 bits, the pattern 11 means 30 bits.
			if ((Data[offset] & 0x80) == 0)
			{
				length = Data[offset];
			    offset += 1;
			}
			else if ((Data[offset] & 0x40) == 0)
			{
				// Example: bytes 0x81 0x02 give (0x01 << 8) | 0x02 = 258.
				length = (Data[offset] & ~0x80) << 8;
				length |= Data[offset + 1];
				offset += 2;
			}
			else
			{
				length = (Data[offset] & ~0xC0) << 24;
				length |= (Data[offset + 1] << 16);
				length |= (Data[offset + 2] << 8);
				length |= Data[offset + 3];
				offset += 4;
			}
			// A zero length leaves the target array untouched.
			if (length < 1)
			{
				return;
			}
			// The length counts bytes, not elements; the target must be a primitive-typed array
			// with at least that many bytes.
			Buffer.BlockCopy(Data, offset, target, 0, length);
		}
	}
}
