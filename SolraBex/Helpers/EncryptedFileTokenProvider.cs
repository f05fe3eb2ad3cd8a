using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Amazon.Auth.Map;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// Provides a simple, custom file based token provider that encrypts refresh token values.
	/// </summary>
	/// <remarks>
	/// Caution: Encrypting and storing the refresh token should only be used as a development/test purpose. 
	/// For our own safety, we recommended not to encrypt and store the refresh token.
	/// </remarks>
	public class EncryptedFileTokenProvider : ITokenProvider
	{
		/// <summary>
		/// The initialization vector to encrypt/decrypt the refresh token.
		/// </summary>
		/// <remarks>The device serial id is used as the key to uniquely encrypt the refresh token for the device.</remarks>
		internal const string RefreshToken256BitEncryptionVector = "d53fda3d1c5934f7eeb88df5ba211c9c";

		/// <summary>
		/// The file name where the encrypted refresh token is stored.
		/// </summary>
		internal const string RefreshTokenFileName = "refresh-token";

		/// <summary>
		/// The application information providing the storage path and device serial id.
		/// </summary>
		private readonly IAppInfo _appInfo;

		/// <summary>
		/// The logger.
		/// </summary>
		private readonly ILogger _logger;
		
		/// <summary>
		/// The locker object for accessing to the refresh token file.
		/// </summary>
		private readonly object _refreshTokenLock;

		/// <summary>
		/// The access token to get access to amazon
		/// </summary>
		private AmazonAccessToken _accessToken;

		/// <summary>
		/// Initializes a new instance of the <see cref="EncryptedFileTokenProvider"/> class.
		/// </summary>
		/// <param name="appInfo">The application information.</param>
		/// <param name="logger">The logger.</param>
		public EncryptedFileTokenProvider(IAppInfo appInfo, ILogger logger)
		{
			if (appInfo == null)
			{
				throw new ArgumentNullException(nameof(appInfo));
			}

			if (logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}

			_refreshTokenLock = new object();
			_appInfo = appInfo;
			_logger = logger;
		}

		public AmazonAccessToken GetAccessToken()
		{
			return _accessToken ?? new AmazonAccessToken();
		}

		public AmazonRefreshToken GetRefreshToken()
		{
			return GetInternalRefreshToken() ?? new AmazonRefreshToken();
		}

		public void SetAccessToken(AmazonAccessToken accessToken)
		{
			if (accessToken == null)
			{
				throw new ArgumentNullException(nameof(accessToken));
			}

			_accessToken = accessToken;
		}

		public void SetRefreshToken(AmazonRefreshToken refreshToken)
		{
			if (refreshToken == null)
			{
				throw new ArgumentNullException(nameof(refreshToken));
			}

			SetInternalRefreshToken(refreshToken);
		}

		public void RemoveStoredTokens()
		{
			DeleteInternalRefreshToken();
			_accessToken = new AmazonAccessToken();
		}

		/// <summary>
		/// Reads the refresh token from the file used for storing.
		/// </summary>
		private AmazonRefreshToken GetInternalRefreshToken()
		{
			lock (_refreshTokenLock)
			{
				try
				{
					var refreshTokenFile = Path.Combine(_appInfo.LocalStoragePath, RefreshTokenFileName);
					if (File.Exists(refreshTokenFile))
					{
						var tokenBytes = File.ReadAllBytes(refreshTokenFile);
						var refreshToken = Decrypt(tokenBytes, _appInfo.DeviceSerialId, RefreshToken256BitEncryptionVector);

						return new AmazonRefreshToken(refreshToken);
					}
				}
				catch (Exception ex)
				{
					_logger.WriteLog("Failed to get refresh token.", ex);
				}

				return new AmazonRefreshToken();
			}
		}

		/// <summary>
		/// Writes the refresh token to the file used for storing.
		/// </summary>
		private void SetInternalRefreshToken(AmazonRefreshToken refreshToken)
		{
			if (!refreshToken.HasValue)
			{
				throw new ArgumentException(
					"The 'refreshToken' must have a value to store.", nameof(refreshToken));
			}

			lock (_refreshTokenLock)
			{
				try
				{
					var refreshTokenFile = Path.Combine(_appInfo.LocalStoragePath, RefreshTokenFileName);
					if (File.Exists(refreshTokenFile))
					{
						File.Delete(refreshTokenFile);
					}

					var tokenBytes = Encrypt(refreshToken.Value, _appInfo.DeviceSerialId, RefreshToken256BitEncryptionVector);
					File.WriteAllBytes(refreshTokenFile, tokenBytes);
				}
				catch (Exception ex)
				{
					_logger.WriteLog("Failed to set refresh token.", ex);
				}
			}
		}

		/// <summary>
		/// Deletes the internal refresh token file.
		/// </summary>
		private void DeleteInternalRefreshToken()
		{
			lock (_refreshTokenLock)
			{
				try
				{
					var refreshTokenFile = Path.Combine(_appInfo.LocalStoragePath, RefreshTokenFileName);
					if (File.Exists(refreshTokenFile))
					{
						File.Delete(refreshTokenFile);
					}
				}
				catch (Exception ex)
				{
					_logger.WriteLog("Failed to delete refresh token.", ex);
				}
			}
		}

		/// <summary>
		/// Encrypts the specified content using the key and initialization vector (256 bit)
		/// </summary>
		/// <param name="content">The content to encrypt</param>
		/// <param name="key">The encryption key</param>
		/// <param name="iv">The initialisation vector</param>
		/// <returns>The encrypted bytes.</returns>
		private static byte[] Encrypt(string content, string key, string iv)
		{
			var keyBytes = Encoding.UTF8.GetBytes(key);
			var ivBytes = Encoding.UTF8.GetBytes(iv);

			var textBytes = Encoding.UTF8.GetBytes(content);
			return Encrypt(textBytes, keyBytes, ivBytes);
		}

		/// <summary>
		/// Encrypts the specified content using the key and initialization vector (256 bit)
		/// </summary>
		/// <param name="textBytes">The content to encrypt</param>
		/// <param name="key">The encryption key</param>
		/// <param name="iv">The initialisation vector</param>
		/// <returns>The encrypted bytes.</returns>
		private static byte[] Encrypt(byte[] textBytes, byte[] key, byte[] iv)
		{
			using (var myRijndael = new AesCryptoServiceProvider())
			{
				myRijndael.Key = key.Take(myRijndael.KeySize / 8).ToArray();
				myRijndael.IV = iv.Take(myRijndael.BlockSize / 8).ToArray();
				myRijndael.Mode = CipherMode.CBC;
				myRijndael.Padding = PaddingMode.PKCS7;

				using (var encryptor = myRijndael.CreateEncryptor(myRijndael.Key, myRijndael.IV))
				{
					// Create the streams used for encryption.
					using (var msEncrypt = new MemoryStream())
					{
						using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
						{
							csEncrypt.Write(textBytes, 0, textBytes.Length);
							csEncrypt.FlushFinalBlock();

							return msEncrypt.ToArray();
						}
					}
				}
			}
		}

		/// <summary>
		/// Decrypts the specified content using the key and initialization vector (256 bit)
		/// </summary>
		/// <param name="content">The content to decrypt</param>
		/// <param name="key">The encryption key</param>
		/// <param name="iv">The initialisation vector</param>
		/// <returns>The decrypted text.</returns>
		private static string Decrypt(byte[] content, string key, string iv)
		{
			var keyBytes = Encoding.ASCII.GetBytes(key);
			var ivBytes = Encoding.UTF8.GetBytes(iv);

			var decryptedBytes = Decrypt(content, keyBytes, ivBytes);

			return Encoding.UTF8.GetString(decryptedBytes).Trim('\0');
		}

		/// <summary>
		/// Decrypts the specified content using the key and initialization vector (256 bit)
		/// </summary>
		/// <param name="textBytes">The content to decrypt</param>
		/// <param name="key">The encryption key</param>
		/// <param name="iv">The initialisation vector</param>
		/// <returns>The decrypted bytes.</returns>
		private static byte[] Decrypt(byte[] textBytes, byte[] key, byte[] iv)
		{
			using (var myRijndael = new AesCryptoServiceProvider())
			{
				myRijndael.Key = key.Take(myRijndael.KeySize / 8).ToArray();
				myRijndael.IV = iv.Take(myRijndael.BlockSize / 8).ToArray();
				myRijndael.Mode = CipherMode.CBC;
				myRijndael.Padding = PaddingMode.PKCS7;

				// Create the streams used for decryption.
				using (var msDecrypt = new MemoryStream(textBytes))
				{
					using (var decryptor = myRijndael.CreateDecryptor(myRijndael.Key, myRijndael.IV))
					{
						using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
						{
							var resultBytes = new byte[textBytes.Length];
							csDecrypt.ReadAtLeast(resultBytes, textBytes.Length, false);

							return resultBytes;
						}
					}
				}
			}
		}
	}
}
