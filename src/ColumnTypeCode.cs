using System.Data;

/// <summary>
/// The SQL type of a decoded column, numbered as SqlDbType.
/// </summary>
internal enum ColumnTypeCode : int
{
    BigInt = SqlDbType.BigInt,
    Binary = SqlDbType.Binary,
    Bit = SqlDbType.Bit,
    Char = SqlDbType.Char,
    Date = SqlDbType.Date,
    DateTime = SqlDbType.DateTime,
    DateTime2 = SqlDbType.DateTime2,
    DateTimeOffset = SqlDbType.DateTimeOffset,
    Decimal = SqlDbType.Decimal,
    Float = SqlDbType.Float,
    Image = SqlDbType.Image,
    Int = SqlDbType.Int,
    Money = SqlDbType.Money,
    NChar = SqlDbType.NChar,
    NText = SqlDbType.NText,
    NVarChar = SqlDbType.NVarChar,
    /// <summary>
    /// Numeric shares Decimal's value, so the two cannot be told apart at run time. A switch cannot
    /// list both as separate cases.
    /// </summary>
    Numeric = SqlDbType.Decimal,
    Real = SqlDbType.Real,
    SmallDateTime = SqlDbType.SmallDateTime,
    SmallInt = SqlDbType.SmallInt,
    SmallMoney = SqlDbType.SmallMoney,
    SqlVariant = SqlDbType.Variant,
    Text = SqlDbType.Text,
    Time = SqlDbType.Time,
    Timestamp = SqlDbType.Timestamp,
    TinyInt = SqlDbType.TinyInt,
    Udt = SqlDbType.Udt,
    UniqueIdentifier = SqlDbType.UniqueIdentifier,
    VarBinary = SqlDbType.VarBinary,
    VarChar = SqlDbType.VarChar,
    Xml = SqlDbType.Xml,
}
