namespace DradaTra.Interfaces
{
    /// <summary>
    /// Marks the root view model that AppBootstrapper resolves.
    /// </summary>
    public interface IShell
    {
    }
}
