namespace Routing
{
    using System.Linq;
    using System.Security.Cryptography;

    /// <summary>
    /// A certificate that vouches for the public key a licence file carries: the file's checksum
    /// segment (40 bytes, a DSA signature) must verify over the file's key segments with the
    /// certificate's own key. The issuer's key is not part of this source, so CertificateOne holds
    /// none and vouches for no file.
    /// </summary>
    internal class LicenseCertificate
    {
        public static readonly LicenseCertificate CertificateOne = new LicenseCertificate(null);

        private readonly DSAParameters? key;

        public LicenseCertificate(DSAParameters? key)
        {
            this.key = key;
        }

        public bool VerifyPayload(LicenseFile file)
        {
            if (!key.HasValue)
            {
                return false;
            }
            byte[] payload = file.GetSegment(LicenseFile.LicenseSegment.PrimeP)
                .Concat(file.GetSegment(LicenseFile.LicenseSegment.OrderQ))
                .Concat(file.GetSegment(LicenseFile.LicenseSegment.GeneratorG))
                .Concat(file.GetSegment(LicenseFile.LicenseSegment.PublicY)).ToArray();
            byte[] hash;
            using (var sha = SHA1.Create())
            {
                hash = sha.ComputeHash(payload);
            }
            using (var dsa = DSA.Create())
            {
                dsa.ImportParameters(key.Value);
                return dsa.VerifySignature(hash, file.GetChecksumSegment().ToArray());
            }
        }
    }
}
