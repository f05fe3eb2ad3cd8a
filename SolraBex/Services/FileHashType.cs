/*
 * Hash algorithm of a file checksum: MD5, CRC32, or Unknown.
 */
namespace Amazon.CloudDrive.Services {
    public enum FileHashType {
        Unknown,
        MD5,
        CRC32
    }
}
