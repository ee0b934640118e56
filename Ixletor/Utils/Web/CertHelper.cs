/*
 * Loads the token signing and encryption certificates from one PKCS#12 file (no password):
 * the signing certificate is the first with the DigitalSignature key usage, the encryption
 * certificate the first with KeyEncipherment; a certificate without key usages serves both.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;

namespace Telbezo.Utils.Web;

public static class CertHelper
{
    public static (X509Certificate2? certSigning, X509Certificate2? certEncrypt) LoadSigningAndEncryptionCerts(string? file, ILogger logger)
    {
        if (string.IsNullOrEmpty(file))
        {
            return default;
        }

        var certs = X509CertificateLoader.LoadPkcs12CollectionFromFile(file, null, X509KeyStorageFlags.Exportable)
            .Where(x => x.HasPrivateKey)
            .ToArray();

        var signing = certs.FirstOrDefault(x => HasUsage(x, X509KeyUsageFlags.DigitalSignature));
        var encrypt = certs.FirstOrDefault(x => HasUsage(x, X509KeyUsageFlags.KeyEncipherment));
        logger.LogInformation("Certificates from {file}: signing {signing}, encryption {encrypt}", file, signing?.Subject, encrypt?.Subject);

        return (signing, encrypt);
    }

    private static bool HasUsage(X509Certificate2 cert, X509KeyUsageFlags flag)
    {
        var usage = cert.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
        return usage == null || usage.KeyUsages.HasFlag(flag);
    }
}
