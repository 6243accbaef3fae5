namespace DradaTra.Enums
{
    /// <summary>
    /// Stored in the calls table as its integer value.
    /// </summary>
    public enum CALL_HISTORY_TYPES { UNKNOWN, INCOMING, OUTGOING, MISSED, TRANSFERRED }
}
