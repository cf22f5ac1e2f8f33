// Stand-in for Microsoft's CLR Security library (Security.Cryptography.dll), which no package
// registry serves here. It holds only the member that MetodosCSharpVFP calls.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Security.Cryptography.X509Certificates
{
	public static class X509CertificateExtensionMethods
	{
		/// <summary>
		/// True when the certificate's private key is held by CNG, false when it has no private key
		/// or the key is held by a CAPI provider.
		/// </summary>
		public static bool HasCngKey(this X509Certificate certificate)
		{
			X509Certificate2 certificado = certificate as X509Certificate2 ?? new X509Certificate2(certificate);
			if (!certificado.HasPrivateKey)
				return false;
			return !(certificado.PrivateKey is ICspAsymmetricAlgorithm);
		}
	}
}
