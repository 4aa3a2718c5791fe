/*
 * Three severity levels an install stage can carry.
 */
namespace SylaRel
{
    public enum StageSeverity
    {
        Critical,
        Optional,
        IgnoreFailure
    }
}
