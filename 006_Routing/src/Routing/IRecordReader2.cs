/*
 * Reads records of type T for a given GeoBox, handed back as an enumerator for the caller to step
 * through.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
internal interface IRecordReader2<T> {
System.Collections.Generic.IEnumerator<T> ReadRecords(GeoBox box);
}
}
