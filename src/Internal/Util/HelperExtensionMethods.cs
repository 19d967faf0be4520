/*
 * Small extension helpers: one lets a task run without being awaited, and the others parse strings
 * into bool, DateTime and int, returning a fallback instead of throwing.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Enums;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class HelperExtensionMethods
    {
        /// <summary>
        /// Returns at once; the attached continuation does nothing and runs only when the task
        /// faults.
        /// </summary>
        internal static void Forget(this Task task)
        {
            task.ContinueWith(t => { }, TaskContinuationOptions.OnlyOnFaulted);
        }

        internal static bool ParseBool(this string value)
        {
            // Only the exact strings "true" and "1" give true; "True", "yes" and null all give
            // false.
            return value != null && (value == "true" || value == "1");
        }

        /// <summary>
        /// Parses with the kit's default culture. Null input returns null silently; unparsable
        /// input returns null and, when a logger is given, logs an error naming the service, the
        /// function and the value.
        /// </summary>
        internal static DateTime? ParseDateTime(this string input, string functionName, string timeDescriptor, string serviceName, ILogger logger = null, FlowData fd = null)
        {
            if (input == null)
            {
                return null;
            }

            DateTime dt;
            if (DateTime.TryParse(input, StandardConstantValues.Defaults.Culture, DateTimeStyles.None, out dt))
            {
                return dt;
            }

            if (logger != null)
            {
                logger.Log(string.Format(StandardConstantValues.Defaults.Culture, "Error parsing {0} in {1}.{2} result. Invalid format: {3}", timeDescriptor, serviceName, functionName, input), LogLevel.L3_Error, fd);
            }

            return null;
        }

        /// <summary>
        /// Returns defaultValue, -1 unless one is given, for null, non-numeric or out-of-range
        /// text; "42" gives 42, "4x" gives -1.
        /// </summary>
        internal static Int32 ParseIntOrDefault(this string value, Int32 defaultValue = -1)
        {
            Int32 result;
            if (!Int32.TryParse(value, out result))
            {
                return defaultValue;
            }
            return result;
        }
    }
}
