/*
 * Exposes the byte counts carried by the delta and replica transferred events.
 */
namespace EvreVex.Sync.Messages.Interfaces
{
    public interface IBitsTransferSizeInfo
    {
        long BytesTotal { get; set; }

        long BytesTransferred { get; set; }
    }
}
