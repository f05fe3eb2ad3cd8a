using System;
using System.Collections.Generic;
using System.Text;

namespace Amazon.CloudDrive.Helpers
{
	public static class NodeIdHelper 
	{
		/// <summary>
		/// Fixed namespace prefix for name-based ids; changing it changes every derived node id.
		/// </summary>
		private static readonly byte[] CloudDriveNamespaceUuid = new Guid("bc740765-8ad0-4b7c-b4aa-5e0de474acc5")
			.ToBigEndianByteArray();
		const int UuidSizeInBytes = 16;

		/// <summary>
		/// Guid.ToByteArray stores the first three fields little-endian. Reversing them gives the
		/// RFC 4122 network byte order, so ids match on any platform.
		/// </summary>
		public static byte[] ToBigEndianByteArray(this Guid value)
		{
			var uuidBytes = value.ToByteArray();
			if(BitConverter.IsLittleEndian)
			{
				Array.Reverse(uuidBytes, 0, 4);
				Array.Reverse(uuidBytes, 4, 2);
				Array.Reverse(uuidBytes, 6, 2);
			}
			return uuidBytes;
		}

		public static string GenerateNodeIdFromLocalId(string localId)
		{
			// Every local id is hashed under the same application id, so equal local ids always
			// map to equal node ids.
			return GenerateNodeIdFromApplicationIdAndLocalId("YOUR_CLIENT_ID", localId);
		}

		/// <summary>
		/// Builds a version 3 (MD5, name-based) UUID from namespace + appId + localId and returns
		/// it Base64Url-encoded. The same inputs always give the same id.
		/// </summary>
		public static string GenerateNodeIdFromApplicationIdAndLocalId(string appId, string localId)
		{
			var appIdBytes = System.Text.Encoding.UTF8.GetBytes(appId);
			var localIdBytes = Encoding.UTF8.GetBytes(localId);
			// Capacity is 16 namespace bytes plus both UTF-8 lengths, so the list never grows.
			var nameBytes = new List<byte>(UuidSizeInBytes + appIdBytes.Length+localIdBytes.Length);
			nameBytes.AddRange(CloudDriveNamespaceUuid);
			nameBytes.AddRange(appIdBytes);
			nameBytes.AddRange(localIdBytes);
			var hashBytes = nameBytes.ToArray().ToHash("MD5");
			// set the 4 most significant bits of the 7th byte to 0011 for version 3
			hashBytes[6] &= 0x0f; // mask off top 4 bits
			hashBytes[6] |= 0x30; // 0x30 = 0011 0000
			hashBytes[8] &= 0x3f; // set the 2 most significant bits of the 9th byte to 10 for IETF
			hashBytes[8] |= 0x80; // 0x80 = 1000 0000
			return hashBytes.ToBase64UrlString();
		}
	}
}
