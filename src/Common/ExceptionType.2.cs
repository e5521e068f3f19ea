/*
 * Severity levels Info, Warn and Error with fixed values 0 to 2.
 */
namespace AlleRel.Common
{
    public enum ExceptionType
    {
        Info = 0,
        Warn = 1,
        Error = 2
    }
}
