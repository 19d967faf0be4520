/*
 * Kind of one operation line of a patch.
 */
namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    internal enum PatchOperationType
    {
        Unknown,
        New,
        Patch,
        Delete,
        CreateDirectory,
        Symlink,
        UpdateFlags
    }
}
