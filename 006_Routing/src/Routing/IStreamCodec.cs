/*
 * Encodes or decodes by reading one stream and writing another; only Encode takes a level, given
 * as a byte.
 */
using System.Diagnostics.Contracts;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.WebSockets;
using Ionic.Zlib;
using Newtonsoft.Json;

namespace Routing
{
    internal interface IStreamCodec
    {
        void Encode(System.IO.Stream input, System.IO.Stream output, byte level);
        void Decode(System.IO.Stream input, System.IO.Stream output);
    }
}
