/*
 * Builds the JSON error body used by error responses from an error subcategory enum and a detail
 * text.
 */
using System;
using TinyJson;

namespace PRILALIO.SDK.Network.Util
{
    public static class ErrorExtensionMethods
    {
        public static string GenerateErrorBody(this Enum subCategory, string details)
        {
            // The Error is built only to get its category and subcategory names; the detail text
            // goes into the body directly.
            var err = new Contracts.Error(subCategory, details, "");

            var body = new Models.HTTPBodyBase
            {
                result = "Failure",
                error = new Models.HTTPBodyBaseError
                {
                    category = err.Category.ToString(),
                    subCategory = err.SubCategory.ToString(),
                    detail = details
                }
            };

            return body.ToJson();
        }
    }
}
