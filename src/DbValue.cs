/*
 * Holds one column value as read from a record and renders it as a T-SQL literal. Byte arrays are
 * copied into a native buffer and exposed as SqlBytes over a stream on this value, while other
 * values are kept as given. Equality compares SQL NULLs, binary contents and other values each in
 * their own way.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using SelsaRen.Recover;

public sealed partial class DbValue : DbObjectBase, IDisposable
{
    [ThreadStatic]
    private static NativeCache cache;

    private static string NullText = "NULL";

    private static string InvalidValueText = "NULL/*INVALID VALUE*/";

    /// <summary>
    /// Created for every value; a non-binary value gets a zero-length record.
    /// </summary>
    private readonly NativeByteBuffer buffer;

    private ColumnMetadata column;

    private RecordCollection records;

    private object value;

    private bool isNull;

    /// <summary>
    /// A binary value becomes SqlBytes over its bytes, which live in this value's native buffer.
    /// </summary>
    internal DbValue(ColumnMetadata column, RecordCollection records, object value)
    {
        this.column = column;
        this.records = records;
        byte[] bytes = value as byte[];
        buffer = new NativeByteBuffer(bytes);
        this.value = bytes != null ? new SqlBytes(new BinaryStream(this)) : value;
        // isNull is taken from the value passed in, so an empty byte array is not null.
        isNull = value == null;
    }

    /// <summary>
    /// Two null references are equal, and two SQL NULLs are equal to each other. Binary values
    /// compare by their hex text. Other values use the boxed Equals, so an int 1 and a long 1
    /// differ.
    /// </summary>
    private static bool AreEqual(DbValue left, DbValue right)
    {
        if (left == null || right == null)
        {
            return left == right;
        }
        if (left.isNull || right.isNull)
        {
            return left.isNull && right.isNull;
        }
        if (left.value is SqlBytes)
        {
            return right.value is SqlBytes && left.ToString() == right.ToString();
        }
        return left.value.Equals(right.value);
    }

    /// <summary>
    /// The value as a T-SQL literal. A date that its column's type cannot hold gives
    /// InvalidValueText.
    /// </summary>
    public override string ToString()
    {
        // A null value gives NullText whatever its column type.
        if (isNull)
        {
            return NullText;
        }
        if (value is SqlBytes)
        {
            // Convert.ToHexString writes uppercase digits; bytes 0x0A and 0xFF give 0x0AFF.
            return "0x" + Convert.ToHexString(((SqlBytes)value).Value);
        }
        if (value is DateTime)
        {
            DateTime date = (DateTime)value;
            NullColumnValue typed = column as NullColumnValue;
            // Only a NullColumnValue column of type Code61 or Code58 is checked. The upper bound
            // is compared as a full DateTime, so any time after midnight on that day already
            // fails.
            if (typed != null && ((typed.DataType == TokenKind.Code61 && date.Year < 1753) || (typed.DataType == TokenKind.Code58 && (date.Year < 1900 || date > new DateTime(2079, 6, 6)))))
            {
                return InvalidValueText;
            }
            // The invariant culture fixes the separators, and the fraction is written with three
            // digits.
            return "'" + date.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
        }
        if (value is bool)
        {
            return (bool)value ? "1" : "0";
        }
        if (value is string || value is Guid)
        {
            // Single quotes are doubled, so it's becomes N'it''s'. A Guid is quoted the same way.
            return "N'" + value.ToString().Replace("'", "''") + "'";
        }
        // Numbers use the invariant culture, so 1.5m gives 1.5 whatever the thread's culture.
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static bool NotEquals(DbValue left, DbValue right)
    {
        return !AreEqual(left, right);
    }

    public bool IsNull
    {
        get { return isNull; }
    }

    public ColumnMetadata Column
    {
        get { return column; }
    }

    public object GetValue()
    {
        return value;
    }

    internal unsafe NativeRow* GetBufferPointer()
    {
        return buffer.GetNativePointer();
    }

    internal RecordCollection Records
    {
        get { return records; }
    }

    protected void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            ((IDisposable)buffer).Dispose();
        }
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }
}
