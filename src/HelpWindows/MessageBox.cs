namespace DradaTra.HelpWindows
{
    /// <summary>
    /// The project's message box, named by an alias in MainWindowView.Calls.cs; AlertBox does the work.
    /// </summary>
    public static class MessageBox
    {
    }
}
