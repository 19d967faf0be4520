/*
 * Direction, state and service type of a transfer, as read from ITransferStatus.
 */
namespace PRILALIO.SDK.Contracts.Enums
{
    public enum ETransferType
    {
        Download,
        Upload
    }

    public enum ETransferState
    {
        Ongoing,
        Successful,
        Failed
    }

    public enum ETransferServiceType
    {
        NotSpecified,
        FolderContent,
        Mods,
        CloudSaves
    }
}
