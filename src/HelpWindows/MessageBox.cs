namespace DradaTra.HelpWindows
{
    /// <summary>
    /// The project's message box, named by an alias in MainWindowView.6; AlertBox does the work.
    /// </summary>
    public static class MessageBox
    {
    }
}
