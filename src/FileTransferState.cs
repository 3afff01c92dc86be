/*
 * Names four file transfer states, each pinned to an explicit integer value.
 */
namespace Daldevel.Wayk.Net
{
    public enum FileTransferState
    {
        Completed = 0,
        Active = 1,
        Canceled = 2,
        Paused = 3,
    }
}
