// Stand-in for the sqlite-net library the app used (a customised fork the registry does not serve):
// result codes and the exceptions it throws.
using System;

namespace SQLite
{
    public static class SQLite3
    {
        /// <summary>SQLite's primary result codes.</summary>
        public enum Result
        {
            OK = 0, Error, Internal, Perm, Abort, Busy, Locked, NoMem, ReadOnly, Interrupt, IOError, Corrupt, NotFound, Full,
            CantOpen, Protocol, Empty, Schema, TooBig, Constraint, Mismatch, Misuse, NoLfs, Auth, Format, Range, NotADb,
            Notice, Warning, Row = 100, Done = 101
        }

        /// <summary>SQLite's extended result codes (the constraint family; others show as numbers).</summary>
        public enum ExtendedResult
        {
            ConstraintCheck = 275, ConstraintCommitHook = 531, ConstraintForeignKey = 787, ConstraintFunction = 1043,
            ConstraintNotNull = 1299, ConstraintPrimaryKey = 1555, ConstraintTrigger = 1811, ConstraintUnique = 2067,
            ConstraintVTab = 2323, ConstraintRowId = 2579
        }
    }

    public class SQLiteException : Exception
    {
        public SQLiteException(SQLite3.Result result, SQLite3.ExtendedResult extendedResult, string message) : base(message)
        {
            Result = result;
            ExtendedResult = extendedResult;
        }

        public SQLite3.Result Result { get; }
        public SQLite3.ExtendedResult ExtendedResult { get; }
    }

    /// <summary>A UNIQUE or PRIMARY KEY constraint failed; Column is the (first) column the error names, when mapped.</summary>
    public class UniqueConstraintViolationException : SQLiteException
    {
        public UniqueConstraintViolationException(SQLite3.ExtendedResult extendedResult, string message, TableMapping.Column column)
            : base(SQLite3.Result.Constraint, extendedResult, message)
        {
            Column = column;
        }

        public TableMapping.Column Column { get; }
    }
}
