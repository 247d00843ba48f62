// Stand-in for Akavache.ProtectedData: protects bytes for this device, optionally bound to
// entropy. AES-GCM under a key made from the device's own secret (kept in its data folder, like a
// keystore) and the entropy, so data protected on one device or with other entropy does not open.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Akavache
{
	public enum DataProtectionScope
	{
		CurrentUser = 0,
		LocalMachine = 1,
	}

	public static class ProtectedData
	{
		const int NonceSize = 12;
		const int TagSize = 16;
		static readonly object _Lock = new object();
		static byte[] _DeviceSecret;

		static byte[] DeviceSecret()
		{
			lock (_Lock) {
				if (_DeviceSecret == null) {
					var dir = Path.Combine(Android.App.Application.DeviceDataDir, "keystore");
					var path = Path.Combine(dir, "akavache.key");
					if (File.Exists(path)) {
						_DeviceSecret = File.ReadAllBytes(path);
					} else {
						Directory.CreateDirectory(dir);
						_DeviceSecret = RandomNumberGenerator.GetBytes(32);
						File.WriteAllBytes(path, _DeviceSecret);
					}
				}
				return _DeviceSecret;
			}
		}

		static byte[] Key(byte[] entropy)
		{
			using (var hmac = new HMACSHA256(DeviceSecret()))
				return hmac.ComputeHash(entropy ?? new byte[0]);
		}

		public static byte[] Protect(byte[] originalData, byte[] entropy, DataProtectionScope scope = DataProtectionScope.CurrentUser)
		{
			var output = new byte[NonceSize + TagSize + originalData.Length];
			var nonce = RandomNumberGenerator.GetBytes(NonceSize);
			Buffer.BlockCopy(nonce, 0, output, 0, NonceSize);
			using (var aes = new AesGcm(Key(entropy), TagSize)) {
				aes.Encrypt(nonce, originalData, new Span<byte>(output, NonceSize + TagSize, originalData.Length),
					new Span<byte>(output, NonceSize, TagSize));
			}
			return output;
		}

		/// <summary>Throws CryptographicException when the data was not protected here with this entropy.</summary>
		public static byte[] Unprotect(byte[] encryptedData, byte[] entropy, DataProtectionScope scope = DataProtectionScope.CurrentUser)
		{
			if (encryptedData == null || encryptedData.Length < NonceSize + TagSize)
				throw new CryptographicException("Not protected data");
			var plain = new byte[encryptedData.Length - NonceSize - TagSize];
			using (var aes = new AesGcm(Key(entropy), TagSize)) {
				aes.Decrypt(new ReadOnlySpan<byte>(encryptedData, 0, NonceSize),
					new ReadOnlySpan<byte>(encryptedData, NonceSize + TagSize, plain.Length),
					new ReadOnlySpan<byte>(encryptedData, NonceSize, TagSize), plain);
			}
			return plain;
		}
	}
}
