/*
 * Treats media objects as equal when the paths of their OriginalPathUrl match and hashes that same
 * path, so hashed collections keep one entry per original file even when edited copies differ.
 */
using System.Collections.Generic;
using MediaLibrary;

namespace Amazon.CloudDrive.Services.FileSystem
{
	public class
		MLMediaObjectOriginalPathComparer : IEqualityComparer<MLMediaObject>
	{
		public bool Equals(MLMediaObject x, MLMediaObject y)
		{
			if (x is null)
				throw new System.ArgumentNullException(nameof(x));
			if (y is null)
				throw new System.ArgumentNullException(nameof(y));
			return x.OriginalPathUrl().Path == y.OriginalPathUrl().Path;
		}

		public int GetHashCode(MLMediaObject obj)
		{
			if (obj is null)
				throw new System.ArgumentNullException(nameof(obj));
			return obj.OriginalPathUrl().Path.GetHashCode();
		}
	}
}
