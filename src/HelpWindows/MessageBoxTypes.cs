namespace DradaTra.HelpWindows
{
    public enum MessageBoxType { ConfirmationWithYesNo, ConfirmationWithYesNoCancel, Information, Error, Warning }

    /// <summary>
    /// AlertBox passes the value to its view model as ErrorIcon.
    /// </summary>
    public enum MessageBoxImage { None, Warning, NoInternet, UnregistereExtension, NoAudioDevice, UserNameOrPassIsIncorrect, IsAlreadyRunning, AnErrorHasOccured }

    public enum MessageBoxButton { OK, OKCancel, YesNo, YesNoCancel }

    public enum MessageBoxResult { None, OK, Cancel, Yes, No }
}
