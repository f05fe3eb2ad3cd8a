/*
 * JSON model for one story in a stories page. It covers id, owner, cover photo, name, an optional
 * subtitle and its end and activation dates.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using JetBrains.Annotations;
    using Newtonsoft.Json;

    [ExcludeFromCodeCoverage]
    public sealed class StoryResponse
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "ownerId")]
        public string OwnerId { get; set; }

        [JsonProperty(PropertyName = "coverPhoto")]
        public string CoverPhoto { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [CanBeNull]
        [JsonProperty(PropertyName = "subtitle")]
        public string Subtitle { get; set; }

        /// <summary>
        /// These two dates are not nullable, so a missing field deserialises to
        /// default(DateTimeOffset).
        /// </summary>
        [JsonProperty(PropertyName = "endDate")]
        public DateTimeOffset EndDate { get; set; }

        [JsonProperty(PropertyName = "activationDate")]
        public DateTimeOffset ActivationDate { get; set; }
    }
}
