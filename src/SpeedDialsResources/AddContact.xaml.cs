/*
 * A window for adding or editing a personal speed-dial entry. On load it asks SpeedDialModel for
 * the free speed-dial numbers of the configured user code and fills the combo box, putting the
 * constructor's key first when one is given. The save handler checks that name and telephone are
 * filled, posts the entry as JSON to the upsert endpoint and, on a zero error code, reloads the
 * main window's speed dials and closes. The telephone box drops typed characters that the class
 * regex rejects. ForUpdate and SDID default to false and 0 and go into the query and the body, so
 * a caller editing an entry sets them before saving.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using DradaTra.Helpers;
using DradaTra.HelpWindows;
using DradaTra.Properties;

namespace DradaTra.SpeedDialsResources
{
    /// <summary>
    /// Interaction logic for AddContact.xaml
    /// </summary>
    public partial class AddContact : Window
    {
        /// <summary>
        /// Matches any character other than a digit, a dot or a hyphen, so "0-5.1" passes and "12a"
        /// is refused.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9.-]+");

        public ObservableCollection<int> AvailableSpeedDials { get; set; }
        public int SDKey { get; set; }
        public int SDID { get; set; }
        public bool ForUpdate { get; set; }

        /// <summary>
        /// -1 means no current key. Any other value is added to the front of the free numbers so an
        /// entry's own key stays selectable.
        /// </summary>
        public AddContact(int SDKey = -1)
        {
            InitializeComponent();
            Loaded += Window_Loaded;
            this.SDKey = SDKey;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SpeedDialModel speedDialModel = new SpeedDialModel();
            var availableSpeedDialsList = speedDialModel.GetAvailableNumbers(Settings.Default.MilelixUserCode);
            // The shown model returns an empty list rather than null when the request fails, so
            // this branch still runs then.
            if (availableSpeedDialsList != null)
            {
                // Example: free numbers [3, 5] and SDKey 7 give [7, 3, 5], and index 0 preselects
                // 7.
                if (SDKey != -1)
                    availableSpeedDialsList.Insert(0, SDKey);
                AvailableSpeedDials = new ObservableCollection<int>(availableSpeedDialsList);
                SDComboBox.ItemsSource = AvailableSpeedDials;
                SDComboBox.SelectedIndex = 0;
            }
        }

        private void Close_AddContact(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DialComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void UpsertSD_Click(object sender, RoutedEventArgs e)
        {
            string api = Settings.Default.SpeedDialUpsert;


            using (var client = new WebClient()) //WebClient
            {
                // Both checks return before any request is made, and the WebClient is still
                // disposed by the using block.
                if (string.IsNullOrEmpty(SDName.Text))
                {
                    AlertBox.Show("Softphone", "Required field Name cannot be empty");
                    return;
                }
                if (string.IsNullOrEmpty(SDTelephone.Text))
                {
                    AlertBox.Show("Softphone", "Required field Telephone cannot be empty");
                    return;
                }

                try
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // bool.ToString() sends "True" or "False".
                    string queryParams = string.Format("?authorizationCode={0}&forUpdate={1}&personalOnly=true",
                        Settings.Default.MilelixUserCode, ForUpdate.ToString());
                    // An empty or non-numeric combo text makes Convert.ToInt32 throw
                    // FormatException, which ends in the generic error message below.
                    int key = Convert.ToInt32(SDComboBox.Text);
                    // JavaScriptSerializer writes these members under the names as written here,
                    // such as myHotKey and phoneNumber.
                    var rawRequestData = new { ident = SDID, tableindex = 1, hotkeyID = 1, appID = 0, myHotKey = key, displayName = SDName.Text, destType = "0", phoneNumber = SDTelephone.Text };
                    var serializer = new JavaScriptSerializer();
                    var x = serializer.Serialize(rawRequestData);
                    byte[] requestDataBytes = Encoding.UTF8.GetBytes(x);

                    // UploadData throws WebException on a failed or non-success response, and the
                    // catch below handles it.
                    byte[] responseBytes = client.UploadData(api + queryParams, "POST", requestDataBytes);
                    string responseString = Encoding.UTF8.GetString(responseBytes);

                    Response d1 = JsonConvert.DeserializeObject<Response>(responseString);

                    // Only ErrorCode 0 counts as success; any other code keeps the window open and
                    // logs ErrorDesc.
                    if (d1.ErrorCode == 0)
                    {
                        AlertBox.Show("Softphone", "Speed Dial created Successfully");
                        // The cast throws if the main window is not a MainWindowView, and that
                        // exception also lands in the catch.
                        MainWindowView main = (MainWindowView)Application.Current.MainWindow;
                        main.LoadSpeedDials();
                        Close();
                    }
                    else
                    {
                        AlertBox.Show("Softphone", "Failed to create " + SDName.Text + "speed dial try again or contact our support team");
                        MilelixLogger.LOGGER.Info("SOFTPHONECARE Can't create contact - " + SDName.Text + " , Descript = " + d1.ErrorDesc);
                    }
                }
                catch (Exception ex)
                {
                    AlertBox.Show("Softphone", "Error: Please try again");
                    Debug.WriteLine("ERROR IN (UpsertSD_Click): " + ex);
                }
            }
        }

        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// Setting Handled to true keeps the typed text out of the box, so a key is kept only when
        /// every character in it is allowed.
        /// </summary>
        private void SDTelephone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }
    }
}
