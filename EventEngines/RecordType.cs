/*
 * Byte tags that mark record kinds: events, field names or ids, typed field values and end of
 * file.
 */
namespace EventEngines
{
    public enum RecordType : byte
    {
        Event = 0x00,
        FieldName = 0x01,
        FieldId = 0x02,
        IntField = 0x03,
        LongField = 0x04,
        DateTimeField = 0x05,
        StringField = 0x06,
        EndOfFile = 0xff
    }
}
