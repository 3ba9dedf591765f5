/*
 * Holds a field name and value pair, and adds tooltip texts for the navigation and filter actions.
 * It also builds three FieldCondition objects that describe filtering on this value: equal, not
 * equal, and a not-equal condition flagged for removal. Each condition is built on first read from
 * the current Value and FieldName and then cached, so later changes to either do not reach it.
 * When IsVirtual is true, all three come back null.
 */
namespace EvtBaseLibrary.ViewModels
{
    public class FieldValue : ObjectWrapperImpl
    {
        #region Data
        /// <summary>
        /// Each cache stays null until its property is first read on a non-virtual instance.
        /// </summary>
        FieldCondition _EqualCondition;
        FieldCondition _NotEqualCondition;
        FieldCondition _RemoveEqualCondition;
        #endregion
        
        #region Properties
        public string DisplayValue
        {
            get
            {
                return Ext.GetDisplayValue(Value);
            }
        }

        /// <summary>
        /// Value is formatted with string.Format, so a null value leaves nothing after the equals
        /// sign.
        /// </summary>
        public string GoToNextToolTip
        {
            get
            {
                //item name = item value
                return string.Format("Go to next row with {0} = {1}", this.FieldName, this.Value);
            }
        }

        public string GoToPreviousToolTip
        {
            get
            {
                //item name = item value
                return string.Format("Go to previous row with {0} = {1}", this.FieldName, this.Value);
            }
        }

        public string FilterOnToolTip
        {
            get
            {
                //item name = item value
                return string.Format("Filter rows with {0} = {1}", this.FieldName, this.Value);
            }
        }

        public string FilterOnlyOnToolTip
        {
            get
            {
                //item name = item value
                return string.Format("Filter rows only with {0} = {1} and remove any other filter", this.FieldName, this.Value);
            }
        }

        public string RemoveFilterOnToolTip
        {
            get
            {
                //item name = item value
                return string.Format("Remove filter {0} = {1} if any", this.FieldName, this.Value);
            }
        }

        public string FilterOutToolTip
        {
            get
            {
                //item name = item value
                return string.Format("Filter out rows with {0} = {1}", this.FieldName, this.Value);
            }
        }

        public FieldCondition EqualCondition
        {
            get
            {
                // Checked on every read, so setting IsVirtual later hides an already cached
                // condition without discarding it.
                if (IsVirtual)
                    return null;
                if (_EqualCondition == null)
                    _EqualCondition = new FieldCondition
                    {
                        Value = Value,
                        FieldName = FieldName,
                        Operator = ComparisonOperator.Equal
                    };
                return _EqualCondition;
            }
        }

        /// <summary>
        /// Its GetQuery negates the exact-match query; for example, with LuceneQueryBuilder,
        /// User=bob becomes -User=bob.
        /// </summary>
        public FieldCondition NotEqualCondition
        {
            get
            {
                if (IsVirtual)
                    return null;
                if (_NotEqualCondition == null)
                    _NotEqualCondition = new FieldCondition
                    {
                        Value = Value,
                        FieldName = FieldName,
                        Operator = ComparisonOperator.Different
                    };
                return _NotEqualCondition;
            }
        }

        /// <summary>
        /// Carries the same Different operator as NotEqualCondition and differs from it only by
        /// having RemoveCondition set to true.
        /// </summary>
        public FieldCondition RemoveEqualCondition
        {
            get
            {
                if (IsVirtual)
                    return null;
                if (_RemoveEqualCondition == null)
                    _RemoveEqualCondition = new FieldCondition
                    {
                        Value = Value,
                        FieldName = FieldName,
                        Operator = ComparisonOperator.Different,
                        RemoveCondition = true
                    };
                return _RemoveEqualCondition;
            }
        }
        #endregion

        #region Features
        /// <summary>
        /// When true, EqualCondition, NotEqualCondition and RemoveEqualCondition all return null.
        /// </summary>
        public bool IsVirtual { get; set; }
        #endregion
    }
}
