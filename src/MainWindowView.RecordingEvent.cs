/*
 * Reacts to a realtime call event by showing or hiding the record controls, depending on whether
 * an answered call has a recording filename. It also tags the newest active call with the event's
 * ivrid and recorded flag.
 */
using System.Linq;
using System.Windows;
using ObservableImmutable;
using MilelixRealtimeAPI;
using DradaTra.Helpers;


namespace DradaTra
{
    public partial class MainWindowView
    {
        #region Helper Methods

        public void RecordButtonEvent(object sender, MilelixRealtimeResponseArgs e)
        {
            

            // When this setting is off the handler does nothing, so Record and UnRecord keep their
            // previous visibility.
            if (DradaTra.Properties.Settings.Default.SoftphoneMuteRecording)
            {
                dynamic data = e.Data;

                if (data.reason == "ANSWER")
                {
                    // The answered call is taken to be the last entry in ActiveCalls, and Last
                    // throws if the list is empty.
                    var currentCall = ActiveCalls.Last();

                    currentCall.ivrid = data.calls[0].data.ivrid;

                    // Only the first entry of data.calls is read.
                    if (string.IsNullOrEmpty(data.calls[0].data.recording.Filename.ToString()))
                    {

                        Record.Value = Visibility.Collapsed;

                        UnRecord.Value = Visibility.Collapsed;
                    }
                    else
                    {

                        Record.Value = Visibility.Visible;

                        UnRecord.Value = Visibility.Collapsed;
                        
                        
                        ActiveCalls.Last().isRecorded = true;

                    }

                }
                else if(data.reason == "HANGUP")
                {
                    
                    Record.Value = Visibility.Collapsed;

                    UnRecord.Value = Visibility.Collapsed;

                }
                

            }

        }
        #endregion
    }

}
