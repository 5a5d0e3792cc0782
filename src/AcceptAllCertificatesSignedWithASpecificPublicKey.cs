/*
 * Checks server certificates for Unity web requests by key pinning. A certificate is accepted only
 * when its public key, as a hex string, equals the stored key, ignoring letter case. Empty or
 * unparsable certificate data is refused.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Networking;

internal class AcceptAllCertificatesSignedWithASpecificPublicKey : CertificateHandler
{
	// Encoded RSAPublicKey
	private static string PUB_KEY = "3082010a0282010100c09b71104640326d9e88d31a7bbb977006e2da22966adce5f96d97011415c9e349" +
									"a238b4634c88cd1c0b3385df8a9e1d019c06d9de6f52480a80aae15553b6008e4d5d33c084b0f2c0ebc8d1" +
									"8a54a3c143c93b5754a27822a90c9d6212b0bce6a27ebd567ea2f98195b9856f81bfb53e1f274818e4ca011" +
									"d8b3cf2e72e958c3faab73682f724272a451c8df5d977d92cadca6f3ddc20b1b605e987bd1997da51ac8dbc" +
									"59945f1f67aae98e0cce013b4bbd6db38c62dd75171f197f0b57929f678cb47e2f734700b766b75e44f3ac1" +
									"86ab8583d39a7019bb8aba4aab8a6bd84d7fdc08d2a1dc987e198a8932972297a98984950d0235cabcffbf0" +
									"0264ad1bea890203010001";

	protected override bool ValidateCertificate(byte[] certificateData)
	{
		if (certificateData == null || certificateData.Length == 0)
		{
			return false;
		}

		try
		{
			X509Certificate2 certificate = new X509Certificate2(certificateData);
			// GetPublicKeyString yields the key as hex, so PUB_KEY must be hex of the same key
			// encoding; the comparison ignores case so upper-case output still matches.
			return PUB_KEY.Equals(certificate.GetPublicKeyString(), StringComparison.OrdinalIgnoreCase);
		}
		catch (Exception)
		{
			return false;
		}
	}
}
