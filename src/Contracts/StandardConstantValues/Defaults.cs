/*
 * Holds the kit's default culture, the invariant culture, so culture-dependent results do not
 * change with the machine's locale.
 */
using System.Globalization;

namespace PRILALIO.SDK.Contracts
{
    public static class StandardConstantValues
    {
        public static class Defaults
        {
            public static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
        }
    }
}
