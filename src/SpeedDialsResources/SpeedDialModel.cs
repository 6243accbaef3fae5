/*
 * Data types for speed dials, plus the call that fetches free speed-dial numbers. SpeedDialItem
 * and SpeedDialContact hold entry fields. SpeedDialModel exposes a change-notifying list of items
 * and GetAvailableNumbers, which posts an empty body to the configured endpoint with the code in
 * the query string and reads the response's Data as integers. Errors go to debug output and become
 * an empty list, which is what the add-contact window receives in place of a failure.
 */
using Newtonsoft.Json;
using ObservableImmutable;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Windows.Controls;
using DradaTra.Helpers;
using DradaTra.Properties;

namespace DradaTra.SpeedDialsResources
{
    public class SpeedDialItem : INotifyPropertyChanged
    {
        /// <summary>
        /// ID, PhoneNumber and DestType have internal setters, so only code in this assembly can
        /// fill them.
        /// </summary>
        public int ID { get; internal set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public SPEED_CALL_TYPE Type { get; set; }
        public string Image { get; set; }
        public string ImageContact { get; set; }
        public string PhoneNumber { get; internal set; }
        public string DestType { get; internal set; }
        public string SpeedDialKey { get; set; }
        public string BusinessPhone { get; set; }
        public string HomePhone { get; set; }

        public string SpeedDialKeyToDisplay { get; set; }
        public string JobTitle { get; set; }
        public string Email { get; set; }
        public ObservableCollection<string> PhoneNumbers { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;


        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class SpeedDialModel : INotifyPropertyChanged
    {
        ObservableImmutableList<SpeedDialItem> speedDialList;
        public ObservableImmutableList<SpeedDialItem> SpeedDialList
        {
            get
            {
                return speedDialList;
            }

            // Replacing the whole list raises PropertyChanged for "SpeedDialList". Adding or
            // removing items inside the list does not go through this setter.
            set
            {
                speedDialList = value;
                OnPropertyChanged("SpeedDialList");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<int> GetAvailableNumbers(string code)
        {
            string api = Settings.Default.FreeSpeedDials;
            using (var client = new WebClient())
            {
                try
                {
                    Response tmpResponse = new Response();
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    // The code is inserted into the URL as given, and the form content type goes
                    // with an empty body.
                    string queryParams = $"?code={code}";
                    byte[] responseBytes = client.UploadData(api + queryParams, "POST", new byte[0]);
                    // Decoded with Encoding.Default, whereas the add-contact window decodes with
                    // UTF-8.
                    string response = Encoding.Default.GetString(responseBytes);
                    tmpResponse = JsonConvert.DeserializeObject<Response>(response);
                    // Data is used dynamically as a Json.NET token, so a JSON array such as [2, 4,
                    // 9] becomes the list {2, 4, 9}. A null or non-array Data throws, and the
                    // catch turns that into an empty list.
                    List<int> availableNumbersResult = (List<int>)((dynamic)tmpResponse.Data).ToObject<List<int>>();
                    return availableNumbersResult;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Exception in GetAvailableNumbers : {ex}");
                    // Every failure returns an empty list and never null, so callers that test for
                    // null still get a usable list.
                    return new List<int>();
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Flat contact record that keeps key, number, type and destination type as strings and IsBlf
    /// as an int.
    /// </summary>
    internal class SpeedDialContact
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string SpeedDialKey { get; set; }
        public string SpeedDialNumber { get; set; }
        public string Type { get; set; }
        public string DestType { get; set; }
        public int IsBlf { get; set; }
    }
}
