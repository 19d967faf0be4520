using System.Globalization;

namespace PRILALIO.SDK.Contracts.StandardConstantValues
{
    public static class Defaults
    {
        public static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
    }
}
