namespace EvtBaseLibrary
{
    /// <summary>
    /// Base for common Row In Event Log
    /// </summary>
    public interface ILogRow
    {
        /// <summary>
        /// Common access to a row's fields, by position or by name.
        /// </summary>
        int FieldCount { get; }

        object this[int columnIndex] { get; set; }

        object this[string columnName] { get; set; }

        /// <summary>
        /// False means no such field exists.
        /// </summary>
        bool TryGetParamValue(string paramName, out object value);

        string GetFieldName(int columnIndex);

        object GetValue(int columnIndex);
    }
}
