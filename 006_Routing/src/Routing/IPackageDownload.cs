/*
 * Describes a disposable download that exposes its item, its data stream and an Md5 string, and
 * can be discarded.
 */
using System;

namespace Routing
{
    internal interface IPackageDownload : IDisposable
    {
        PackageItem Download {
            get;
        }

        System.IO.Stream PackageData {
            get;
        }

        string Md5 {
            get;
        }

        void Discard();
    }
}
