using System;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
using System.Net;
/// <summary>
/// Disposable, so the owner must dispose it when done, including after Cancel.
/// </summary>
internal interface ITransferSession : System.IDisposable {
/// <summary>
/// Each call returns a stream that the caller owns and must dispose.
/// </summary>
System.Threading.Tasks.Task<System.IO.Stream> OpenReadAsync();
System.Threading.Tasks.Task<System.IO.Stream> OpenWriteAsync();
System.Net.HttpStatusCode StatusCode {
get;
}
/// <summary>
/// Progress may be null only if the implementation allows it; the token stops the fetch part-way.
/// </summary>
System.Threading.Tasks.Task FetchAsync(System.Threading.CancellationToken cancellationToken, System.IProgress<TransferProgress> progress);
System.Threading.Tasks.Task UploadAsync(System.IO.Stream destination, System.Threading.CancellationToken cancellationToken, System.IProgress<TransferProgress> progress);
/// <summary>
/// Null when the size is not known, for example when no length was reported.
/// </summary>
System.Nullable<long> ContentLength {
get;
}
System.Nullable<System.DateTime> LastModified {
get;
}
/// <summary>
/// The remote version as a YearWeek, read from a response header; check StatusCode for the HTTP outcome.
/// </summary>
YearWeek Version {
get;
}
string Url {
get;
}
/// <summary>
/// ETag and LastModified describe the remote copy and, together with IsResumable, decide whether a
/// partial transfer can continue rather than restart.
/// </summary>
string ETag {
get;
}
bool IsResumable {
get;
}
bool IsSuccess {
get;
}
string ContentMd5 {
get;
}
/// <summary>
/// Stops nothing: throws unless IsResumable (a status below 400); the session still has to be disposed.
/// </summary>
void Cancel();
}
}
