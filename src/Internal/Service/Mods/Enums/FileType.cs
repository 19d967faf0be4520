/*
 * Kinds of mod file taken by the backend UploadFile and DeleteFile.
 */
namespace PRILALIO.SDK.Internal.Service.Mods.Enums
{
    internal enum FileType
    {
        Thumbnail,
        DescriptionImage,
        Screenshot,
        Content
    }
}
