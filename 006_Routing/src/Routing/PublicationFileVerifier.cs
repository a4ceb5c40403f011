/*
 * Decides whether a catalogue publication must be fetched by comparing the SHA-1 of the local copy
 * under PublicationsPath with the hash stored in its entry.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Routing
{
    static class PublicationFileVerifier
    {
        public static bool NeedsDownload( this ContentPaths paths, PublicationEntry dataset )
        {
            string datasetFilePath = Path.Combine( paths.PublicationsPath, dataset.PublicationFileName );
            if( !File.Exists( datasetFilePath ) )
                return true; // nothing here yet no file to compare

            using( var stream = File.OpenRead( datasetFilePath ) )
            {
                using( var sha1 = new SHA1CryptoServiceProvider() )
                    return !StringExtensions.BytesToHex( sha1.ComputeHash( stream ) ).Equals( dataset.PublicationHash );
            }
        }
    }
}
