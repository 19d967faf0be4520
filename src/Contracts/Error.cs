/*
 * An error in a result: a category, a sub-category value from the matching nested enum in Errors,
 * details and raw text. The constructors build it from a sub-category value or from category and
 * sub-category strings, and fall back to Undefined where a name does not resolve. The operators
 * compare an Error with a category or with a sub-category value, so callers can test it against
 * either kind of enum.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Contracts
{
    public class Error
    {
        public BaseCategory Category { get; private set; }

        public Enum SubCategory { get; private set; }

        public string Details { get; private set; }

        public string Raw { get; private set; }

        internal Error(string raw)
        {
            Category = BaseCategory.Undefined;
            SubCategory = BaseCategory.Undefined;
            Details = "";
            Raw = raw;
        }

        /// <summary>
        /// The category comes from the sub-category enum's type name: Errors.NotFound.NoMod has
        /// type name NotFound, which parses to BaseCategory.NotFound. A BaseCategory argument sets
        /// both parts to Undefined and drops the details. An enum whose type name is not a category
        /// name makes Enum.Parse throw ArgumentException.
        /// </summary>
        public Error(Enum subCategory, string details, string raw = "")
        {
            var enumTypeName = subCategory.GetType().Name;
            if (enumTypeName == "BaseCategory")
            {
                Category = BaseCategory.Undefined;
                SubCategory = BaseCategory.Undefined;
                Details = "";
                Raw = raw;
                return;
            }
            Category = (BaseCategory)Enum.Parse(typeof(BaseCategory), enumTypeName, true);
            SubCategory = subCategory;
            Details = details;
            Raw = raw;
        }

        /// <summary>
        /// Parsing ignores case: "notfound" and "nomod" give NotFound and NoMod. An unknown
        /// sub-category string keeps the category and sets SubCategory to Undefined. An unknown
        /// category string makes both Undefined. Details and raw are kept in every case.
        /// </summary>
        internal Error(string categoryString, string subCategoryString, string details, string raw)
        {
            try
            {
                Category = (BaseCategory) Enum.Parse(typeof(BaseCategory), categoryString, true);
                try
                {
                    // The nested enum is looked up by its reflection name, Errors+Category. For
                    // Undefined no such type exists, so GetType returns null and Enum.Parse throws
                    // into the fallback.
                    var categoryName = "PRILALIO.SDK.Contracts.Enums.Errors+" + Category.ToString();
                    SubCategory = (Enum) Enum.Parse(Type.GetType(categoryName), subCategoryString, true);
                }
                catch (Exception)
                {
                    SubCategory = BaseCategory.Undefined;
                }
            }
            catch (Exception)
            {
                Category = BaseCategory.Undefined;
                SubCategory = BaseCategory.Undefined;
            }
            Details = details;
            Raw = raw;
        }

        /// <summary>
        /// These overloads fit a BaseCategory argument more closely than the Enum ones, so
        /// comparing with a category checks only Category, whatever the sub-category.
        /// </summary>
        public static bool operator == (Error a, BaseCategory b) { return a.Category == b; }

        public static bool operator != (Error a, BaseCategory b) { return a.Category != b; }

        public static bool operator == (BaseCategory a, Error b) { return b.Category == a; }

        public static bool operator != (BaseCategory a, Error b) { return b.Category != a; }

        /// <summary>
        /// Equal when the sub-category has the same enum type and the same member name. Example: an
        /// Error parsed from "NotFound" and "NoMod" equals Errors.NotFound.NoMod. A null Enum
        /// matches only a null Error.
        /// </summary>
        public static bool operator == (Error a, Enum b)
        {
            if (b == null) { return ReferenceEquals(a, null); }
            return a.SubCategory.GetType() == b.GetType() && a.SubCategory.ToString() == b.ToString();
        }

        public static bool operator != (Error a, Enum b)
        {
            if (b == null) { return !ReferenceEquals(a, null); }
            return a.SubCategory.GetType() != b.GetType() || a.SubCategory.ToString() != b.ToString();
        }

        public static bool operator == (Enum a, Error b)
        {
            if (a == null) { return ReferenceEquals(b, null); }
            return b.SubCategory.GetType() == a.GetType() && b.SubCategory.ToString() == a.ToString();
        }

        public static bool operator != (Enum a, Error b)
        {
            if (a == null) { return !ReferenceEquals(b, null); }
            return b.SubCategory.GetType() != a.GetType() || b.SubCategory.ToString() != a.ToString();
        }

        /// <summary>
        /// An Enum argument is compared as a sub-category. Any other object is cast to Error and
        /// compared by reference, because no Error-to-Error operator is declared. A non-Error
        /// argument throws InvalidCastException.
        /// </summary>
        public override bool Equals(object obj) { return obj is Enum subCategory ? this == subCategory : this == (Error) obj; }

        /// <summary>
        /// The hash uses only the category and the sub-category name, so Details and Raw do not
        /// affect it. Example: NotFound with NoMod hashes the string "NotFoundNoMod".
        /// </summary>
        public override int GetHashCode() { return (Category + SubCategory.ToString()).GetHashCode(); }

        public override string ToString() { return $"{Category.ToString()}.{SubCategory.ToString()} - {Details} - {Raw}"; }
    }
}
