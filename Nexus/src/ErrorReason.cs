/*
 * Result codes with Success at zero and the five failure kinds numbered one through five.
 */
namespace Nexus
{
    public enum ErrorReason
    {
        Success = 0,
        ClientError,
        ServerError,
        TransferError,
        NoLongerAvailableError,
        InvalidError
    }
}
