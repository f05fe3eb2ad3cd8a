/*
 * Defines three serializable exception types for database failures, each with the four usual
 * constructors that pass their arguments straight to the base exception.
 * DatabaseRetryFailedException derives from Exception. DatabaseWriteLockTimeoutException and
 * DatabaseAlreadyInTransaction both derive from TimeoutException, so a catch block for
 * TimeoutException also catches those two.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class DatabaseRetryFailedException : Exception
    {
        public DatabaseRetryFailedException()
        {
        }

        public DatabaseRetryFailedException([NotNull] string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps innerException as the cause, so the underlying database error stays in the
        /// exception chain.
        /// </summary>
        public DatabaseRetryFailedException([NotNull] string message, [NotNull] Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that rebuilds the exception from SerializationInfo, so
        /// formatters that honour the Serializable attribute can deserialize this type.
        /// </summary>
        protected DatabaseRetryFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class DatabaseWriteLockTimeoutException : TimeoutException
    {
        public DatabaseWriteLockTimeoutException()
        {
        }

        public DatabaseWriteLockTimeoutException([NotNull] string message)
            : base(message)
        {
        }

        public DatabaseWriteLockTimeoutException([NotNull] string message, [NotNull] Exception innerException)
            : base(message, innerException)
        {
        }

        protected DatabaseWriteLockTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class DatabaseAlreadyInTransaction : TimeoutException
    {
        public DatabaseAlreadyInTransaction()
        {
        }

        public DatabaseAlreadyInTransaction([NotNull] string message)
            : base(message)
        {
        }

        public DatabaseAlreadyInTransaction([NotNull] string message, [NotNull] Exception innerException)
            : base(message, innerException)
        {
        }

        protected DatabaseAlreadyInTransaction(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
