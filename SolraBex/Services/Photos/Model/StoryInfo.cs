/*
 * Immutable description of one story as shown in the notification. It includes the thumbnail file
 * path that the stories cache deletes on purge.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Amazon.CloudDrive.Helpers;
    using JetBrains.Annotations;

    public sealed class StoryInfo
    {
        /// <summary>
        /// Orders by ActivationDate descending. The comparison is negated, so a later activation
        /// date sorts first.
        /// </summary>
        public static IComparer<StoryInfo> DefaultComparer { get; } =
            new ExpressionComparer<StoryInfo>((a, b) => DateTimeOffset.Compare(a.ActivationDate, b.ActivationDate) * -1);

        public StoryInfo(
            int month,
            int year,
            string name,
            string id,
            string thumbnailPath,
            DateTimeOffset activationDate,
            [CanBeNull] string subtitle)
        {
            // The subtitle may be null, but name, id and thumbnailPath must not be.
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (id == null) throw new ArgumentNullException(nameof(id));
            if (thumbnailPath == null) throw new ArgumentNullException(nameof(thumbnailPath));

            Month = month;
            Year = year;
            Name = name;
            Id = id;
            ThumbnailPath = thumbnailPath;
            ActivationDate = activationDate;
            // The fallback subtitle uses the current culture's abbreviated month name in upper
            // case; for example, month 3 and year 7 in an English culture give "MAR 7". A month
            // outside 1 to 13 makes GetAbbreviatedMonthName throw ArgumentOutOfRangeException.
            Subtitle = subtitle ??
                       $"{CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(month)} {year}"
                           .ToUpperInvariant();
        }

        public DateTimeOffset ActivationDate { get; }

        public int Month { get; }

        public int Year { get; }

        public string Name { get; }

        public string Id { get; }

        public string ThumbnailPath { get; }

        public string Subtitle { get; }
    }
}
