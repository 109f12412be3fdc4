/*
 * Outcome codes: None (-1) when no result is set, Success (0), Failed (1).
 */
namespace StdbUpdateUsingCabs
{
    public enum InstallResult
    {
        None = -1,
        Success = 0,
        Failed = 1
    }
}
