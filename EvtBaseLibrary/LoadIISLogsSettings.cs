using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace EvtBaseLibrary
{
    /// <summary>
    /// The settings of one web server log load, saved as a profile. Properties are virtual so a
    /// POCO view model can derive from it and notify their changes.
    /// </summary>
    [DataContract]
    public class LoadIISLogsSettings : BaseSettings
    {
        /// <summary>
        /// The static file extensions left out by default, as DefaultQueryTemplate filters them.
        /// </summary>
        public static readonly string[] _DefaultExcludedExtensions = new string[] { "css", "js", "png", "jpg", "ico", "svg", "axd", "gif", "woff", "woff2", "ttf", "eot" };

        public LoadIISLogsSettings()
        {
            InitProperties();
        }

        protected override void InitProperties()
        {
            base.InitProperties();
            InitDefaultLists();
        }

        /// <summary>
        /// ExcludedExtensions gets the default extensions and the other lists are emptied.
        /// </summary>
        public void InitDefaultLists()
        {
            LogFiles = new ObservableCollection<string>();
            ExcludedExtensions = new ObservableCollection<string>(_DefaultExcludedExtensions);
            ExcludedPaths = new ObservableCollection<string>();
            QueryParametersToExtract = new ObservableCollection<string>();
            CookiesToExtract = new ObservableCollection<string>();
        }

        #region Properties
        [DataMember]
        public virtual string Name { get; set; }

        [DataMember]
        public virtual string LogFolder { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public virtual bool WholeFolder { get; set; }

        [DataMember]
        public virtual ObservableCollection<string> LogFiles { get; set; }

        [DataMember]
        public virtual ObservableCollection<string> ExcludedExtensions { get; set; }

        [DataMember]
        public virtual ObservableCollection<string> ExcludedPaths { get; set; }

        [DataMember]
        public virtual ObservableCollection<string> QueryParametersToExtract { get; set; }

        [DataMember]
        public virtual ObservableCollection<string> CookiesToExtract { get; set; }

        [DataMember]
        public virtual string HostName { get; set; }

        [DataMember]
        [DefaultValue(30)]
        public virtual int DaysToAnalyze { get; set; }

        [DataMember]
        [DefaultValue(false)]
        public virtual bool IsDateLimit { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public virtual bool IgnoreAlwaysOnRequest { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public virtual bool ExtractGclid { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public virtual bool ExtractAdKeywords { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public virtual bool ExtractSearchKeywords { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public virtual bool IgnoreXArrLogIdVariable { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public virtual bool ExtractActiveSyncInfo { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public virtual bool ExtractASPSessionId { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public virtual bool ExtractPHPSessionId { get; set; }

        [DataMember]
        [DefaultValue(true)]
        public virtual bool ParseUserAgent { get; set; }

        [DataMember]
        [DefaultValue(false)]
        public virtual bool ClientIpReverseDns { get; set; }
        #endregion
    }
}
