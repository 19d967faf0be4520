/*
 * Exception types of the SDK. PlatypatchException only wraps a message and an optional inner
 * exception. ExceptionWithSubCategory carries an error sub-category and turns into a failed
 * Result, whose Error takes its category from the enum type of that sub-category.
 */
using System;

namespace PRILALIO.SDK.Contracts.Exceptions
{
    public class PlatypatchException : Exception
    {
        public PlatypatchException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>
    /// Exception that carries the error sub-category its result is to report.
    /// </summary>
    public class ExceptionWithSubCategory : Exception
    {
        public Enum SubCategory { get; }

        public ExceptionWithSubCategory(Enum subCategory, string message) : base(message)
        {
            SubCategory = subCategory;
        }

        public Result ToResult()
        {
            return new Result { Success = false, Error = new Error(SubCategory, Message) };
        }
    }
}
