/*
 * Stores an event's fields as named wrapper objects and exposes them through several views.
 * BaseEvent keeps one wrapper per field. _AllParams orders the wrappers by name for positional and
 * name access, while the dynamic parameters also sit in _Params for insertion order and in
 * _NamedParams for name lookup. ParamList, ParamNameList and NamedParamsDictionary hold references
 * to those collections and read them on each call, so they reflect later additions, renames and
 * value changes. Every mutation must update each collection that holds the wrapper, which is why
 * additions go through AddDynamicField and renames through RenameParam.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace EvtBaseLibrary
{
    /// <summary>
    /// Row access shared by filters: fields can be read by position or by name, and
    /// TryGetParamValue reports absence instead of throwing.
    /// </summary>
    public abstract class LogRow : ILogRow
    {
        /// <summary>
        /// Both indexers can be written; BaseEvent's name setter adds unknown names, while
        /// DataRowEvent writes straight to its DataRow.
        /// </summary>
        public abstract object this[int columnIndex] { get; set; }

        public abstract object this[string columnName] { get; set; }

        public abstract bool TryGetParamValue(string paramName, out object value);

        /// <summary>
        /// Bounds the valid positions for GetFieldName, GetValue and the position indexer: 0
        /// through FieldCount - 1.
        /// </summary>
        public abstract int FieldCount { get; }

        public abstract string GetFieldName(int columnIndex);

        public abstract object GetValue(int columnIndex);
    }

    /// <summary>
    /// Holds every field in _AllParams, sorted by name; dynamic parameters are also kept in
    /// insertion order in _Params and by name in _NamedParams, and all three refer to the same
    /// wrapper objects.
    /// </summary>
    public class BaseEvent : LogRow, IBaseEvent
    {

        /// <summary>
        /// Empty by default, so BaseParamNames returns a zero-length array unless a derived class
        /// assigns this field.
        /// </summary>
        protected string[] _BaseParamNames = new string[0];


        /// <summary>
        /// Every field, fixed and dynamic, keyed by name; SortedList allows both key lookup and
        /// index access in sorted key order, and the positional members rely on that order.
        /// </summary>
        protected SortedList<string, ObjectWrapper> _AllParams = new SortedList<string, ObjectWrapper>();
        /// <summary>
        /// Dynamic parameters only, keyed by name; fixed fields such as EventTime are never added
        /// here.
        /// </summary>
        protected SortedDictionary<string, ObjectWrapper> _NamedParams = new SortedDictionary<string, ObjectWrapper>();

        /// <summary>
        /// Dynamic parameters in the order they were added; Params and ParamNames index into this
        /// list.
        /// </summary>
        List<ObjectWrapper> _Params;

        /// <summary>
        /// Created once in the constructor around the live collections and handed out by the
        /// properties, so callers always get the same view objects.
        /// </summary>
        ParamList _ParamList;
        ParamNameList _ParamNameList;
        NamedParamsDictionary _NamedParamsDictionary;


        /// <summary>
        /// Kept as a direct reference so EventTime reads and writes skip the name lookup; the same
        /// wrapper is also the EventTime entry in _AllParams.
        /// </summary>
        ObjectWrapper _EventTime;


        /// <summary>
        /// EventTime is registered before _Params exists, so it goes only into _AllParams and never
        /// counts as a dynamic parameter.
        /// </summary>
        public BaseEvent()
        {
            AddNewField(out _EventTime, "EventTime");
            _Params = new List<ObjectWrapper>();
            _ParamList = new ParamList(_Params);
            _ParamNameList = new ParamNameList(_Params);
            _NamedParamsDictionary = new NamedParamsDictionary(_NamedParams);
        }

        /// <summary>
        /// Shares the source's collections rather than copying them, so parameter changes made
        /// through either event show in both.
        /// </summary>
        public BaseEvent(BaseEvent baseEvent)
        {
            // _EventTime points to the source's wrapper, so an EventTime change through either
            // event reaches both.
            AddField(_EventTime = baseEvent._EventTime);
            _AllParams = baseEvent._AllParams;
            _NamedParams = baseEvent._NamedParams;
            _Params = baseEvent._Params;
            _ParamList = baseEvent._ParamList;
            _ParamNameList = baseEvent._ParamNameList;
            _NamedParamsDictionary = baseEvent._NamedParamsDictionary;
        }

        public virtual DateTime EventTime { get { return _EventTime.DateTimeValue; } set { _EventTime.DateTimeValue = value; } }

        /// <summary>
        /// Returns the SortedList's value view in name order, not a copy, so it also shows fields
        /// added later.
        /// </summary>
        public virtual ICollection<ObjectWrapper> GetFields()
        {
            return _AllParams.Values;
        }

        public override string GetFieldName(int columnIndex)
        {
            // Positions follow the name order of _AllParams, not insertion order, so EventTime's
            // position moves with the other names.
            return _AllParams.Values[columnIndex].FieldName;
        }

        /// <summary>
        /// Example: with fields EventTime and Level, adding a parameter Alpha moves EventTime from
        /// index 0 to 1, so indices must not be kept across additions.
        /// </summary>
        public override object GetValue(int columnIndex)
        {
            return _AllParams.Values[columnIndex].Value;
        }

        public virtual string[] BaseParamNames {
            get { return _BaseParamNames; }
        }

        /// <summary>
        /// Lists dynamic parameter names only, in insertion order; EventTime is not included.
        /// </summary>
        public virtual IList<string> ParamNames
        {
            get { return _ParamNameList; }
        }

        public virtual IParamList Params
        {
            get { return _ParamList; }
        }

        /// <summary>
        /// Sorted by name, unlike Params and ParamNames, so enumeration order here can differ from
        /// theirs.
        /// </summary>
        public virtual IDictionary<string, object> NamedParams
        {
            get { return _NamedParamsDictionary; }
        }

        /// <summary>
        /// Removes dynamic parameters from _AllParams by name first, so fixed fields such as
        /// EventTime survive.
        /// </summary>
        private void ClearDynamicParams()
        {
            foreach (var objectWrapper in _Params)
            {
                // Removal by name must happen while _Params still lists the wrappers; clearing
                // _Params first would leave them behind in _AllParams.
                _AllParams.Remove(objectWrapper.FieldName);
            }
            _Params.Clear();
            _NamedParams.Clear();
        }

        /// <summary>
        /// Reads the other event through its virtual Params and ParamNames, so a DataRowEvent
        /// source supplies its row items and its name list. New wrappers are made, so later edits
        /// to either event do not affect the other, and EventTime is not copied.
        /// </summary>
        protected void CopyParams(BaseEvent otherEvent)
        {            
            ClearDynamicParams();
            for (int i = 0; i < otherEvent.Params.Count; i++)
            {
                AddDynamicField(new ObjectWrapperImpl() { FieldName = otherEvent.ParamNames[i], Value = otherEvent.Params[i] });
            }            
        }

        /// <summary>
        /// Either overwrites values one by one when the counts match, or fills an empty event with
        /// names Param1, Param2 and so on; any other count throws.
        /// </summary>
        public void SetParams(List<object> newParams)
        {
            // Equal counts include zero on both sides, which changes nothing. With two parameters,
            // a three-item list throws rather than appending the extra item.
            if (_Params.Count == newParams.Count)
            {
                for (int i = 0; i < _Params.Count; i++)
                {
                    _Params[i].Value = newParams[i];
                }

            }
            else if (_Params.Count == 0)
            {
                for (int i = 0; i < newParams.Count; i++)
                {
                    AddDynamicField(new ObjectWrapperImpl() { FieldName = string.Format("Param{0}", i + 1), Value = newParams[i] });
                }
            }
            else throw new Exception("Invalid param list");
        }
           
        /// <summary>
        /// Mirrors SetParams: equal counts rename in place through RenameParam, an empty event gets
        /// null-valued parameters with these names, and any other count throws.
        /// </summary>
        public void SetParamNames(List<string> paramNames)
        {
            if (_Params.Count == paramNames.Count)
            {
                for (int i = 0; i < _Params.Count; i++)
                {
                    RenameParam(i, paramNames[i]);
                }

            }
            else if (_Params.Count == 0)
            {
                for (int i = 0; i < paramNames.Count; i++)
                {
                    AddDynamicField(new ObjectWrapperImpl() { FieldName = paramNames[i], Value = null });
                }
            }
            else throw new Exception("Invalid param name list");
        }


        /// <summary>
        /// Uses the indexer, so a field whose name already exists replaces the old entry instead of
        /// throwing.
        /// </summary>
        protected void AddField(ObjectWrapper field)
        {
            _AllParams[field.FieldName] = field;
        }

        /// <summary>
        /// The out parameter lets a caller keep its own reference to the new wrapper, as the
        /// constructor does for _EventTime, while the wrapper is also registered under its name.
        /// </summary>
        protected void AddNewField(out ObjectWrapper field, string fieldName)
        {
            field = new ObjectWrapperImpl() { FieldName = fieldName };
            _AllParams[field.FieldName] = field;
        }

        /// <summary>
        /// The name must not already be in _AllParams. With a duplicate, the two name-keyed maps
        /// would replace the earlier entry while _Params kept both, and the views would disagree.
        /// </summary>
        protected void AddDynamicField(ObjectWrapper field)
        {
            AddField(field);
            _Params.Add(field);
            _NamedParams[field.FieldName] = field;
        }

        public override int FieldCount
        {
            get { return _AllParams.Count; }
        }

        /// <summary>
        /// Counts dynamic parameters only; FieldCount also includes fixed fields such as EventTime.
        /// </summary>
        public int ParamCount
        {
            get { return _Params.Count; }
        }

        /// <summary>
        /// Both maps are keyed by name, so the old key is removed before renaming.
        /// </summary>
        public void RenameParam(int paramOrder, string newParamName)
        {
            // An out-of-range order throws here, before either map is touched, so the event is
            // left unchanged.
            var objectWrapper = _Params[paramOrder];
            _NamedParams.Remove(objectWrapper.FieldName);
            _AllParams.Remove(objectWrapper.FieldName);
            objectWrapper.FieldName = newParamName;
            _NamedParams[objectWrapper.FieldName] = objectWrapper;
            _AllParams[objectWrapper.FieldName] = objectWrapper;
        }

        /// <summary>
        /// The new value is stored as a string, replacing whatever type the parameter held.
        /// </summary>
        public void ChangeParam(int paramOrder, string newParamName, string newParamValue)
        {
            RenameParam(paramOrder, newParamName);
            _Params[paramOrder].Value = newParamValue;
        }

        public void AddParam(object paramValue)
        {
            // The number is one past the current count, so on an event with two parameters the
            // default name is Param3; if that name is taken, the overload prefixes underscores.
            AddParam(string.Format("Param{0}", _Params.Count + 1), paramValue);
        }

        /// <summary>
        /// On a name clash, underscores are prefixed until free, so adding "Level" twice gives
        /// "Level" and "_Level".
        /// </summary>
        public void AddParam(string paramName, object paramValue)
        {
            ObjectWrapper objectWrapper;
            // The check runs against _AllParams, so fixed names clash too: adding EventTime as a
            // parameter creates _EventTime.
            if (!_AllParams.TryGetValue(paramName, out objectWrapper))
            {
                AddDynamicField(new ObjectWrapperImpl() { FieldName = paramName, Value = paramValue });
            }
            else
            {
                AddParam("_" + paramName, paramValue);
            }
        }

        /// <summary>
        /// Uses the same name order as GetFieldName; an index outside 0 to FieldCount - 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override object this[int columnIndex]
        {
            get { return _AllParams.Values[columnIndex].Value; }
            set { _AllParams.Values[columnIndex].Value = value; }
        }

        public override object this[string columnName]
        {
            // A missing name throws KeyNotFoundException; TryGetParamValue is the non-throwing
            // alternative.
            get { return _AllParams[columnName].Value; }
            // Setting an unknown name adds it as a new dynamic parameter rather than throwing.
            set
            {
                if (_AllParams.ContainsKey(columnName))
                {
                    _AllParams[columnName].Value = value;
                }
                else
                {
                    AddParam(columnName, value);
                }
            }
        }

        /// <summary>
        /// Searches all fields, fixed ones included, and can return true with a null value when the
        /// stored value is null.
        /// </summary>
        public override bool TryGetParamValue(string paramName, out object value)
        {
            ObjectWrapper objectWrapper;
            if (_AllParams.TryGetValue(paramName, out objectWrapper))
            {
                value = objectWrapper.Value;
                return true;
            }
            value = null;
            return false;
        }
    }

    /// <summary>
    /// Yields parameter values in insertion order and reads the list live, so changes during
    /// enumeration show up.
    /// </summary>
    class ParamEnumerator : IEnumerator<object>
    {
        /// <summary>
        /// Holds the list itself, not a copy, so Count is read again on each MoveNext.
        /// </summary>
        IList<ObjectWrapper> _Parameters;
        /// <summary>
        /// -1 means before the first item, and reading Current there throws; past the end, MoveNext
        /// leaves the position on the last item.
        /// </summary>
        Int32 _iCurrentPosition = -1;

        public ParamEnumerator(IList<ObjectWrapper> parameters)
        {
            _Parameters = parameters;
        }

        #region IEnumerator Members

        public object Current
        {
            get { return _Parameters[_iCurrentPosition].Value; }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Example: with three items, the first three calls move the position to 0, 1 and 2 and
        /// return true, and the fourth returns false without moving.
        /// </summary>
        public bool MoveNext()
        {
            if (_iCurrentPosition < (_Parameters.Count - 1))
            {
                _iCurrentPosition++;
                return true;
            }
            return false;
        }


        public void Reset()
        {
            this._iCurrentPosition = -1;
        }

        #endregion
    }

    /// <summary>
    /// Walks the list the same way as ParamEnumerator but yields names; the non-generic Current is
    /// written out separately because the generic one returns string.
    /// </summary>
    class ParamNameEnumerator : IEnumerator<string>
    {
        IList<ObjectWrapper> _Parameters;
        Int32 _iCurrentPosition = -1;

        public ParamNameEnumerator(IList<ObjectWrapper> parameters)
        {
            _Parameters = parameters;
        }

        #region IEnumerator Members

        public string Current
        {
            get { return _Parameters[_iCurrentPosition].FieldName; }
        }

        object IEnumerator.Current
        {
            get { return _Parameters[_iCurrentPosition].FieldName; }
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            if (_iCurrentPosition < (_Parameters.Count - 1))
            {
                _iCurrentPosition++;
                return true;
            }
            return false;
        }


        public void Reset()
        {
            this._iCurrentPosition = -1;
        }

        #endregion
    }


    /// <summary>
    /// The parameter names in insertion order, read live from the wrappers; it cannot be changed
    /// through this list.
    /// </summary>
    public class ParamNameList : IList<string>
    {
        /// <summary>
        /// The same list as BaseEvent's _Params, so renames show here at once.
        /// </summary>
        IList<ObjectWrapper> _Parameters;

        public ParamNameList(IList<ObjectWrapper> parameters)
        {
            _Parameters = parameters;
        }

        public string this[int index]
        {
            get { return _Parameters[index].FieldName; }
            set { throw new NotSupportedException(); }
        }

        public int Count
        {
            get { return _Parameters.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Compares names with ordinal, case-sensitive equality and returns the first match, or -1
        /// when none matches.
        /// </summary>
        public int IndexOf(string item)
        {
            for (int i = 0; i < _Parameters.Count; i++)
            {
                if (_Parameters[i].FieldName == item)
                    return i;
            }
            return -1;
        }

        public bool Contains(string item)
        {
            return IndexOf(item) >= 0;
        }

        /// <summary>
        /// Writes Count names starting at arrayIndex with no bounds check, so a short array throws
        /// IndexOutOfRangeException after part of the copy is done.
        /// </summary>
        public void CopyTo(string[] array, int arrayIndex)
        {
            for (int i = 0; i < _Parameters.Count; i++)
            {
                array[arrayIndex + i] = _Parameters[i].FieldName;
            }
        }

        public IEnumerator<string> GetEnumerator()
        {
            return new ParamNameEnumerator(_Parameters);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ParamNameEnumerator(_Parameters);
        }

        /// <summary>
        /// Every mutator throws, matching IsReadOnly; names change only through BaseEvent's
        /// methods.
        /// </summary>
        public void Add(string item) { throw new NotSupportedException(); }
        public void Insert(int index, string item) { throw new NotSupportedException(); }
        public bool Remove(string item) { throw new NotSupportedException(); }
        public void RemoveAt(int index) { throw new NotSupportedException(); }
        public void Clear() { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The dynamic parameters by name, read live from the wrappers; reading a missing name throws
    /// KeyNotFoundException, and values can be changed but not added or removed.
    /// </summary>
    public class NamedParamsDictionary : IDictionary<string, object>
    {
        /// <summary>
        /// BaseEvent's own _NamedParams, not a copy, so renames and additions made there show here.
        /// </summary>
        IDictionary<string, ObjectWrapper> _NamedParams;

        public NamedParamsDictionary(IDictionary<string, ObjectWrapper> namedParams)
        {
            _NamedParams = namedParams;
        }

        public object this[string key]
        {
            get { return _NamedParams[key].Value; }
            // Setting writes the wrapper's value, so the change also shows in Params and the name
            // indexer; a missing key throws instead of adding an entry.
            set { _NamedParams[key].Value = value; }
        }

        public ICollection<string> Keys
        {
            // Returns the dictionary's own key collection, which follows later renames.
            get { return _NamedParams.Keys; }
        }

        public ICollection<object> Values
        {
            // Built as a new list on each call, so it is a snapshot in key order.
            get { return _NamedParams.Values.Select(x => x.Value).ToList(); }
        }

        public int Count
        {
            get { return _NamedParams.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool ContainsKey(string key)
        {
            return _NamedParams.ContainsKey(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            ObjectWrapper objectWrapper;
            // A failed lookup leaves objectWrapper null, so a missing key also makes the return
            // value false.
            value = _NamedParams.TryGetValue(key, out objectWrapper) ? objectWrapper.Value : null;
            return objectWrapper != null;
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            object value;
            // Values are compared with object.Equals, so a null stored value matches a pair whose
            // value is null.
            return TryGetValue(item.Key, out value) && Equals(value, item.Value);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            // Copies in key order with no bounds check on the target array.
            foreach (var item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            // Projects lazily, so each pair reads the wrapper's value at the moment enumeration
            // reaches it.
            return _NamedParams.Select(x => new KeyValuePair<string, object>(x.Key, x.Value.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(string key, object value) { throw new NotSupportedException(); }
        public void Add(KeyValuePair<string, object> item) { throw new NotSupportedException(); }
        public bool Remove(string key) { throw new NotSupportedException(); }
        public bool Remove(KeyValuePair<string, object> item) { throw new NotSupportedException(); }
        public void Clear() { throw new NotSupportedException(); }
    }


    public class ParamList : IParamList
    {
        /// <summary>
        /// The same list as BaseEvent's _Params, in insertion order.
        /// </summary>
        IList<ObjectWrapper> _Parameters;

        public ParamList(IList<ObjectWrapper> parameters)
        {
            _Parameters = parameters;
        }

        /// <summary>
        /// Reads and writes go to the shared wrapper, so a value set here shows in NamedParams and
        /// the name indexer.
        /// </summary>
        public object this[int index]
        {
            get { return _Parameters[index].Value; }
            set { _Parameters[index].Value = value; }
        }

        public int Count
        {
            get { return _Parameters.Count; }
        }


        public IEnumerator<object> GetEnumerator()
        {
            return new ParamEnumerator(_Parameters);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ParamEnumerator(_Parameters);
        }

    }
}
