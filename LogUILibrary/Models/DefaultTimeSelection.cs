/*
 * Holds persistable time-range settings that store From and To as day offsets from today plus a
 * time of day, so a saved range moves with the current date. The DefaultValue attributes are
 * metadata only and set no starting values.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace LogUILibrary.Models
{
    [DataContract]
    public class DefaultTimeSelection : ITimeSelectionSettings
    {
        [DataMember]
        [DefaultValue(-7)]
        private int FromDays { get; set; }

        private DateTime _From;
        [DataMember]
        public DateTime From
        {
            get
            {
                var time = _From;
                // For example, setting From to three days before today at 08:00 stores FromDays as
                // -3; read on any later day, it gives that day minus three days, at 08:00.
                return DateTime.Today.Date.AddDays(FromDays) + time.TimeOfDay;
            }
            set
            {
                _From = value;
                // The getter uses only the time of day of _From; its date survives only as
                // FromDays.
                FromDays = (value.Date - DateTime.Today).Days;
            }
        }

        [DataMember]
        [DefaultValue("7.00:00:00")]
        public TimeSpan TimeLength { get; set; }
        [DataMember]
        [DefaultValue("SinceTimePeriod")]
        public TimeSelectionModes TimeSelectionMode { get; set; }

        private DateTime _To;
        [DataMember]
        public DateTime To
        {
            get
            {
                var time = _To;
                return DateTime.Today.Date.AddDays(ToDays) + time.TimeOfDay;
            }
            set
            {
                _To = value;
                ToDays = (value.Date - DateTime.Today).Days;
            }
        }
        [DataMember]
        [DefaultValue(0)]
        public int ToDays { get; set; }
    }
}
