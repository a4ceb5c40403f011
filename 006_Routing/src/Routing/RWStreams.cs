/*
 * Writes structs and byte arrays in sequence, either to a fixed-size memory-mapped file or to a
 * writable Stream. BinaryStoreBase owns the running byte count: its public Write methods call a
 * backend's WriteStruct or WriteBytes, which return how many bytes they wrote, and add that to
 * TotalBytesWritten. MappedFileStore uses that count as the offset of its next write.
 * StreamBinaryStore appends through a BinaryWriter and marshals structs to bytes first. The static
 * Create overloads pick the backend, and Dispose releases it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;

namespace Routing
{
    internal class MappedFileStore : BinaryStoreBase
    {
        private MemoryMappedFile mappedFile;
        private UnmanagedMemoryAccessor writeAccessor;

        public MappedFileStore(string filename, long size) : base()
        {
            // FileMode.Create creates the file or truncates an existing one and gives the mapping
            // a capacity of size bytes; the new GUID gives each mapping a distinct name.
            mappedFile = MemoryMappedFile.CreateFromFile(
                filename,
                FileMode.Create,
                Guid.NewGuid().ToString(),
                size,
                MemoryMappedFileAccess.ReadWrite);
            // Offset 0 with size 0 maps the view over the whole capacity, so all writes must fit
            // within size bytes.
            writeAccessor = mappedFile
                .CreateViewAccessor(
                    0,
                    0,
                    MemoryMappedFileAccess.Write);
        }

        public override void Dispose()
        {
            // Nulling the fields makes a second Dispose do nothing.
            this.mappedFile?.Dispose();
            this.mappedFile = null;
            this.writeAccessor?.Dispose();
            this.writeAccessor = null;
        }

        protected override long WriteBytes(byte[] bytes)
        {
            int size = bytes.Length;
            // Writes at the current total, which the base class advances only after this returns;
            // after a 16-byte struct, for example, the next array starts at offset 16.
            this.writeAccessor.WriteArray(
                this.TotalBytesWritten,
                bytes,
                0,
                size);
            return size;
        }

        protected override long WriteStruct<T>(ref T item)
        {
            this.writeAccessor.Write(
                this.TotalBytesWritten,
                ref item);
            // Reports the marshaled size of T so that the next write lands directly after this
            // one.
            return TypeSize<T>.Size;
        }
    }

    internal class StreamBinaryStore : BinaryStoreBase
    {
        private BinaryWriter bw;

        public StreamBinaryStore(Stream s) : base()
        {
            // Rejects read-only streams before any writer is created.
            if (s.CanWrite == false)
            {
                throw new IOException(ResourceStrings.GetString(82226));
            }

            this.bw = new BinaryWriter(
                s);
        }

        public override void Dispose()
        {
            // A BinaryWriter created without leaveOpen also disposes the underlying stream.
            this.bw.Dispose();
        }

        protected override long WriteBytes(byte[] bytes)
        {
            // Writes the raw bytes with no length prefix.
            this.bw.Write(bytes);
            return bytes.Length;
        }

        protected override long WriteStruct<T>(ref T item)
        {
            var data = StructMarshaler<T>.ToBytes(ref item);
            this.bw.Write(data);
            return data.Length;
        }

        /// <summary>
        /// Copies a struct through unmanaged memory to get its marshaled bytes, because
        /// StructureToPtr needs a native buffer.
        /// </summary>
        private class StructMarshaler<T>
            where T:struct
        {
            public static byte[] ToBytes(ref T obj)
            {
                var size= Marshal.SizeOf(
                    typeof(T));
                var output = new byte[size];
                var ptr = Marshal.AllocHGlobal(
                    size);
                // Passes false because the buffer was just allocated and holds no earlier
                // structure to free.
                Marshal.StructureToPtr(
                    obj,
                    ptr,
                    false);
                Marshal.Copy(
                    ptr,
                    output,
                    0,
                    size);
                Marshal.FreeHGlobal(
                    ptr);
                return output;
            }
        }
    }

    internal abstract class BinaryStoreBase : IDisposable
    {
        /// <summary>
        /// Holds the starting offset plus the bytes written so far; MappedFileStore also uses it as
        /// the offset of its next write.
        /// </summary>
        private long totalBytesWritten;

        /// <summary>
        /// Write an IL Struct
        /// </summary>
        protected abstract long WriteStruct<T>(ref T item) where T : struct;

        /// <summary>
        /// Write an array of bytes
        /// </summary>
        protected abstract long WriteBytes(byte[] bytes);

        /// <summary>
        /// startOffset seeds the running count; both backends call this with the default of 0.
        /// </summary>
        public BinaryStoreBase(long startOffset = 0)
        {
            this.totalBytesWritten = startOffset;
        }

        /// <summary>
        /// Total amount of bytes written to stream
        /// </summary>
        public long TotalBytesWritten => this.totalBytesWritten;

        public long Position => this.totalBytesWritten;

        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugPrintSizeCheckBeforeWrite<T>(string structName)
        {
        }

        /// <summary>
        /// The backend's return value, not the stream or the view, decides how far the count
        /// advances.
        /// </summary>
        public void Write<T>(ref T item)
            where T :struct
        {
            this.totalBytesWritten += this.WriteStruct(ref item);
        }

        public void Write<T>(T item)
            where T :struct
        {
            // Forwards the by-value parameter by ref so callers can pass values without ref.
            this.Write(ref item);
        }

        public void Write(byte[] bytes)
        {
            this.totalBytesWritten += this.WriteBytes(bytes);
        }

        /// <summary>
        /// size fixes the capacity of the mapped file, so later writes must fit within it.
        /// </summary>
        public static BinaryStoreBase Create(string filename, long size)
        {
            return new MappedFileStore(filename, size);
        }

        public static BinaryStoreBase Create(Stream s)
        {
            return new StreamBinaryStore(s);
        }

        public abstract void Dispose();
    }
}
