using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Two operations are equal when they share the same FileRecord instance and, for the same hash
    /// type, equal hashes.
    /// </summary>
    public class CompareFileRecordAndFileHashOnOperations : IEqualityComparer<Operation>
    {
        public static readonly CompareFileRecordAndFileHashOnOperations Instance = new CompareFileRecordAndFileHashOnOperations();

        #region Implementation of IEqualityComparer<in FileOperation>

        public bool Equals([CanBeNull] Operation op1, [CanBeNull] Operation op2)
        {
            // A null operation or a null record never equals anything, not even another null.
            if (op1 == null)
            {
                return false;
            }

            if (op2 == null)
            {
                return false;
            }

            if (op1.FileRecord == null)
            {
                return false;
            }

            if (op2.FileRecord == null)
            {
                return false;
            }

            // This compares references, so two separate record objects for one path are unequal.
            if (op1.FileRecord != op2.FileRecord)
            {
                return false;
            }

            // this can result in two operations to be different even though the file is the same
            // there have been some annoying issues on running only one of the operations due to 
            // this comparison resulting in mis-matches. However, an operation may attempt to compare 
            // the cloud record and its file - considering this is more an issue in the hashing code
            // we can ignore these exceptions for now
            if (op1.FileHashType == op2.FileHashType)
            {
                // If the hash read is cancelled, the hashes are treated as matching.
                try
                {
                    if (!Equals(op1.FileHash, op2.FileHash))
                    {
                        return false;
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }

            return true;
        }

        public int GetHashCode(Operation obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj", "[NullGuard] obj is null.");
            }

            // Hashes only the record, which agrees with Equals because equal operations share one
            // record.
            return obj.FileRecord?.GetHashCode() ?? 0;
        }

        #endregion
    }
}
