/*
 * Status of a single transfer item, from Pending through Ready, with Failed as the error state.
 */
namespace PackageAssistant.Data.Enums
{
    public enum TransferDataMessage
    {
        Pending,
        Downloading,
        Uploading,
        InProcess,
        Failed,
        Ready
    }
}
