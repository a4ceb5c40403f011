/*
 * Abstract base for a bit-level codec: derived classes supply the bit position (Offset),
 * validation, reading and writing, and the flush, rewind, commit and rollback steps, while the
 * base keeps the current directory list. Require and DebugValidate give derived code one way to
 * check data. Static helpers work out how many bits a value range needs.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
    internal abstract class CodecBase : IDisposable
    {
        protected CodecBase() { }

        abstract protected bool IsOpen { get; }
        List<ArchiveEntryInfo> currentDirectory;
        protected List<ArchiveEntryInfo> CurrentDirectory { get { return currentDirectory; } set { currentDirectory = value; } }

        /// <summary>
        /// Because of the Conditional attribute, calls to DebugValidate are removed from non-DEBUG
        /// builds, so Validate runs through this path only in debug builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected void DebugValidate() { Validate(); }

        protected void Require(bool condition, string format, params object[] args)
        {
            // Offset is read only when the check fails, so the message reports the position where
            // the data went wrong.
            if (!condition)
            {
                var d = new System.Text.StringBuilder();
                d.AppendFormat("{0}ビットのエラーが発生しました\n", Offset);
                // format goes to AppendFormat, so any braces in it must be valid placeholders for
                // args, or formatting throws instead of the intended InvalidDataException.
                d.AppendFormat(format, args);
                throw new System.IO.InvalidDataException(d.ToString());
            }
        }

        /// <summary>
        /// Does nothing here; derived classes override it when they hold resources.
        /// </summary>
        public virtual void Dispose() { }
        abstract protected ulong Offset { get; }
        abstract protected void Validate();

        /// <summary>指定した桁数の10進数を表すのに必要なビット数を計算</summary>
        internal static int BitsForDecimalDigits(int maximum_value) { return BitLength((int)Math.Pow(10, maximum_value) - 1); }
        /// <summary>最大値を表すのに必要なビット数を計算</summary>
        internal static int BitLength(int maximum_value) { return Math.Max(0, (int)Math.Log(maximum_value, 2)) + 1; }
        /// <summary>最大値を表すのに必要なビット数を計算</summary>
        internal static int BitLength(long maximum_value) { return Math.Max(0, (int)Math.Log(maximum_value, 2)) + 1; }

        abstract protected int ReadCount(int count);

        abstract protected string ResolvePath(string path);
        abstract protected void WriteLines(HuffmanTree<string> tree, int count = -1);
        abstract protected void WriteChars(HuffmanTree<char> tree, int count);

        abstract protected int Combine(int first, int second);

        abstract protected void Flush();
        abstract public void Close();

        abstract protected void Rewind();

        abstract protected void Commit();

        abstract protected void Rollback();
    }
}
