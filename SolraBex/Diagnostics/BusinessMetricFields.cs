/*
 * Keys for a business metric record, used as the dictionary key in
 * IMetricsDatabase.AddBusinessMetric. They cover identity, session times, client, device, event
 * and file fields.
 */
namespace Amazon.CloudDrive.Diagnostics
{
  public enum BusinessMetricFields
  {
    CUSTOMER_ID,
    SESSION_ID,
    START_DATETIME_UTC,
    END_DATETIME_UTC,
    CLIENT_ID,
    CLIENT_VERSION,
    CLIENT_TAG,
    DEVICE_PLATFORM,
    DEVICE_VERSION,
    DEVICE_MODEL,
    DEVICE_SERIAL_NUMBER,
    EVENT_NAME,
    FILE_EXTENSION,
    FILE_SIZE_BYTES,
    PAGE_NAME,
    FILE_DURATION,
    EVENT_TAG,
    EVENT_COUNT,
    STATUS
  }
}
