using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using EvtBaseLibrary;
using LogUILibrary.Models;

namespace HttpLogBrowser.Models
{
    /// <summary>
    /// The program's settings: the log profiles, the settings a new load starts from, the last log
    /// folder, the main window's place and the time selection.
    /// </summary>
    [DataContract]
    public class AppSettings : BaseSettings
    {
        public AppSettings()
        {
            InitProperties();
        }

        public static AppSettings GetDefaultInstance()
        {
            return (AppSettings)GetDefaultInstance(typeof(AppSettings));
        }

        protected override void InitProperties()
        {
            Profiles = new ObservableCollection<LoadIISLogsSettings>();
            DefaultHttpLogSettings = new LoadIISLogsSettings();
            DefaultWindowState = new DefaultWindowState();
            DefaultTimeSelection = new DefaultTimeSelection();
            base.InitProperties();
        }

        #region Properties
        [DataMember]
        public ObservableCollection<LoadIISLogsSettings> Profiles { get; set; }

        [DataMember]
        public LoadIISLogsSettings DefaultHttpLogSettings { get; set; }

        [DataMember]
        public string LogFolder { get; set; }

        [DataMember]
        public DefaultWindowState DefaultWindowState { get; set; }

        [DataMember]
        public DefaultTimeSelection DefaultTimeSelection { get; set; }
        #endregion
    }
}
