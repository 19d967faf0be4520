/*
 * Base result of SDK calls, holding a success flag, an error and a request id.
 */
using System;

namespace PRILALIO.SDK.Contracts
{
    public class Result
    {
        public string RequestId { get; set; }

        public bool Success { get; set; }

        public Error Error { get; set; }

        public Result() { }

        // Copy constructor
        public Result(Result result)
        {
            // The source's Error reference is shared, so both results point to the same Error
            // object.
            RequestId = result.RequestId;
            Success = result.Success;
            Error = result.Error;
        }

        public static Result ResultSuccessful()
        {
            return new Result { Success = true };
        }

        public T CastTo<T>() where T : Result
        {
            // T needs a public parameterless constructor, or CreateInstance throws
            // MissingMethodException. Only the three base members are copied, and T's own members
            // keep their default values.
            T value = Activator.CreateInstance<T>();
            value.Error = Error;
            value.RequestId = RequestId;
            value.Success = Success;
            return value;
        }
    }
}
