/*
 * Converts native column records into managed values and reports fixed layout facts for each
 * column type. The handle setters read a value from a column record (a boxed primitive, a
 * TimeSpan, a SqlBytes or SqlXml over a BinaryStream, or DBNull). They store it as the target of a
 * GCHandle whose integer sits at a set offset in a ValueHandleTable, so the offset decides which
 * managed slot receives the value. The per-type accessors give each column type's size, alignment,
 * type code, flag or nullability, and data pointer, with the data starting at offset 16 of every
 * record. Slot helpers allocate, retarget, read and free GCHandles kept as 32-bit integers, and a
 * few helpers combine or add 16-bit words of a 16-byte key.
 */
using SelsaRen.Recover;
using System;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Makes the handle at table offset 132 point at DBNull.Value so managed readers see a null
	/// column value; the source record is not read at all.
	/// </summary>
	internal static unsafe void ClearHandleTarget(ValueHandleTable* handles, DbNullColumn* source)
	{
		object value = DBNull.Value;
		// The table keeps each GCHandle as a 32-bit integer, and widening it back to IntPtr
		// restores the handle. Each setter uses its own offset: 132 here, 128 for Int64, 124 for
		// binary, 120 for bit, 36 for time, 32 for timestamp, 20 for varbinary, 12 for UDT and 8
		// for XML.
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 132));
		handle.Target = value;
	}

	/// <summary>
	/// Reads the 8-byte integer at offset 16, the same address DataPointerBigInt returns. It boxes
	/// the integer and stores it behind the handle at table offset 128.
	/// </summary>
	internal static unsafe void SetHandleInt64Target(ValueHandleTable* handles, BigIntColumn* source)
	{
		// Assigning the long to an object variable boxes it, and the handle then keeps that box
		// reachable.
		object value = *(long*)((IntPtr)source + 16);
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 128));
		handle.Target = value;
	}

	/// <summary>
	/// Wraps the binary record at offset 16, whose first 4 bytes SizeBinary reads as its length, in
	/// a BinaryStream and then a SqlBytes. The result goes behind the handle at table offset 124.
	/// </summary>
	internal static unsafe void SetHandleStreamBytes(ValueHandleTable* handles, BinaryColumn* source)
	{
		object value = new SqlBytes(new BinaryStream((NativeBuffer*)((IntPtr)source + 16)));
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 124));
		handle.Target = value;
	}

	/// <summary>
	/// Any nonzero byte at offset 16 becomes true: 0x01 and 0xFF both give true, and only 0x00
	/// gives false. The boxed bool is stored behind the handle at offset 120.
	/// </summary>
	internal static unsafe void SetHandleBoolTarget(ValueHandleTable* handles, BitColumn* source)
	{
		object value = *(byte*)((IntPtr)source + 16) != 0;
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 120));
		handle.Target = value;
	}

	/// <summary>
	/// Passes the time record at offset 16 to ReadTimeTicks; SizeTime reads the first byte at that
	/// address as the scale. TimeSpan.FromTicks counts in 100-nanosecond units, so a result of
	/// 10,000,000 becomes one second.
	/// </summary>
	internal static unsafe void SetHandleTimeSpanTarget(ValueHandleTable* handles, TimeColumn* source)
	{
		object value = TimeSpan.FromTicks(ReadTimeTicks((TimeValue*)((IntPtr)source + 16)));
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 36));
		handle.Target = value;
	}

	/// <summary>
	/// Same path as SetHandleStreamBytes, but for a timestamp record, and the result goes behind
	/// the handle at offset 32 instead of 124.
	/// </summary>
	internal static unsafe void SetHandleStreamBytesDirect(ValueHandleTable* handles, TimestampColumn* source)
	{
		object value = new SqlBytes(new BinaryStream((NativeBuffer*)((IntPtr)source + 16)));
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 32));
		handle.Target = value;
	}

	/// <summary>
	/// The byte at offset 96, the one IsFlaggedVarBinary tests, picks where the bytes come from.
	/// Either branch writes a SqlBytes behind the handle at offset 20, so callers see one slot
	/// regardless of the source.
	/// </summary>
	internal static unsafe void SetHandleStreamBytesConditional(ValueHandleTable* handles, VarBinaryColumn* source)
	{
		if (*(byte*)((IntPtr)source + 96) != 0)
		{
			GCHandle sourceHandle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 16));
			// With the flag set, the bytes come from the DbValue held by the handle at offset 16.
			// The explicit cast throws InvalidCastException if that handle holds some other type
			// of object.
			object value = new SqlBytes(new BinaryStream((DbValue)sourceHandle.Target));
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 20));
			handle.Target = value;
		}
		else
		{
			// With the flag clear, the bytes come from the buffer that GetVarBinaryBuffer returns
			// for the value at offset 16.
			object value = new SqlBytes(new BinaryStream(GetVarBinaryBuffer((VarBinaryValue*)((IntPtr)source + 16))));
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 20));
			handle.Target = value;
		}
	}

	/// <summary>
	/// The stream starts at offset 24, 8 bytes past the offset 16 that DataPointerUdt and SizeUdt
	/// use. The SqlBytes goes behind the handle at offset 12.
	/// </summary>
	internal static unsafe void SetHandleStreamBytesOffset(ValueHandleTable* handles, UdtColumn* source)
	{
		object value = new SqlBytes(new BinaryStream((NativeBuffer*)((IntPtr)source + 24)));
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 12));
		handle.Target = value;
	}

	/// <summary>
	/// Mirrors SetHandleStreamBytesConditional for XML: the byte at offset 96, which IsFlaggedXml
	/// also reads, chooses the source. The result is a SqlXml stored behind the handle at offset 8.
	/// </summary>
	internal static unsafe void SetHandleSqlXmlConditional(ValueHandleTable* handles, XmlColumn* source)
	{
		if (*(byte*)((IntPtr)source + 96) != 0)
		{
			// With the flag set, the source is the DbValue behind the handle at table offset 4;
			// the cast throws if that target is not a DbValue.
			GCHandle sourceHandle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 4));
			object value = new SqlXml(new BinaryStream((DbValue)sourceHandle.Target));
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 8));
			handle.Target = value;
		}
		else
		{
			// With the flag clear, GetXmlBuffer supplies the buffer from the XML value at offset
			// 16.
			object value = new SqlXml(new BinaryStream(GetXmlBuffer((XmlVariant*)((IntPtr)source + 16))));
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 8));
			handle.Target = value;
		}
	}

	/// <summary>
	/// Stores one signed byte at target and returns the same pointer, so a caller can chain another
	/// write.
	/// </summary>
	internal static unsafe bda* WriteSByte(bda* target, sbyte value)
	{
		*(sbyte*)target = value;
		return target;
	}

	/// <summary>
	/// Returns its argument unchanged.
	/// </summary>
	internal static unsafe HalfFloat* IdentityKey(HalfFloat* key)
	{
		return key;
	}

	/// <summary>
	/// Equality is defined only by CompareHalf returning 0. MarshalAs(U1) makes the bool a single
	/// byte when it crosses to native code.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool KeysEqual(HalfFloat* left, HalfFloat* right)
	{
		return CompareHalf(left, right) == 0;
	}

	/// <summary>
	/// Returns its argument unchanged.
	/// </summary>
	internal static unsafe aoz* IdentityAoz(aoz* value)
	{
		return value;
	}

	/// <summary>
	/// Deliberately has no body and touches nothing through the pointer.
	/// </summary>
	internal static unsafe void NoOpAoz(aoz* value)
	{
	}

	/// <summary>
	/// Reads the first 4 bytes at cursor as an integer and uses it as a pointer. ReadCyPointerAlt
	/// and ReadCyPointerOther do exactly the same.
	/// </summary>
	internal static unsafe ajq* ReadCyPointer(cy* cursor)
	{
		return (ajq*)(*(int*)cursor);
	}

	internal static unsafe ajq* ReadCyPointerAlt(cy* cursor)
	{
		return (ajq*)(*(int*)cursor);
	}

	internal static unsafe ajq* ReadCyPointerOther(cy* cursor)
	{
		return (ajq*)(*(int*)cursor);
	}

	/// <summary>
	/// Same 4-byte dereference: the first int of the block is taken as the row's address.
	/// </summary>
	internal static unsafe NativeRow* ReadRowPointer(NativeBlock* block)
	{
		return (NativeRow*)(*(int*)block);
	}

	/// <summary>
	/// Reads the byte at offset 80 of the value record. Column records hold the value at offset 16,
	/// so IsFlaggedNVarChar's byte at 96 is this same byte, since 16 + 80 = 96; the other three
	/// IsFlagSet methods follow the same pattern.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlagSetNVarCharValue(NVarCharValue* value)
	{
		return *(byte*)((IntPtr)value + 80) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlagSetVarBinaryValue(VarBinaryValue* value)
	{
		return *(byte*)((IntPtr)value + 80) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlagSetVarCharValue(VarCharValue* value)
	{
		return *(byte*)((IntPtr)value + 80) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlagSetXmlValue(XmlValue* value)
	{
		return *(byte*)((IntPtr)value + 80) != 0;
	}

	/// <summary>
	/// Starts the per-type accessor set. For every type in this file the Size and Alignment methods
	/// return the same number, and most types also expose TypeCode, IsNullable, DataPointer and
	/// ValuePointer.
	/// </summary>
	internal static unsafe uint SizeBigInt(BigIntColumn* column)
	{
		return 8u;
	}

	internal static unsafe uint AlignmentBigInt(BigIntColumn* column)
	{
		return 8u;
	}

	internal static unsafe ColumnTypeCode TypeCodeBigInt(BigIntColumn* column)
	{
		return ColumnTypeCode.BigInt;
	}

	/// <summary>
	/// Returns false without reading the record; every IsNullable method in this file does the
	/// same.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableBigInt(BigIntColumn* column)
	{
		return false;
	}

	/// <summary>
	/// Column data begins 16 bytes into the record, and DataPointer and ValuePointer give that same
	/// address for each type that has both.
	/// </summary>
	internal static unsafe void* DataPointerBigInt(BigIntColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerBigInt(BigIntColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// The size is not fixed: it is the int stored at offset 16, at the start of the binary buffer.
	/// A buffer whose first int is 20 reports 20.
	/// </summary>
	internal static unsafe uint SizeBinary(BinaryColumn* column)
	{
		return (uint)(*(int*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentBinary(BinaryColumn* column)
	{
		return (uint)(*(int*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeBinary(BinaryColumn* column)
	{
		return ColumnTypeCode.Binary;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableBinary(BinaryColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerBinary(BinaryColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerBinary(BinaryColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeBit(BitColumn* column)
	{
		return 1u;
	}

	internal static unsafe uint AlignmentBit(BitColumn* column)
	{
		return 1u;
	}

	internal static unsafe ColumnTypeCode TypeCodeBit(BitColumn* column)
	{
		return ColumnTypeCode.Bit;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableBit(BitColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerBit(BitColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerBit(BitColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Char size comes from GetStringByteSize on the record at offset 16, so it depends on the
	/// stored string rather than being a constant.
	/// </summary>
	internal static unsafe uint SizeChar(CharColumn* column)
	{
		return GetStringByteSize((NativeIterator*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentChar(CharColumn* column)
	{
		return GetStringByteSize((NativeIterator*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeChar(CharColumn* column)
	{
		return ColumnTypeCode.Char;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableChar(CharColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerChar(CharColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerChar(CharColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Date values take 3 bytes.
	/// </summary>
	internal static unsafe uint SizeDate(DateColumn* column)
	{
		return 3u;
	}

	internal static unsafe uint AlignmentDate(DateColumn* column)
	{
		return 3u;
	}

	internal static unsafe ColumnTypeCode TypeCodeDate(DateColumn* column)
	{
		return ColumnTypeCode.Date;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableDate(DateColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerDate(DateColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerDate(DateColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeDateTime(DateTimeColumn* column)
	{
		return 8u;
	}

	internal static unsafe uint AlignmentDateTime(DateTimeColumn* column)
	{
		return 8u;
	}

	internal static unsafe ColumnTypeCode TypeCodeDateTime(DateTimeColumn* column)
	{
		return ColumnTypeCode.DateTime;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableDateTime(DateTimeColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerDateTime(DateTimeColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerDateTime(DateTimeColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// The scale byte sits at offset 19, 3 bytes into the data. Scales 0 to 2 use 3 time bytes, 3
	/// to 4 use 4, and 5 or more use 5, and 3 date bytes are added. For example, scale 2 gives 6,
	/// scale 3 gives 7 and scale 7 gives 8.
	/// </summary>
	internal static unsafe uint SizeDateTime2(DateTime2Column* column)
	{
		byte scale = *(byte*)((IntPtr)column + 19);
		uint timeSize = scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
		return timeSize + 3u;
	}

	/// <summary>
	/// Repeats the SizeDateTime2 calculation exactly; changing one without the other makes size and
	/// alignment disagree.
	/// </summary>
	internal static unsafe uint AlignmentDateTime2(DateTime2Column* column)
	{
		byte scale = *(byte*)((IntPtr)column + 19);
		uint timeSize = scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
		return timeSize + 3u;
	}

	internal static unsafe ColumnTypeCode TypeCodeDateTime2(DateTime2Column* column)
	{
		return ColumnTypeCode.DateTime2;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableDateTime2(DateTime2Column* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerDateTime2(DateTime2Column* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerDateTime2(DateTime2Column* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Same time part as SizeDateTime2 plus five more bytes, so scale 7 gives 5 + 5 = 10 and scale 0
	/// gives 3 + 5 = 8.
	/// </summary>
	internal static unsafe uint SizeDateTimeOffset(DateTimeOffsetColumn* column)
	{
		// Reads the scale from the same offset 19 that DateTime2 uses.
		byte scale = *(byte*)((IntPtr)column + 19);
		uint timeSize = scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
		return timeSize + 5u;
	}

	internal static unsafe uint AlignmentDateTimeOffset(DateTimeOffsetColumn* column)
	{
		byte scale = *(byte*)((IntPtr)column + 19);
		uint timeSize = scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
		return timeSize + 5u;
	}

	internal static unsafe ColumnTypeCode TypeCodeDateTimeOffset(DateTimeOffsetColumn* column)
	{
		return ColumnTypeCode.DateTimeOffset;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableDateTimeOffset(DateTimeOffsetColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerDateTimeOffset(DateTimeOffsetColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerDateTimeOffset(DateTimeOffsetColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// The size is read from the int at offset 36, 20 bytes into the data, rather than derived from
	/// the value. SizeNumeric reads the same offset.
	/// </summary>
	internal static unsafe uint SizeDecimal(DecimalColumn* column)
	{
		return (uint)(*(int*)((IntPtr)column + 36));
	}

	internal static unsafe uint AlignmentDecimal(DecimalColumn* column)
	{
		return (uint)(*(int*)((IntPtr)column + 36));
	}

	internal static unsafe ColumnTypeCode TypeCodeDecimal(DecimalColumn* column)
	{
		return ColumnTypeCode.Decimal;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableDecimal(DecimalColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerDecimal(DecimalColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerDecimal(DecimalColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeFloat(FloatColumn* column)
	{
		return 8u;
	}

	internal static unsafe uint AlignmentFloat(FloatColumn* column)
	{
		return 8u;
	}

	internal static unsafe ColumnTypeCode TypeCodeFloat(FloatColumn* column)
	{
		return ColumnTypeCode.Float;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableFloat(FloatColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerFloat(FloatColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerFloat(FloatColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Image shares the VarBinary layout and size helper. In place of IsNullable and ValuePointer
	/// it has IsFlaggedImage, which tests the byte at 96.
	/// </summary>
	internal static unsafe uint SizeImage(ImageColumn* column)
	{
		return GetVarBinarySize((VarBinaryValue*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentImage(ImageColumn* column)
	{
		return GetVarBinarySize((VarBinaryValue*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeImage(ImageColumn* column)
	{
		return ColumnTypeCode.Image;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedImage(ImageColumn* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerImage(ImageColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeInt(IntColumn* column)
	{
		return 4u;
	}

	internal static unsafe uint AlignmentInt(IntColumn* column)
	{
		return 4u;
	}

	internal static unsafe ColumnTypeCode TypeCodeInt(IntColumn* column)
	{
		return ColumnTypeCode.Int;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableInt(IntColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerInt(IntColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerInt(IntColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeMoney(MoneyColumn* column)
	{
		return 8u;
	}

	internal static unsafe uint AlignmentMoney(MoneyColumn* column)
	{
		return 8u;
	}

	internal static unsafe ColumnTypeCode TypeCodeMoney(MoneyColumn* column)
	{
		return ColumnTypeCode.Money;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableMoney(MoneyColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerMoney(MoneyColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerMoney(MoneyColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// NChar size comes from GetWideStringByteSize on the record at offset 16.
	/// </summary>
	internal static unsafe uint SizeNChar(NCharColumn* column)
	{
		return GetWideStringByteSize((NativeSequence*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentNChar(NCharColumn* column)
	{
		return GetWideStringByteSize((NativeSequence*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeNChar(NCharColumn* column)
	{
		return ColumnTypeCode.NChar;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableNChar(NCharColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerNChar(NCharColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerNChar(NCharColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// NText reuses the NVarChar value layout and GetNVarCharSize, and has the same flag byte at
	/// 96.
	/// </summary>
	internal static unsafe uint SizeNText(NTextColumn* column)
	{
		return GetNVarCharSize((NVarCharValue*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentNText(NTextColumn* column)
	{
		return GetNVarCharSize((NVarCharValue*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeNText(NTextColumn* column)
	{
		return ColumnTypeCode.NText;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedNText(NTextColumn* column)
	{
		// Tests the byte at offset 96, the value's byte 80, the same one IsFlagSetNVarCharValue
		// reads.
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerNText(NTextColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeNumeric(NumericColumn* column)
	{
		return (uint)(*(int*)((IntPtr)column + 36));
	}

	internal static unsafe uint AlignmentNumeric(NumericColumn* column)
	{
		return (uint)(*(int*)((IntPtr)column + 36));
	}

	internal static unsafe ColumnTypeCode TypeCodeNumeric(NumericColumn* column)
	{
		return ColumnTypeCode.Numeric;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableNumeric(NumericColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerNumeric(NumericColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerNumeric(NumericColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Size depends on the stored value through GetNVarCharSize. Like the other flagged types,
	/// NVarChar has no ValuePointer method.
	/// </summary>
	internal static unsafe uint SizeNVarChar(NVarCharColumn* column)
	{
		return GetNVarCharSize((NVarCharValue*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentNVarChar(NVarCharColumn* column)
	{
		return GetNVarCharSize((NVarCharValue*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeNVarChar(NVarCharColumn* column)
	{
		return ColumnTypeCode.NVarChar;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedNVarChar(NVarCharColumn* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerNVarChar(NVarCharColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeReal(RealColumn* column)
	{
		return 4u;
	}

	internal static unsafe uint AlignmentReal(RealColumn* column)
	{
		return 4u;
	}

	internal static unsafe ColumnTypeCode TypeCodeReal(RealColumn* column)
	{
		return ColumnTypeCode.Real;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableReal(RealColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerReal(RealColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerReal(RealColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeSmallDateTime(SmallDateTimeColumn* column)
	{
		return 4u;
	}

	internal static unsafe uint AlignmentSmallDateTime(SmallDateTimeColumn* column)
	{
		return 4u;
	}

	internal static unsafe ColumnTypeCode TypeCodeSmallDateTime(SmallDateTimeColumn* column)
	{
		return ColumnTypeCode.SmallDateTime;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableSmallDateTime(SmallDateTimeColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerSmallDateTime(SmallDateTimeColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerSmallDateTime(SmallDateTimeColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeSmallInt(SmallIntColumn* column)
	{
		return 2u;
	}

	internal static unsafe uint AlignmentSmallInt(SmallIntColumn* column)
	{
		return 2u;
	}

	internal static unsafe ColumnTypeCode TypeCodeSmallInt(SmallIntColumn* column)
	{
		return ColumnTypeCode.SmallInt;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableSmallInt(SmallIntColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerSmallInt(SmallIntColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerSmallInt(SmallIntColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeSmallMoney(SmallMoneyColumn* column)
	{
		return 4u;
	}

	internal static unsafe uint AlignmentSmallMoney(SmallMoneyColumn* column)
	{
		return 4u;
	}

	internal static unsafe ColumnTypeCode TypeCodeSmallMoney(SmallMoneyColumn* column)
	{
		return ColumnTypeCode.SmallMoney;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableSmallMoney(SmallMoneyColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerSmallMoney(SmallMoneyColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerSmallMoney(SmallMoneyColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Variant size is computed per value by GetSqlVariantSize on the record at offset 16.
	/// </summary>
	internal static unsafe uint SizeSqlVariant(SqlVariantColumn* column)
	{
		return GetSqlVariantSize((SqlVariantValue*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentSqlVariant(SqlVariantColumn* column)
	{
		return GetSqlVariantSize((SqlVariantValue*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeSqlVariant(SqlVariantColumn* column)
	{
		return ColumnTypeCode.SqlVariant;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableSqlVariant(SqlVariantColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerSqlVariant(SqlVariantColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerSqlVariant(SqlVariantColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Text reuses the VarChar value layout and GetVarCharSize.
	/// </summary>
	internal static unsafe uint SizeText(TextColumn* column)
	{
		return GetVarCharSize((VarCharValue*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentText(TextColumn* column)
	{
		return GetVarCharSize((VarCharValue*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeText(TextColumn* column)
	{
		return ColumnTypeCode.Text;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedText(TextColumn* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerText(TextColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Unlike DateTime2, the scale byte here is the first data byte, at offset 16, and no date
	/// bytes are added. Scale 0 gives 3, scale 4 gives 4 and scale 7 gives 5.
	/// </summary>
	internal static unsafe uint SizeTime(TimeColumn* column)
	{
		byte scale = *(byte*)((IntPtr)column + 16);
		return scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
	}

	internal static unsafe uint AlignmentTime(TimeColumn* column)
	{
		byte scale = *(byte*)((IntPtr)column + 16);
		return scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
	}

	internal static unsafe ColumnTypeCode TypeCodeTime(TimeColumn* column)
	{
		return ColumnTypeCode.Time;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableTime(TimeColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerTime(TimeColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerTime(TimeColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Same rule as Binary: the size is the int at offset 16.
	/// </summary>
	internal static unsafe uint SizeTimestamp(TimestampColumn* column)
	{
		return (uint)(*(int*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentTimestamp(TimestampColumn* column)
	{
		return (uint)(*(int*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeTimestamp(TimestampColumn* column)
	{
		return ColumnTypeCode.Timestamp;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableTimestamp(TimestampColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerTimestamp(TimestampColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerTimestamp(TimestampColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeTinyInt(TinyIntColumn* column)
	{
		return 1u;
	}

	internal static unsafe uint AlignmentTinyInt(TinyIntColumn* column)
	{
		return 1u;
	}

	internal static unsafe ColumnTypeCode TypeCodeTinyInt(TinyIntColumn* column)
	{
		return ColumnTypeCode.TinyInt;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableTinyInt(TinyIntColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerTinyInt(TinyIntColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerTinyInt(TinyIntColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Unique identifiers take 16 bytes.
	/// </summary>
	internal static unsafe uint SizeUniqueIdentifier(UniqueIdentifierColumn* column)
	{
		return 16u;
	}

	internal static unsafe uint AlignmentUniqueIdentifier(UniqueIdentifierColumn* column)
	{
		return 16u;
	}

	internal static unsafe ColumnTypeCode TypeCodeUniqueIdentifier(UniqueIdentifierColumn* column)
	{
		return ColumnTypeCode.UniqueIdentifier;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableUniqueIdentifier(UniqueIdentifierColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerUniqueIdentifier(UniqueIdentifierColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerUniqueIdentifier(UniqueIdentifierColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Size comes from GetVarBinarySize on the value at offset 16. The handle setter reads that
	/// same value when the flag byte at 96 is clear.
	/// </summary>
	internal static unsafe uint SizeVarBinary(VarBinaryColumn* column)
	{
		return GetVarBinarySize((VarBinaryValue*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentVarBinary(VarBinaryColumn* column)
	{
		return GetVarBinarySize((VarBinaryValue*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeVarBinary(VarBinaryColumn* column)
	{
		return ColumnTypeCode.VarBinary;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedVarBinary(VarBinaryColumn* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerVarBinary(VarBinaryColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeVarChar(VarCharColumn* column)
	{
		return GetVarCharSize((VarCharValue*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentVarChar(VarCharColumn* column)
	{
		return GetVarCharSize((VarCharValue*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeVarChar(VarCharColumn* column)
	{
		return ColumnTypeCode.VarChar;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedVarChar(VarCharColumn* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerVarChar(VarCharColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// GetUdtSize measures the value at offset 16, while SetHandleStreamBytesOffset streams from
	/// offset 24.
	/// </summary>
	internal static unsafe uint SizeUdt(UdtColumn* column)
	{
		return GetUdtSize((UdtValue*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentUdt(UdtColumn* column)
	{
		return GetUdtSize((UdtValue*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeUdt(UdtColumn* column)
	{
		return ColumnTypeCode.Udt;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableUdt(UdtColumn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerUdt(UdtColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerUdt(UdtColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// XML size comes from GetXmlSize. SetHandleSqlXmlConditional reads the value at the same
	/// offset 16 when its flag is clear.
	/// </summary>
	internal static unsafe uint SizeXml(XmlColumn* column)
	{
		return GetXmlSize((XmlValue*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentXml(XmlColumn* column)
	{
		return GetXmlSize((XmlValue*)((IntPtr)column + 16));
	}

	internal static unsafe ColumnTypeCode TypeCodeXml(XmlColumn* column)
	{
		return ColumnTypeCode.Xml;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedXml(XmlColumn* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerXml(XmlColumn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Allocates a handle with a null target; GCHandle.Alloc without a type argument makes a Normal
	/// handle. It stores the handle in the slot as a 32-bit int and returns the slot. Each
	/// allocation needs one matching FreeDbValueHandle, or the handle stays allocated and keeps its
	/// target alive.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe DbValueHandleSlot* AllocateDbValueHandle(DbValueHandleSlot* slot)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)slot = (int)intPtr.ToPointer();
		return slot;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot. A zeroed slot must not come back here or to the
	/// setters: converting zero back to a GCHandle throws InvalidOperationException.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe void FreeDbValueHandle(DbValueHandleSlot* slot)
	{
		((GCHandle)(IntPtr)(*(int*)slot)).Free();
		*(int*)slot = 0;
	}

	/// <summary>
	/// Changes the target of an already allocated handle, so the slot must have been filled by
	/// AllocateDbValueHandle. Setting a new target lets the old object be collected once nothing
	/// else refers to it.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe DbValueHandleSlot* SetDbValueHandleTarget(DbValueHandleSlot* slot, DbValue target)
	{
		GCHandle handle = (GCHandle)(IntPtr)(*(int*)slot);
		handle.Target = target;
		return slot;
	}

	/// <summary>
	/// Same as AllocateDbValueHandle, but for slots whose target may be any object.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe ObjectHandleSlot* AllocateObjectHandle(ObjectHandleSlot* slot)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)slot = (int)intPtr.ToPointer();
		return slot;
	}

	/// <summary>
	/// Same free-and-zero rule as FreeDbValueHandle: each allocated handle must be freed once, and
	/// never again afterwards.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe void FreeObjectHandle(ObjectHandleSlot* slot)
	{
		((GCHandle)(IntPtr)(*(int*)slot)).Free();
		*(int*)slot = 0;
	}

	/// <summary>
	/// Retargets without reallocating, so one slot can hold a sequence of objects over time.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe ObjectHandleSlot* SetObjectHandleTarget(ObjectHandleSlot* slot, object target)
	{
		GCHandle handle = (GCHandle)(IntPtr)(*(int*)slot);
		handle.Target = target;
		return slot;
	}

	/// <summary>
	/// Returns the current target, which stays null until something sets it.
	/// </summary>
	internal static unsafe object GetObjectHandleTarget(ObjectHandleSlot* slot)
	{
		return ((GCHandle)(IntPtr)(*(int*)slot)).Target;
	}

	/// <summary>
	/// The first 4 bytes of the cache hold the address of the ValueHandleTable that the handle
	/// setters above use.
	/// </summary>
	internal static unsafe ValueHandleTable* ReadValueHandleTable(NativeCacheCore* cache)
	{
		return (ValueHandleTable*)(*(int*)cache);
	}

	/// <summary>
	/// Destroys the cache first. The memory itself is passed to FreeHeapBlock only when bit 0 of
	/// flags is set, and the same pointer is returned either way.
	/// </summary>
	internal static unsafe void* ReleaseWithFlag(NativeCacheCore* cache, uint flags)
	{
		DestroyCache(cache);
		// Only bit 0 counts: flags 1 or 3 free the block, while 0 or 2 only destroy it. When the
		// block is freed, the returned pointer no longer refers to owned memory.
		if ((flags & 1u) != 0u)
		{
			FreeHeapBlock(cache);
		}
		return cache;
	}

	/// <summary>
	/// Uses the word at offset 12 as the high half and the word at offset 14 as the low half.
	/// 0x0001 and 0x0002 give 65538.
	/// </summary>
	internal static unsafe uint ReadKeyValue(HalfFloat* key)
	{
		return *(ushort*)((IntPtr)key + 12) * 65536u + *(ushort*)((IntPtr)key + 14);
	}

	/// <summary>
	/// Adds two 16-byte numbers made of eight 16-bit words, with offset 14 the least significant
	/// and offset 0 the most. Each word is read before the result word at the same offset is
	/// written, so result may be the same record as left or right. A carry out of offset 0 is
	/// dropped.
	/// </summary>
	internal static unsafe HalfFloat* AddBigNumbers(HalfFloat* left, HalfFloat* result, HalfFloat* right)
	{
		// The lowest word gets no incoming carry. Bits above 16 in sum carry into the next word.
		uint sum = (uint)*(ushort*)((IntPtr)right + 14) + *(ushort*)((IntPtr)left + 14);
		*(short*)((IntPtr)result + 14) = (short)sum;
		// Counting from 6 down to 0 gives seven more words, at offsets 12, 10, 8, 6, 4, 2 and 0.
		int remaining = 6;
		byte* cursor = (byte*)left + 12;
		// Offsets are taken relative to left, so one cursor can walk all three records in step.
		int rightOffset = (int)((byte*)right - (byte*)left);
		int resultOffset = (int)((byte*)result - (byte*)left);
		do
		{
			// The carry (ushort)(sum >> 16) is 0 or 1. For example, 0xFFFF + 0x0001 = 0x10000
			// stores 0x0000 and passes 1 to the next higher word.
			sum = *(ushort*)(cursor + rightOffset) + (uint)(ushort)(sum >> 16) + *(ushort*)cursor;
			*(short*)(cursor + resultOffset) = (short)sum;
			remaining--;
			cursor -= 2;
		}
		while (remaining >= 0);
		return result;
	}

	/// <summary>
	/// Deliberately has no body.
	/// </summary>
	internal static unsafe void NoOpCyPointer(cy*** slot)
	{
	}

	/// <summary>
	/// Same combination as ReadKeyValue but in int arithmetic, which wraps without a check. High
	/// and low words of 0xFFFF give -1 here and 4294967295 from ReadKeyValue, and any high word of
	/// 0x8000 or more gives a negative result.
	/// </summary>
	internal static unsafe int ToInt32Key(HalfFloat* key)
	{
		return *(ushort*)((IntPtr)key + 12) * 65536 + *(ushort*)((IntPtr)key + 14);
	}
}
