/*
 * Checks at run time that each struct carrying a StructSizeAttribute has the marshaled size it
 * declares, and caches marshaled sizes per type. ValidateStructSizes reflects over the types of
 * the executing assembly and compares each declared size with Marshal.SizeOf through
 * SizeExtensions. It throws on the first mismatch it finds. TypeSize<T> computes a type's size
 * once and reuses it.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Routing
{
    internal static class StructSizeValidator
    {
        /// <summary>
        /// Set only after a full pass with no mismatch, so a failed validation is repeated on the
        /// next call.
        /// </summary>
        private static bool _validated;

        public static void ValidateStructSizes()
        {
            if (_validated)
            {
                return;
            }

            foreach (var t in System.Reflection
                .Assembly.GetExecutingAssembly()
                .GetTypes())
            {
                var r = t
                    .GetCustomAttributes(typeof(StructSizeAttribute), true);
                if (!r.Any())
                {
                    continue;
                }

                foreach (var sa in r.Select(st => (StructSizeAttribute)st))
                {
                    // Marshal.SizeOf gives the unmanaged size, including layout padding, which is
                    // also the size the binary stores count per struct.
                    var realsize = t.GetMarshalSize();
                    if (sa.Size == realsize)
                    {
                        continue;
                    }

                    // The message receives the type name, the declared size and the measured size,
                    // in that order.
                    throw new InvalidProgramException(
                        string.Format(
                            ResourceStrings.GetString(82117),
                            t.Name,
                            sa.Size,
                            realsize));
                }
            }

            _validated = true;
        }
    }

    internal static class TypeSize<T>
    {
        /// <summary>
        /// Evaluated once per closed generic type when TypeSize&lt;T&gt; is first used, so repeated
        /// writes of the same struct do not call Marshal.SizeOf again.
        /// </summary>
        public static readonly long SizeValue = SizeExtensions.GetMarshalSize<T>();

        public static long Size => SizeValue;
    }

    internal static class SizeExtensions
    {
        public static long GetMarshalSize(this Type t)
        {
            return Marshal.SizeOf(
                t);
        }

        public static long GetMarshalSize<T>()
        {
            return Marshal.SizeOf<T>();
        }
    }

    /// <summary>
    /// Limited to one per struct; ValidateStructSizes compares its Size with the marshaled size.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
    internal sealed class StructSizeAttribute : Attribute
    {
        /// <summary>
        /// You need to assign this struct size for it
        /// to be validated using the ValidateStructSizes()
        /// method
        /// </summary>
        private readonly int size;

        /// <summary>
        /// Assign a struct size to make sure it's not
        /// been messed with
        /// </summary>
        public StructSizeAttribute(int size)
        {
            this.size = size;
        }

        /// <summary>
        /// The size that this struct should be
        /// </summary>
        public int Size => this.size;
    }
}
