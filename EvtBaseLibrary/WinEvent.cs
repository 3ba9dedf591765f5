/*
 * Windows event record built on BaseEvent, with each named field held in an ObjectWrapper that is
 * created through AddNewField. Typed properties read and write through those wrappers. The copy
 * constructor shares the source event's wrappers instead of making new ones. The constructor that
 * takes a new description replaces only the Description wrapper, so the copy's description can
 * differ while every other field stays shared with the source.
 */
using System.Text;

namespace EvtBaseLibrary
{
    public enum EventLevel
    {
        AuditSuccess,
        AuditFailure,
        Error,
        Warning,
        Information,
        Comment
    }

    public class WinEvent : BaseEvent
    {
        #region Members
        private readonly ObjectWrapper _User;
        private readonly ObjectWrapper _Source;
        private readonly ObjectWrapper _Keywords;
        private readonly ObjectWrapper _Category;
        private readonly ObjectWrapper _LogName;
        private readonly ObjectWrapper _ComputerName;
        private readonly ObjectWrapper _RecordNumber;
        private readonly ObjectWrapper _EventType;
        private readonly ObjectWrapper _EventId;
        protected readonly ObjectWrapper _Description;
        #endregion

        #region Constructors
        /// <summary>
        /// Assigned to _BaseParamNames in every constructor; its eight names leave out RecordNumber
        /// and Description.
        /// </summary>
        static string[] _FieldList = new string[] { "LogName", "Source", "Category", "Keywords", "EventId", "EventType", "User", "ComputerName" };

        public WinEvent()
        {
            _BaseParamNames = _FieldList;
            // Each call fills a readonly field through out, which the language allows only inside
            // a constructor.
            AddNewField(out _EventId, "EventId");
            AddNewField(out _EventType, "EventType");
            AddNewField(out _RecordNumber, "RecordNumber");
            AddNewField(out _ComputerName, "ComputerName");
            AddNewField(out _LogName, "LogName");
            AddNewField(out _Category, "Category");
            AddNewField(out _Keywords, "Keywords");
            AddNewField(out _Description, "Description");
            AddNewField(out _Source, "Source");
            AddNewField(out _User, "User");
        }

        /// <summary>
        /// The wrappers are shared with winEvent, so setting a property on the copy also changes
        /// the original.
        /// </summary>
        public WinEvent(WinEvent winEvent) : base(winEvent)
        {
            _BaseParamNames = _FieldList;
            _EventId = winEvent._EventId;
            _EventType = winEvent._EventType;
            _RecordNumber = winEvent._RecordNumber;
            _ComputerName = winEvent._ComputerName;
            _LogName = winEvent._LogName;
            _Category = winEvent._Category;
            _Keywords = winEvent._Keywords;
            _Description = winEvent._Description;
            _Source = winEvent._Source;
            _User = winEvent._User;
        }

        public WinEvent(WinEvent winEvent, string newDescription) : this(winEvent)
        {
            // When the text is equal, the copy keeps sharing the original's Description wrapper.
            // Reading Description here can build the text and store it on that shared wrapper if
            // it was still null.
            if (Description == newDescription)
                return;

            //Create a customized copy of Description ObjectWrapper
            //This to preserve all remainings ObjectWrappers in Params list
            //used in calling base method ToCsvLine
            var newDescObjectWrapper = new ObjectWrapperImpl("Description", newDescription);

            //Set to this
            _Description = newDescObjectWrapper;

            //Refresh Params
            AddField(newDescObjectWrapper);
        }
        #endregion

        #region Properties
        public int EventId
        {
            get { return _EventId.IntValue; }
            set { _EventId.IntValue = value; }
        }

        public EventLevel EventType
        {
            // The cast needs the wrapper to hold an EventLevel or a boxed value of its underlying
            // type; anything else throws.
            get { return (EventLevel)_EventType.Value; }
            set { _EventType.Value = value; }
        }

        public long RecordNumber
        {
            get { return _RecordNumber.LongValue; }
            set { _RecordNumber.LongValue = value; }
        }

        public string ComputerName
        {
            get { return _ComputerName.StringValue; }
            set { _ComputerName.StringValue = value; }
        }

        public string LogName
        {
            get { return _LogName.StringValue; }
            set { _LogName.StringValue = value; }
        }

        public string Category
        {
            get { return _Category.StringValue; }
            set { _Category.StringValue = value; }
        }

        public string Keywords
        {
            get { return _Keywords.StringValue; }
            set { _Keywords.StringValue = value; }
        }

        public string Description
        {
            get 
            {
                // A null description is built once from Params, one line per parameter, and
                // stored, so later reads return the stored text; when there are no Params it
                // becomes "-".
                if (_Description.StringValue == null)
                {
                    if (Params != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var param in Params)   //Params are taken from template class
                            sb.AppendLine(param.ToString());
                        _Description.StringValue = sb.ToString();
                    }
                    else
                        _Description.StringValue = "-";
                }
                return _Description.StringValue;
            }
            // Setting null makes the next read rebuild the text from Params.
            set { _Description.StringValue = value; }
        }

        public string Source
        {
            get { return _Source.StringValue; }
            set { _Source.StringValue = value; }
        }

        public string User
        {
            get { return _User.StringValue; }
            set { _User.StringValue = value; }
        }
        #endregion

        public override string ToString()
        {
            // Reading Description here can build and store the description text as a side effect.
            return string.Format("{0} {1} {2} {3} {4} {5}", EventId, EventTime, EventType, Source, Category, Description).Truncate(159);
        }
    }
}
