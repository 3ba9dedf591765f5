/*
 * A named value held as a boxed object, with typed accessors, plus a simple implementation that
 * stores both in auto-properties. Each setter boxes into Value, and each getter casts back out.
 */
using System;

namespace EvtBaseLibrary
{
    public abstract class ObjectWrapper
    {
        public abstract object Value { get; set; }
        public abstract string FieldName { get; set; }

        public Int32 IntValue
        {
            // Unboxing needs the exact type: a boxed Int64 read as IntValue throws
            // InvalidCastException, and a null Value throws NullReferenceException.
            get { return (Int32)Value; }
            set { Value = value; }
        }

        public Int64 LongValue
        {
            get { return (Int64)Value; }
            set { Value = value; }
        }

        public DateTime DateTimeValue
        {
            get { return (DateTime)Value; }
            set { Value = value; }
        }

        public String StringValue
        {
            // A null Value gives null here, because the cast is to a reference type.
            get { return (String)Value; }
            set { Value = value; }
        }

        public String ToStringValue
        {
            get
            {
                // Unlike the typed getters, this works for any value type and returns null instead
                // of throwing.
                return Value == null ? null : Value.ToString();
            }
        }
    }


    public class ObjectWrapperImpl : ObjectWrapper
    {
        public ObjectWrapperImpl()
        {
        }

        public ObjectWrapperImpl(string fieldName)
        {
            FieldName = fieldName;
        }

        public ObjectWrapperImpl(string fieldName, object value)
        {
            FieldName = fieldName;
            Value = value;
        }


        public override object Value { get; set; }
        public override string FieldName { get; set; }
    }
}
