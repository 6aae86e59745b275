using SelsaRen.Recover;
using System;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Each setter below stores its decoded value through the GCHandle whose 32-bit value is kept
	/// at a fixed offset in handles. This one stores DBNull in the slot at 132. The int reads
	/// assume 32-bit pointers and handles.
	/// </summary>
	internal static unsafe void ClearHandleTarget(bkf* handles, aip* source)
	{
		object value = DBNull.Value;
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 132));
		handle.Target = value;
	}

	/// <summary>
	/// Boxes the eight-byte value at offset 16 as a long and stores it in the handle at offset 128.
	/// </summary>
	internal static unsafe void SetHandleInt64Target(bkf* handles, ahs* source)
	{
		object value = *(long*)((IntPtr)source + 16);
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 128));
		handle.Target = value;
	}

	/// <summary>
	/// Wraps the native buffer at offset 16 in a stream, so the bytes are read through it rather
	/// than copied here.
	/// </summary>
	internal static unsafe void SetHandleStreamBytes(bkf* handles, bj8* source)
	{
		object value = new SqlBytes(new BinaryStream((NativeBuffer*)((IntPtr)source + 16)));
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 124));
		handle.Target = value;
	}

	/// <summary>
	/// Any nonzero byte counts as true, not only 1.
	/// </summary>
	internal static unsafe void SetHandleBoolTarget(bkf* handles, jx* source)
	{
		object value = *(byte*)((IntPtr)source + 16) != 0;
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 120));
		handle.Target = value;
	}

	/// <summary>
	/// The helper b yields a tick count that becomes a TimeSpan, stored in the handle at offset 36.
	/// </summary>
	internal static unsafe void SetHandleTimeSpanTarget(bkf* handles, e5* source)
	{
		object value = TimeSpan.FromTicks(b((qc*)((IntPtr)source + 16)));
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 36));
		handle.Target = value;
	}

	internal static unsafe void SetHandleStreamBytesDirect(bkf* handles, wu* source)
	{
		object value = new SqlBytes(new BinaryStream((NativeBuffer*)((IntPtr)source + 16)));
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 32));
		handle.Target = value;
	}

	/// <summary>
	/// The byte at offset 96 picks the source. When it is set, the bytes come from the managed
	/// value held by the handle at offset 16; otherwise they are decoded from the native data at
	/// offset 16 of the column.
	/// </summary>
	internal static unsafe void SetHandleStreamBytesConditional(bkf* handles, a1b* source)
	{
		if (*(byte*)((IntPtr)source + 96) != 0)
		{
			GCHandle sourceHandle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 16));
			object value = new SqlBytes(new BinaryStream((DbValue)sourceHandle.Target));
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 20));
			handle.Target = value;
		}
		else
		{
			object value = new SqlBytes(new BinaryStream(b((akz*)((IntPtr)source + 16))));
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 20));
			handle.Target = value;
		}
	}

	/// <summary>
	/// For this type the buffer starts at offset 24, not 16 like the other stream setters.
	/// </summary>
	internal static unsafe void SetHandleStreamBytesOffset(bkf* handles, apk* source)
	{
		object value = new SqlBytes(new BinaryStream((NativeBuffer*)((IntPtr)source + 24)));
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 12));
		handle.Target = value;
	}

	/// <summary>
	/// Same two-way choice as SetHandleStreamBytesConditional, but reading the handle at offset 4
	/// and producing SqlXml instead of SqlBytes.
	/// </summary>
	internal static unsafe void SetHandleSqlXmlConditional(bkf* handles, ajz* source)
	{
		if (*(byte*)((IntPtr)source + 96) != 0)
		{
			GCHandle sourceHandle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 4));
			object value = new SqlXml(new BinaryStream((DbValue)sourceHandle.Target));
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 8));
			handle.Target = value;
		}
		else
		{
			object value = new SqlXml(new BinaryStream((NativeBuffer*)epo((awn*)((IntPtr)source + 16))));
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((IntPtr)handles + 8));
			handle.Target = value;
		}
	}

	internal static unsafe bda* WriteSByte(bda* target, sbyte value)
	{
		*(sbyte*)target = value;
		return target;
	}

	internal static unsafe HalfFloat* IdentityKey(HalfFloat* key)
	{
		return key;
	}

	/// <summary>
	/// True only when CompareHalf returns zero.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool KeysEqual(HalfFloat* left, HalfFloat* right)
	{
		return (sbyte)((CompareHalf(left, right) == 0) ? 1 : 0) != 0;
	}

	internal static unsafe aoz* IdentityAoz(aoz* value)
	{
		return value;
	}

	internal static unsafe void NoOpAoz(aoz* value)
	{
	}

	/// <summary>
	/// These read the first 32-bit word of the structure as a pointer; they behave the same.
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

	internal static unsafe NativeRow* ReadD4Pointer(NativeBlock* block)
	{
		return (NativeRow*)(*(int*)block);
	}

	/// <summary>
	/// These four read a flag byte at offset 80 of the inner structure. That is the same byte the
	/// outer column exposes at 96, since the inner structure starts at offset 16.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlagSetArn(arn* value)
	{
		return *(byte*)((IntPtr)value + 80) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlagSetAkz(akz* value)
	{
		return *(byte*)((IntPtr)value + 80) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlagSetA4k(a4k* value)
	{
		return *(byte*)((IntPtr)value + 80) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlagSetA8k(a8k* value)
	{
		return *(byte*)((IntPtr)value + 80) != 0;
	}

	/// <summary>
	/// For each column type below: Size and Alignment return the same value, the type code is
	/// fixed, the nullable check always returns false, and both data and value pointers point to
	/// offset 16 of the column.
	/// </summary>
	internal static unsafe uint SizeAhs(ahs* column)
	{
		return 8u;
	}

	internal static unsafe uint AlignmentAhs(ahs* column)
	{
		return 8u;
	}

	internal static unsafe aly TypeCodeAhs(ahs* column)
	{
		return aly.BigInt;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableAhs(ahs* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerAhs(ahs* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerAhs(ahs* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Variable-length binary; the length is the int stored at offset 16, which is also where the
	/// data pointer points.
	/// </summary>
	internal static unsafe uint SizeBj8(bj8* column)
	{
		return (uint)(*(int*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentBj8(bj8* column)
	{
		return (uint)(*(int*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeBj8(bj8* column)
	{
		return aly.Binary;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableBj8(bj8* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerBj8(bj8* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerBj8(bj8* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeJx(jx* column)
	{
		return 1u;
	}

	internal static unsafe uint AlignmentJx(jx* column)
	{
		return 1u;
	}

	internal static unsafe aly TypeCodeJx(jx* column)
	{
		return aly.Bit;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableJx(jx* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerJx(jx* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerJx(jx* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeAs3(as3* column)
	{
		return edm((NativeIterator*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentAs3(as3* column)
	{
		return edm((NativeIterator*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeAs3(as3* column)
	{
		return aly.Char;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableAs3(as3* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerAs3(as3* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerAs3(as3* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeAfn(afn* column)
	{
		return 3u;
	}

	internal static unsafe uint AlignmentAfn(afn* column)
	{
		return 3u;
	}

	internal static unsafe aly TypeCodeAfn(afn* column)
	{
		return aly.Date;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableAfn(afn* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerAfn(afn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerAfn(afn* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeFm(fm* column)
	{
		return 8u;
	}

	internal static unsafe uint AlignmentFm(fm* column)
	{
		return 8u;
	}

	internal static unsafe aly TypeCodeFm(fm* column)
	{
		return aly.DateTime;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableFm(fm* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerFm(fm* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerFm(fm* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Size is a time part chosen by the scale byte plus three more bytes. Scale 0-2 uses 3 bytes,
	/// 3-4 uses 4, 5 and above uses 5, so scale 7 gives 5 + 3 = 8.
	/// </summary>
	internal static unsafe uint SizeAqa(aqa* column)
	{
		byte scale = *(byte*)((IntPtr)column + 19);
		uint timeSize = scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
		return timeSize + 3u;
	}

	internal static unsafe uint AlignmentAqa(aqa* column)
	{
		byte scale = *(byte*)((IntPtr)column + 19);
		uint timeSize = scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
		return timeSize + 3u;
	}

	internal static unsafe aly TypeCodeAqa(aqa* column)
	{
		return aly.DateTime2;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableAqa(aqa* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerAqa(aqa* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerAqa(aqa* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Same time part as SizeAqa plus five more bytes, so scale 7 gives 5 + 5 = 10 and scale 0
	/// gives 3 + 5 = 8.
	/// </summary>
	internal static unsafe uint SizeHv(hv* column)
	{
		byte scale = *(byte*)((IntPtr)column + 19);
		uint timeSize = scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
		return timeSize + 5u;
	}

	internal static unsafe uint AlignmentHv(hv* column)
	{
		byte scale = *(byte*)((IntPtr)column + 19);
		uint timeSize = scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
		return timeSize + 5u;
	}

	internal static unsafe aly TypeCodeHv(hv* column)
	{
		return aly.DateTimeOffset;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableHv(hv* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerHv(hv* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerHv(hv* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// The stored byte count comes from the int at offset 36, not from precision or scale.
	/// </summary>
	internal static unsafe uint SizeA02(a02* column)
	{
		return (uint)(*(int*)((IntPtr)column + 36));
	}

	internal static unsafe uint AlignmentA02(a02* column)
	{
		return (uint)(*(int*)((IntPtr)column + 36));
	}

	internal static unsafe aly TypeCodeA02(a02* column)
	{
		return aly.Decimal;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableA02(a02* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerA02(a02* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerA02(a02* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeAn8(an8* column)
	{
		return 8u;
	}

	internal static unsafe uint AlignmentAn8(an8* column)
	{
		return 8u;
	}

	internal static unsafe aly TypeCodeAn8(an8* column)
	{
		return aly.Float;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableAn8(an8* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerAn8(an8* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerAn8(an8* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeAwb(awb* column)
	{
		return emo((akz*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentAwb(awb* column)
	{
		return emo((akz*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeAwb(awb* column)
	{
		return aly.Image;
	}

	/// <summary>
	/// Variable and large types have no nullable check. They expose the byte at offset 96 instead,
	/// the same flag the conditional stream setters test.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedAwb(awb* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerAwb(awb* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeAef(aef* column)
	{
		return 4u;
	}

	internal static unsafe uint AlignmentAef(aef* column)
	{
		return 4u;
	}

	internal static unsafe aly TypeCodeAef(aef* column)
	{
		return aly.Int;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableAef(aef* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerAef(aef* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerAef(aef* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeA54(a54* column)
	{
		return 8u;
	}

	internal static unsafe uint AlignmentA54(a54* column)
	{
		return 8u;
	}

	internal static unsafe aly TypeCodeA54(a54* column)
	{
		return aly.Money;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableA54(a54* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerA54(a54* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerA54(a54* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeAv1(av1* column)
	{
		return eko((NativeSequence*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentAv1(av1* column)
	{
		return eko((NativeSequence*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeAv1(av1* column)
	{
		return aly.NChar;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableAv1(av1* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerAv1(av1* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerAv1(av1* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeAc7(ac7* column)
	{
		return emm((arn*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentAc7(ac7* column)
	{
		return emm((arn*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeAc7(ac7* column)
	{
		return aly.NText;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedAc7(ac7* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerAc7(ac7* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeUj(uj* column)
	{
		return (uint)(*(int*)((IntPtr)column + 36));
	}

	internal static unsafe uint AlignmentUj(uj* column)
	{
		return (uint)(*(int*)((IntPtr)column + 36));
	}

	internal static unsafe aly TypeCodeUj(uj* column)
	{
		return aly.Numeric;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableUj(uj* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerUj(uj* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerUj(uj* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeAuf(auf* column)
	{
		return emm((arn*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentAuf(auf* column)
	{
		return emm((arn*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeAuf(auf* column)
	{
		return aly.NVarChar;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedAuf(auf* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerAuf(auf* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeGv(gv* column)
	{
		return 4u;
	}

	internal static unsafe uint AlignmentGv(gv* column)
	{
		return 4u;
	}

	internal static unsafe aly TypeCodeGv(gv* column)
	{
		return aly.Real;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableGv(gv* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerGv(gv* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerGv(gv* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeAns(ans* column)
	{
		return 4u;
	}

	internal static unsafe uint AlignmentAns(ans* column)
	{
		return 4u;
	}

	internal static unsafe aly TypeCodeAns(ans* column)
	{
		return aly.SmallDateTime;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableAns(ans* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerAns(ans* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerAns(ans* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeBa8(ba8* column)
	{
		return 2u;
	}

	internal static unsafe uint AlignmentBa8(ba8* column)
	{
		return 2u;
	}

	internal static unsafe aly TypeCodeBa8(ba8* column)
	{
		return aly.SmallInt;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableBa8(ba8* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerBa8(ba8* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerBa8(ba8* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeYm(ym* column)
	{
		return 4u;
	}

	internal static unsafe uint AlignmentYm(ym* column)
	{
		return 4u;
	}

	internal static unsafe aly TypeCodeYm(ym* column)
	{
		return aly.SmallMoney;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableYm(ym* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerYm(ym* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerYm(ym* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeA2x(a2x* column)
	{
		return a((h6*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentA2x(a2x* column)
	{
		return a((h6*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeA2x(a2x* column)
	{
		return aly.SqlVariant;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableA2x(a2x* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerA2x(a2x* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerA2x(a2x* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeArh(arh* column)
	{
		return emq((a4k*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentArh(arh* column)
	{
		return emq((a4k*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeArh(arh* column)
	{
		return aly.Text;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedArh(arh* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerArh(arh* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// Here the scale byte sits at offset 16, not 19, and the size is the time part alone: 3, 4 or
	/// 5 bytes for scale 0-2, 3-4, or 5 and above.
	/// </summary>
	internal static unsafe uint SizeE5(e5* column)
	{
		byte scale = *(byte*)((IntPtr)column + 16);
		return scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
	}

	internal static unsafe uint AlignmentE5(e5* column)
	{
		byte scale = *(byte*)((IntPtr)column + 16);
		return scale < 3 ? 3u : (scale < 5 ? 4u : 5u);
	}

	internal static unsafe aly TypeCodeE5(e5* column)
	{
		return aly.Time;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableE5(e5* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerE5(e5* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerE5(e5* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeWu(wu* column)
	{
		return (uint)(*(int*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentWu(wu* column)
	{
		return (uint)(*(int*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeWu(wu* column)
	{
		return aly.Timestamp;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableWu(wu* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerWu(wu* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerWu(wu* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeYt(yt* column)
	{
		return 1u;
	}

	internal static unsafe uint AlignmentYt(yt* column)
	{
		return 1u;
	}

	internal static unsafe aly TypeCodeYt(yt* column)
	{
		return aly.TinyInt;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableYt(yt* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerYt(yt* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerYt(yt* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeBc2(bc2* column)
	{
		return 16u;
	}

	internal static unsafe uint AlignmentBc2(bc2* column)
	{
		return 16u;
	}

	internal static unsafe aly TypeCodeBc2(bc2* column)
	{
		return aly.UniqueIdentifier;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableBc2(bc2* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerBc2(bc2* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerBc2(bc2* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeA1b(a1b* column)
	{
		return emo((akz*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentA1b(a1b* column)
	{
		return emo((akz*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeA1b(a1b* column)
	{
		return aly.VarBinary;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedA1b(a1b* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerA1b(a1b* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeXg(xg* column)
	{
		return emq((a4k*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentXg(xg* column)
	{
		return emq((a4k*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeXg(xg* column)
	{
		return aly.VarChar;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedXg(xg* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerXg(xg* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeApk(apk* column)
	{
		return a((mx*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentApk(apk* column)
	{
		return a((mx*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeApk(apk* column)
	{
		return aly.Udt;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullableApk(apk* column)
	{
		return false;
	}

	internal static unsafe void* DataPointerApk(apk* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe void* ValuePointerApk(apk* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	internal static unsafe uint SizeAjz(ajz* column)
	{
		return ems((a8k*)((IntPtr)column + 16));
	}

	internal static unsafe uint AlignmentAjz(ajz* column)
	{
		return ems((a8k*)((IntPtr)column + 16));
	}

	internal static unsafe aly TypeCodeAjz(ajz* column)
	{
		return aly.Xml;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFlaggedAjz(ajz* column)
	{
		return *(byte*)((IntPtr)column + 96) != 0;
	}

	internal static unsafe void* DataPointerAjz(ajz* column)
	{
		return (void*)((IntPtr)column + 16);
	}

	/// <summary>
	/// A handle slot holds a GCHandle as a 32-bit int. Allocate it with a null target, set its
	/// target, then free it exactly once. Freeing zeroes the slot so a stale handle is not used
	/// again.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe ay4* AllocateHandle4(ay4* slot)
	{
		// The handle is allocated with a null target so the slot is valid before any value is
		// stored in it.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)slot = (int)intPtr.ToPointer();
		return slot;
	}

	[DebuggerStepThrough]
	internal static unsafe void FreeHandle4(ay4* slot)
	{
		((GCHandle)(IntPtr)(*(int*)slot)).Free();
		*(int*)slot = 0;
	}

	[DebuggerStepThrough]
	internal static unsafe ay4* SetHandleTarget4(ay4* slot, DbValue target)
	{
		GCHandle handle = (GCHandle)(IntPtr)(*(int*)slot);
		handle.Target = target;
		return slot;
	}

	[DebuggerStepThrough]
	internal static unsafe ar0* AllocateHandleR0(ar0* slot)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)slot = (int)intPtr.ToPointer();
		return slot;
	}

	[DebuggerStepThrough]
	internal static unsafe void FreeHandleR0(ar0* slot)
	{
		((GCHandle)(IntPtr)(*(int*)slot)).Free();
		*(int*)slot = 0;
	}

	[DebuggerStepThrough]
	internal static unsafe ar0* SetHandleTargetR0(ar0* slot, object target)
	{
		GCHandle handle = (GCHandle)(IntPtr)(*(int*)slot);
		handle.Target = target;
		return slot;
	}

	internal static unsafe object GetHandleTargetR0(ar0* slot)
	{
		return ((GCHandle)(IntPtr)(*(int*)slot)).Target;
	}

	internal static unsafe bkf* ReadBjoPointer(NativeCacheCore* cache)
	{
		return (bkf*)(*(int*)cache);
	}

	/// <summary>
	/// Calls a on cache first. The memory itself is passed to eqw only when bit 0 of flags is set,
	/// and the same pointer is returned either way.
	/// </summary>
	internal static unsafe void* ReleaseWithFlag(NativeCacheCore* cache, uint flags)
	{
		a(cache);
		if ((flags & 1u) != 0u)
		{
			eqw((void*)cache);
		}
		return (void*)cache;
	}

	internal static unsafe uint ReadKeyValue(HalfFloat* key)
	{
		// Combines the two lowest 16-bit words into one 32-bit value with the word at offset 12
		// high; words 12 = 0x0001 and 14 = 0x0002 give 0x00010002 = 65538.
		return *(ushort*)((IntPtr)key + 12) * 65536u + *(ushort*)((IntPtr)key + 14);
	}

	/// <summary>
	/// Adds two 8 x 16-bit numbers stored most-significant word first at byte offsets 0..14,
	/// writing into result; the carry out of the top word is dropped, so the sum wraps modulo
	/// 2^128.
	/// </summary>
	internal static unsafe HalfFloat* AddBigNumbers(HalfFloat* left, HalfFloat* result, HalfFloat* right)
	{
		// The lowest word (offset 14) is added first with no carry in; its upper 16 bits become
		// the carry for the next word.
		uint sum = (uint)*(ushort*)((IntPtr)right + 14) + *(ushort*)((IntPtr)left + 14);
		*(short*)((IntPtr)result + 14) = (short)sum;
		// Seven more words remain (offsets 12 down to 0); the loop runs while remaining is 6..0,
		// so exactly seven passes.
		int remaining = 6;
		byte* cursor = (byte*)left + 12;
		// Right and result are reached through byte offsets from the left cursor, so one pointer
		// walks all three buffers in step.
		int rightOffset = (int)((byte*)right - (byte*)left);
		int resultOffset = (int)((byte*)result - (byte*)left);
		do
		{
			// Each pass adds the right word, the carry from the previous sum's upper half, and the
			// left word; for example 0xFFFF + 0x0001 + 0 leaves 0x0000 stored and carries 1 into
			// the next word up.
			sum = *(ushort*)(cursor + rightOffset) + (uint)(ushort)(sum >> 16) + *(ushort*)cursor;
			*(short*)(cursor + resultOffset) = (short)sum;
			remaining--;
			cursor -= 2;
		}
		while (remaining >= 0);
		return result;
	}

	internal static unsafe void NoOpCyPointer(cy*** slot)
	{
	}

	/// <summary>
	/// Same combination as ReadKeyValue but signed, so a high word of 0x8000 or more gives a
	/// negative result.
	/// </summary>
	internal static unsafe int ToInt32Key(HalfFloat* key)
	{
		return *(ushort*)((IntPtr)key + 12) * 65536 + *(ushort*)((IntPtr)key + 14);
	}
}
