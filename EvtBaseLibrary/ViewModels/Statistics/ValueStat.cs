using System;
using DevExpress.Mvvm;

namespace EvtBaseLibrary.ViewModels.Statistics
{
    /// <summary>
    /// One value of a field together with its occurrence count and percentage. Numeric-looking
    /// strings are converted to double.
    /// </summary>
    public class ValueStat : FieldValue
    {
        public static int MaxStatValues = 24;

        object _Value;
        /// <summary>
        /// Here there is a value, as written in log (null can be used, convertibler OR NOT toString)
        /// </summary>
        public override object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                // int values are kept as int; NumericValue converts them to double.
                if (_Value is double || _Value is int)      //Int cannot be used as double in Visual Studio designers ?
                    IsNumeric = true;
                else
                {
                    Double d;
                    // Parsing uses the current culture, so "1,5" can become 1.5 depending on the
                    // locale.
                    if ((_Value is string) && Double.TryParse((string)_Value, out d))
                    {
                        _Value = d;
                        IsNumeric = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only when IsNumeric is true
        /// </summary>
        public double NumericValue
        {
            get
            {
                return Convert.ToDouble(_Value);
            }
        }

        public bool IsNumeric { get; private set; }

        /// <summary>
        /// Display value is a trunked value, used in labels, items, etc...
        /// </summary>
        public new string DisplayValue
        {
            get
            {
                // The display text is computed once and cached, so it does not follow later
                // changes to Value.
                if (_DisplayValue == null)
                {
                    _DisplayValue = Ext.GetDisplayValue(Value);
                    // Longer text keeps 12 characters from each end with "..." between, 27
                    // characters in all.
                    if (_DisplayValue.Length > MaxStatValues)
                        _DisplayValue = _DisplayValue.Substring(0, MaxStatValues / 2) + "..." +
                            _DisplayValue.Substring(_DisplayValue.Length - MaxStatValues / 2, MaxStatValues / 2);
                }
                return _DisplayValue;
            }
        }
        string _DisplayValue;

        /// <summary>
        /// Display value is a trunked value, used in labels, items, etc...
        /// </summary>
        public string BigDisplayValue
        {
            get
            {
                if (_BigDisplayValue == null)
                {
                    _BigDisplayValue = Ext.GetDisplayValue(Value);
                    // Same trimming with a limit of 100: 50 characters from each end, 103 in all.
                    const int MaxStatValues = 100;
                    if (_BigDisplayValue.Length > MaxStatValues)
                        _BigDisplayValue = _BigDisplayValue.Substring(0, MaxStatValues / 2) + "..." +
                            _BigDisplayValue.Substring(_BigDisplayValue.Length - MaxStatValues / 2, MaxStatValues / 2);
                }
                return _BigDisplayValue;
            }
        }
        string _BigDisplayValue;

        public int Stat { get; set; }

        public double Percent { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Value, Stat);
        }
    }
}
