namespace DradaTra.Common.Enums
{
    /// <summary>
    /// Login status ids that the code sets by name; Offline is the status the exit dialog sends.
    /// </summary>
    public enum LoginStatus { Offline = 2 }
}
