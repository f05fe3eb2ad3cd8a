/*
 * Works out which URLs of a media object point to its original file and its edited copy: when
 * OriginalUrl is set and differs from Url, Url is the edit; otherwise Url is the original and
 * there is no edit.
 */
using System;
using JetBrains.Annotations;
using MediaLibrary;
using Foundation;
using NullGuard;

namespace Amazon.CloudDrive.Services.FileSystem
{
	public static class MLMediaObjectExtensions
	{
		public static NSUrl OriginalPathUrl([AllowNull] this MLMediaObject mLMediaObject)
		{
			if (mLMediaObject is null)
				throw new ArgumentNullException(nameof(mLMediaObject));
			if (mLMediaObject.OriginalUrl is null
			    || mLMediaObject.OriginalUrl == mLMediaObject.Url)
				return mLMediaObject.Url ?? throw new InvalidOperationException();
			return mLMediaObject.OriginalUrl ??
			       throw new InvalidOperationException();
		}

		[CanBeNull]
		public static NSUrl EditedPathUrl([AllowNull] this MLMediaObject
			mLMediaObject)
		{
			if (mLMediaObject is null)
				throw new ArgumentNullException(nameof(mLMediaObject));
			// Objects carrying the RDMediaSpecialType attribute are reported as having no edited
			// copy, whatever their URLs.
			if (mLMediaObject.Attributes.TryGetValue(
				new NSString("RDMediaSpecialType"),
				out NSObject _))
				return null;
			if (mLMediaObject.OriginalUrl != null
			    && mLMediaObject.OriginalUrl != mLMediaObject.Url)
				return mLMediaObject.Url;
			return null;
		}
	}
}
