/*
 * Enums for a check's run stage and for its outcome.
 */
namespace VideoShow.check
{
    public enum CheckingStatus
    {
        NotStart, Ready, Running, Completed
    }

    public enum CheckingResultStatus
    {
        Unknown,
        WorkingWell, Exceptional
    }
}
