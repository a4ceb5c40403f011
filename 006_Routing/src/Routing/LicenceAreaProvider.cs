/*
 * Subclasses supply a COM interop object, and GetLicenceAreas uses it to fetch licence-area data
 * for a key and a numeric value. The member it calls on that object is resolved at run time
 * through a dynamic call site, and its result goes to a member of this provider whose name is also
 * resolved at run time. That member's result is converted to IEnumerable<LicenceEntry>. A finally
 * block then releases the interop object through Marshal, so it is freed whether the lookup
 * succeeds or throws. All call sites are created once, on first use, and cached in static fields.
 */
using PRIRORIO.ADRS1345;
using PRIRORIO.ADRS2;
using PRIRORIO.ADRS6;
using PRIRORIO.Lights;
using PRIRORIO.TotalTide;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Linq;
namespace Routing
{
    internal abstract class LicenceAreaProvider
    {
        /// <summary>
        /// Each call to GetLicenceAreas creates one new object from this method and releases it
        /// before returning.
        /// </summary>
        protected abstract object CreateInteropObject();

        protected LicenceAreaProvider()
        {
        }

        /// <summary>
        /// XDocument.Parse runs at once and throws on malformed XML. Select is lazy, so each
        /// LicenceEntry is built only when the caller enumerates the result.
        /// </summary>
        protected virtual IEnumerable<LicenceEntry> ParseLicenceAreaXml(string xml)
        {
            IEnumerable<XElement> elements = XDocument.Parse(xml).Descendants(ResourceStrings.GetString(62781));
            return Enumerable.Select<XElement, LicenceEntry>(elements, o => new LicenceEntry(o));
        }

        /// <summary>
        /// Whatever sequence is returned must not rely on the interop object, because the finally
        /// block has already released it by the time the caller enumerates.
        /// </summary>
        public IEnumerable<LicenceEntry> GetLicenceAreas(string key, double value)
        {
            object rcw = null;
            try
            {
                // If this throws, rcw stays null and the finally block releases nothing.
                rcw = CreateInteropObject();
                // The first argument uses its run-time type and the other two their compile-time
                // types, string and double, so one cached site serves every call.
                if (CallSites.InvokeCallSite == null)
                {
                    CallSites.InvokeCallSite = CallSite<Func<CallSite, object, string, double, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, ResourceStrings.GetString(63092), null, typeof(LicenceAreaProvider), new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                    }));
                }
                object xml = CallSites.InvokeCallSite.Target(CallSites.InvokeCallSite, rcw, key, value);
                if (CallSites.ConvertCallSite == null)
                {
                    CallSites.ConvertCallSite = CallSite<Func<CallSite, object, IEnumerable<LicenceEntry>>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(IEnumerable<LicenceEntry>), typeof(LicenceAreaProvider)));
                }
                if (CallSites.SelfInvokeCallSite == null)
                {
                    CallSites.SelfInvokeCallSite = CallSite<Func<CallSite, LicenceAreaProvider, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.InvokeSimpleName, ResourceStrings.GetString(63131), null, typeof(LicenceAreaProvider), new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
                }
                // InvokeSimpleName resolves the member on this provider as if called by its plain
                // name, so a derived class's override is used.
                object areas = CallSites.SelfInvokeCallSite.Target(CallSites.SelfInvokeCallSite, this, xml);
                return CallSites.ConvertCallSite.Target(CallSites.ConvertCallSite, areas);
            }
            finally
            {
                // The finally block rebuilds the dynamic form of the expression "rcw != null &&
                // <Marshal check on rcw>" step by step.
                if (CallSites.IsTrueCallSite == null)
                {
                    CallSites.IsTrueCallSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(LicenceAreaProvider), new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
                }
                if (CallSites.NotEqualCallSite == null)
                {
                    CallSites.NotEqualCallSite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(LicenceAreaProvider), new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.Constant, null)
                    }));
                }
                // Comparing with the constant null gives the dynamic result of rcw != null.
                object notNull = CallSites.NotEqualCallSite.Target(CallSites.NotEqualCallSite, rcw, null);
                if (CallSites.IsFalseCallSite == null)
                {
                    CallSites.IsFalseCallSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsFalse, typeof(LicenceAreaProvider), new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
                }
                object shouldRelease;
                // This is the short circuit of the && operator. When notNull is false, the Marshal
                // check is skipped and notNull itself, false, becomes the result, so the check is
                // never made on null.
                if (!CallSites.IsFalseCallSite.Target(CallSites.IsFalseCallSite, notNull))
                {
                    if (CallSites.AndCallSite == null)
                    {
                        CallSites.AndCallSite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical, ExpressionType.And, typeof(LicenceAreaProvider), new CSharpArgumentInfo[]
                        {
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                        }));
                    }
                    if (CallSites.MarshalInvokeCallSite == null)
                    {
                        CallSites.MarshalInvokeCallSite = CallSite<Func<CallSite, Type, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, ResourceStrings.GetString(63170), null, typeof(LicenceAreaProvider), new CSharpArgumentInfo[]
                        {
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                        }));
                    }
                    // The Marshal member is called statically on typeof(Marshal), with rcw passed
                    // as its argument.
                    object marshalResult = CallSites.MarshalInvokeCallSite.Target(CallSites.MarshalInvokeCallSite, typeof(Marshal), rcw);
                    shouldRelease = CallSites.AndCallSite.Target(CallSites.AndCallSite, notNull, marshalResult);
                }
                else
                {
                    shouldRelease = notNull;
                }
                // For example, if CreateInteropObject returned an object and the Marshal check
                // yields true, then shouldRelease is true and the object is released. If rcw is
                // null, nothing is called.
                if (CallSites.IsTrueCallSite.Target(CallSites.IsTrueCallSite, shouldRelease))
                {
                    if (CallSites.ReleaseCallSite == null)
                    {
                        CallSites.ReleaseCallSite = CallSite<Action<CallSite, Type, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, ResourceStrings.GetString(63193), null, typeof(LicenceAreaProvider), new CSharpArgumentInfo[]
                        {
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                            CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                        }));
                    }
                    CallSites.ReleaseCallSite.Target(CallSites.ReleaseCallSite, typeof(Marshal), rcw);
                    // Clearing the local stops any later use of the released object.
                    rcw = null;
                }
            }
        }

        /// <summary>
        /// These fields are static inside the non-generic base class, so every provider subclass
        /// shares one set of call sites.
        /// </summary>
        private static class CallSites
        {
            public static CallSite<Func<CallSite, object, string, double, object>> InvokeCallSite;

            public static CallSite<Func<CallSite, LicenceAreaProvider, object, object>> SelfInvokeCallSite;

            public static CallSite<Func<CallSite, object, IEnumerable<LicenceEntry>>> ConvertCallSite;

            public static CallSite<Func<CallSite, object, object, object>> NotEqualCallSite;

            public static CallSite<Func<CallSite, Type, object, object>> MarshalInvokeCallSite;

            public static CallSite<Func<CallSite, object, object, object>> AndCallSite;

            public static CallSite<Func<CallSite, object, bool>> IsFalseCallSite;

            public static CallSite<Func<CallSite, object, bool>> IsTrueCallSite;

            public static CallSite<Action<CallSite, Type, object>> ReleaseCallSite;
        }
    }
}
