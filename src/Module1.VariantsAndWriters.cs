/*
 * Low-level helpers over raw native layouts. An optional-string slot keeps an engaged byte at
 * offset 0 and its payload at offset 4. In a variant record the first int names the active
 * alternative, and a negative value there means the value lives in a heap copy. Copy and assign
 * helpers raise the engaged byte only after the payload is built, and dispose helpers destroy only
 * while it is set, so the two must be paired. DestroyVariantContent and VisitEquals dispatch on
 * the alternative number to per-kind release and compare routines, while many small members only
 * store an address, forward to a WriteValue overload, or return an argument unchanged.
 */
using System.Runtime.CompilerServices;

internal partial class Module1
{
	/// <summary>
	/// Writes the bitwise complement of eight 16-bit values (16 bytes) from source into target and
	/// returns target; for example 0x0000 becomes 0xFFFF, which reads as -1 through the short view.
	/// Each element is read before its own slot is written, so passing the same pointer for both
	/// complements in place.
	/// </summary>
	internal unsafe static HalfFloat* OnesComplementCopy(HalfFloat* source, HalfFloat* target)
	{
		ushort* from = (ushort*)source;
		short* to = (short*)target;
		to[0] = (short)~from[0];
		to[1] = (short)~from[1];
		to[2] = (short)~from[2];
		to[3] = (short)~from[3];
		to[4] = (short)~from[4];
		to[5] = (short)~from[5];
		to[6] = (short)~from[6];
		to[7] = (short)~from[7];
		return target;
	}

	/// <summary>
	/// Copies an optional wide-string slot whose flag is byte 0 and whose payload starts 4 bytes
	/// in. The flag is cleared first and raised only after the copy succeeds, so the target is
	/// never marked as holding a half-built string.
	/// </summary>
	[SpecialName]
	internal unsafe static w2* CopyOptionalValue(w2* target, w2* source)
	{
		*(sbyte*)target = 0;
		// A zero source flag leaves the target disengaged with nothing constructed.
		if (*(byte*)source != 0)
		{
			void* storage = (byte*)target + 4;
			bool constructed = false;
			// The constructed flag tells the finally block whether CopyConstructWideString
			// returned normally; on an exception it stays false, PlacementDelete runs on the
			// storage, and the exception propagates before the flag is set.
			try
			{
				if (storage != null)
				{
					CopyConstructWideString((NativeSequence*)storage, (NativeSequence*)((byte*)source + 4));
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					PlacementDelete(storage, storage);
				}
			}
			*(sbyte*)target = 1;
		}
		return target;
	}

	/// <summary>
	/// Destroys the payload only when the engaged byte is nonzero, then clears it, so a second call
	/// on the same slot does nothing.
	/// </summary>
	internal unsafe static void DisposeOptionalValue(w2* value)
	{
		if (*(byte*)value != 0)
		{
			DestroyWideString((NativeSequence*)((byte*)value + 4));
			*(sbyte*)value = 0;
		}
	}

	/// <summary>
	/// Releasing an aha needs no work here; the other empty Release methods below are likewise
	/// no-ops.
	/// </summary>
	internal unsafe static void ReleaseAha(aha* value)
	{
	}

	/// <summary>
	/// Returns the pointer unchanged.
	/// </summary>
	internal unsafe static id* ReturnSelf(id* value)
	{
		return value;
	}

	internal unsafe static void ReleaseId(id* value)
	{
	}

	internal unsafe static void ReleaseAf(af* value)
	{
	}

	internal unsafe static void ReleaseSw(sw* value)
	{
	}

	internal unsafe static void ReleaseAb1(ab1* value)
	{
	}

	internal unsafe static void ReleaseFa(fa* value)
	{
	}

	internal unsafe static void ReleaseAvy(avy* value)
	{
	}

	/// <summary>
	/// Same layout and exception rule as CopyOptionalValue, applied to a cp slot: flag at byte 0,
	/// wide string at offset 4, flag set to 1 only after the copy constructor returns.
	/// </summary>
	[SpecialName]
	internal unsafe static cp* CopyOptionalString(cp* target, cp* source)
	{
		*(sbyte*)target = 0;
		if (*(byte*)source != 0)
		{
			void* storage = (byte*)target + 4;
			bool constructed = false;
			try
			{
				if (storage != null)
				{
					CopyConstructWideString((NativeSequence*)storage, (NativeSequence*)((byte*)source + 4));
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					PlacementDelete(storage, storage);
				}
			}
			*(sbyte*)target = 1;
		}
		return target;
	}

	/// <summary>
	/// Destroys the wide string at offset 4 only when engaged and then clears the flag, which makes
	/// repeated disposal harmless.
	/// </summary>
	internal unsafe static void DisposeOptionalString(cp* value)
	{
		if (*(byte*)value != 0)
		{
			DestroyWideString((NativeSequence*)((byte*)value + 4));
			*(sbyte*)value = 0;
		}
	}

	/// <summary>
	/// A negative stored value marks a heap backup and encodes the alternative as -1 - index. So -1
	/// decodes to 0, -3 to 2, and 5 stays 5; applying the mapping twice gives back the original
	/// number.
	/// </summary>
	internal unsafe static int ReadVariantIndex(NVarCharVariant* source)
	{
		int value = *(int*)source;
		if (value < 0)
		{
			return -1 - value;
		}
		return value;
	}

	/// <summary>
	/// Same decoding as the NVarCharVariant overload.
	/// </summary>
	internal unsafe static int ReadVariantIndex(VarBinaryVariant* source)
	{
		int value = *(int*)source;
		if (value < 0)
		{
			return -1 - value;
		}
		return value;
	}

	internal unsafe static int ReadVariantIndex(VarCharVariant* source)
	{
		int value = *(int*)source;
		if (value < 0)
		{
			return -1 - value;
		}
		return value;
	}

	internal unsafe static int ReadVariantIndex(XmlVariant* source)
	{
		int value = *(int*)source;
		if (value < 0)
		{
			return -1 - value;
		}
		return value;
	}

	/// <summary>
	/// Stores the source address as a 32-bit int in the first 4 bytes of target and returns target,
	/// so the comparer refers to the variant rather than copying it. The int cast matches the
	/// 4-byte pointer slots this file reads back through *(int*).
	/// </summary>
	internal unsafe static af* InitVariantComparer(af* target, NVarCharVariant* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static sw* InitVariantComparer(sw* target, VarBinaryVariant* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static ab1* InitVariantComparer(ab1* target, VarCharVariant* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static fa* InitVariantComparer(fa* target, XmlVariant* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static void ReleaseBu(bu* value)
	{
	}

	internal unsafe static avy* PassThrough(avy* value)
	{
		return value;
	}

	/// <summary>
	/// Builds a copy of source in the payload at offset 4 and then marks the slot engaged. Unlike
	/// CopyOptionalString it neither clears nor checks the flag first, so target must already be
	/// disengaged, for instance after DisposeOptionalString or ResetOptionalString, or the old
	/// payload is written over without being destroyed.
	/// </summary>
	internal unsafe static void AssignOptionalString(cp* target, NativeSequence* source)
	{
		void* storage = (byte*)target + 4;
		bool constructed = false;
		try
		{
			if (storage != null)
			{
				CopyConstructWideString((NativeSequence*)storage, source);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				PlacementDelete(storage, storage);
			}
		}
		*(sbyte*)target = 1;
	}

	/// <summary>
	/// Same check, destroy and clear sequence as DisposeOptionalString for a cp slot.
	/// </summary>
	internal unsafe static void DisposeHandleValue(cp* value)
	{
		if (*(byte*)value != 0)
		{
			DestroyWideString((NativeSequence*)((byte*)value + 4));
			*(sbyte*)value = 0;
		}
	}

	/// <summary>
	/// Writes the raw number with no encoding; a caller marking a backup must pass the already
	/// encoded negative value, for example -1 - 2 = -3 for alternative 2.
	/// </summary>
	internal unsafe static void SetVariantIndex(NVarCharVariant* target, int value)
	{
		*(int*)target = value;
	}

	/// <summary>
	/// True exactly when the stored number is negative, the backup encoding that ReadVariantIndex
	/// undoes.
	/// </summary>
	internal unsafe static bool IsVariantBackup(NVarCharVariant* source)
	{
		return *(int*)source < 0;
	}

	internal unsafe static aha* PassThrough(aha* value)
	{
		return value;
	}

	internal unsafe static void* AsVoidPointer(aha* value)
	{
		return value;
	}

	internal unsafe static void SetVariantIndex(VarBinaryVariant* target, int value)
	{
		*(int*)target = value;
	}

	internal unsafe static bool IsVariantBackup(VarBinaryVariant* source)
	{
		return *(int*)source < 0;
	}

	internal unsafe static void SetVariantIndex(VarCharVariant* target, int value)
	{
		*(int*)target = value;
	}

	internal unsafe static bool IsVariantBackup(VarCharVariant* source)
	{
		return *(int*)source < 0;
	}

	internal unsafe static void SetVariantIndex(XmlVariant* target, int value)
	{
		*(int*)target = value;
	}

	internal unsafe static bool IsVariantBackup(XmlVariant* source)
	{
		return *(int*)source < 0;
	}

	/// <summary>
	/// Destroys the payload without checking the engaged byte, so it may only be called on an
	/// engaged slot; the flag is then cleared. The marker argument is not read.
	/// </summary>
	internal unsafe static void ResetOptionalString(cp* target, Marker marker)
	{
		DestroyWideString((NativeSequence*)((byte*)target + 4));
		*(sbyte*)target = 0;
	}

	internal unsafe static void* AsVoidPointer(a1m* value)
	{
		return value;
	}

	/// <summary>
	/// Returns the payload address at offset 4 without checking the flag, so the result refers to a
	/// live string only while the slot is engaged.
	/// </summary>
	internal unsafe static NativeSequence* GetOptionalStringStorage(cp* value)
	{
		return (NativeSequence*)((byte*)value + 4);
	}

	/// <summary>
	/// Same offset as GetOptionalStringStorage.
	/// </summary>
	internal unsafe static NativeSequence* GetHandleStorageAlt(cp* value)
	{
		return (NativeSequence*)((byte*)value + 4);
	}

	/// <summary>
	/// Returns value unchanged; owner and marker are not read.
	/// </summary>
	internal unsafe static NativeSequence* PassThroughHandle(cp* owner, NativeSequence* value, Marker marker)
	{
		return value;
	}

	/// <summary>
	/// Each typed writer below forwards to the WriteValue overload for its value type; where a cy
	/// context argument appears it is never read.
	/// </summary>
	internal unsafe static void WriteDate(ValueWriter* writer, DateValue* value)
	{
		WriteValue(writer, value);
	}

	internal unsafe static void WriteDateTime2(ValueWriter* writer, DateTime2Value* value)
	{
		WriteValue(writer, value);
	}

	internal unsafe static void WriteTime(ValueWriter* writer, TimeValue* value)
	{
		WriteValue(writer, value);
	}

	internal unsafe static void WriteDateTimeOffset(ValueWriter* writer, DateTimeOffsetValue* value)
	{
		WriteValue(writer, value);
	}

	internal unsafe static void WriteSmallDateTime(ValueWriter* writer, SmallDateTimeValue* value)
	{
		WriteValue(writer, value);
	}

	/// <summary>
	/// Integral writers dereference first and pass the value itself rather than the pointer.
	/// </summary>
	internal unsafe static void WriteLongRef(ValueWriter* writer, long* value, cy* context)
	{
		WriteValue(writer, *value);
	}

	/// <summary>
	/// Reads the bool as a raw byte, so any nonzero byte is written as true.
	/// </summary>
	internal unsafe static void WriteBoolRef(ValueWriter* writer, bool* value, cy* context)
	{
		WriteValue(writer, *(byte*)value != 0);
	}

	internal unsafe static void WriteMoneyRef(ValueWriter* writer, MoneyValue* value, cy* context)
	{
		WriteValue(writer, value);
	}

	internal unsafe static void WriteIntRef(ValueWriter* writer, int* value, cy* context)
	{
		WriteValue(writer, *value);
	}

	internal unsafe static void WriteDateTimeRef(ValueWriter* writer, DateTimeValue* value, cy* context)
	{
		WriteValue(writer, value);
	}

	internal unsafe static void WriteStringRef(ValueWriter* writer, NativeSequence* value, cy* context)
	{
		WriteValue(writer, value);
	}

	internal unsafe static void WriteShortRef(ValueWriter* writer, short* value, cy* context)
	{
		WriteValue(writer, *value);
	}

	internal unsafe static void WriteGuidRef(ValueWriter* writer, UniqueIdentifierValue* value, cy* context)
	{
		WriteValue(writer, value);
	}

	/// <summary>
	/// Widens the unsigned byte to int so the int overload of WriteValue is used; 200 stays 200
	/// because no sign extension occurs.
	/// </summary>
	internal unsafe static void WriteByteRef(ValueWriter* writer, byte* value, cy* context)
	{
		int number = (int)(*value);
		WriteValue(writer, number);
	}

	/// <summary>
	/// Reinterprets the header as a HeaderBlock and hands it to FreeSmallBuffer.
	/// </summary>
	internal unsafe static void ReleaseHeader(asa* value)
	{
		FreeSmallBuffer((HeaderBlock*)value);
	}

	/// <summary>
	/// Reads the first 4 bytes of source as a 32-bit address; ReadBliValue does the same.
	/// </summary>
	internal unsafe static ab8* ReadBliPointer(bli* source)
	{
		return (ab8*)(*(int*)source);
	}

	internal unsafe static ab8* ReadBliValue(bli* source)
	{
		return (ab8*)(*(int*)source);
	}

	internal unsafe static void* AhaAsVoidPointer(aha* value)
	{
		return value;
	}

	/// <summary>
	/// The NativeIterator sits 12 bytes into the aj2 record, and GetCString is called on it to get
	/// the buffer.
	/// </summary>
	internal unsafe static sbyte* GetAj2Buffer(aj2* source)
	{
		return GetCString((NativeIterator*)((byte*)source + 12));
	}

	/// <summary>
	/// Stores the address of the variant comparer in the visitor's first 4 bytes, the same pattern
	/// as InitVariantComparer.
	/// </summary>
	internal unsafe static all* InitEqualsVisitor(all* target, af* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static ku* InitEqualsVisitor(ku* target, sw* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static abq* InitEqualsVisitor(abq* target, ab1* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static blx* InitEqualsVisitor(blx* target, fa* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	/// <summary>
	/// Swaps two 8-byte values as two 32-bit halves. Example: left {1, 2} and right {3, 4} end as
	/// left {3, 4} and right {1, 2}; if both pointers are the same, each swap rewrites the same
	/// value and nothing changes.
	/// </summary>
	internal unsafe static void SwapCyValues(cy* left, cy* right)
	{
		int* first = (int*)left;
		int* second = (int*)right;
		int head = first[0];
		first[0] = second[0];
		second[0] = head;
		int tail = second[1];
		second[1] = first[1];
		first[1] = tail;
	}

	/// <summary>
	/// Every PassThrough overload taking a b2 target ignores the source and returns target
	/// unchanged.
	/// </summary>
	internal unsafe static b2* PassThrough(b2* target, NativeBlock* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, BigIntColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, BinaryColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, BitColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, CharColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, DateColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, DateTimeColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, DateTime2Column* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, DateTimeOffsetColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, DecimalColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, FloatColumn* source)
	{
		return target;
	}

	/// <summary>
	/// WriteOutOfRowValue takes the value first and the writer second; context is not read.
	/// </summary>
	internal unsafe static void WriteLargeValueRef(ValueWriter* writer, OutOfRowValueRef* value, cy* context)
	{
		WriteOutOfRowValue(value, writer);
	}

	internal unsafe static b2* PassThrough(b2* target, ImageColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, IntColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, MoneyColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, NCharColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, NTextColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, NumericColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, NVarCharColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, RealColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, SmallDateTimeColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, SmallIntColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, SmallMoneyColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, SqlVariantColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, TextColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, TimeColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, TimestampColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, TinyIntColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, UniqueIdentifierColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, VarBinaryColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, VarCharColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, UdtColumn* source)
	{
		return target;
	}

	/// <summary>
	/// Passes the buffer pointer on to WriteValue.
	/// </summary>
	internal unsafe static void WriteBinaryRef(ValueWriter* writer, ByteBuffer* value, cy* context)
	{
		WriteValue(writer, value);
	}

	internal unsafe static b2* PassThrough(b2* target, XmlColumn* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, NativeCacheCore* source)
	{
		return target;
	}

	internal unsafe static b2* PassThrough(b2* target, ValueHandleTable* source)
	{
		return target;
	}

	/// <summary>
	/// Swaps two pointer slots through 32-bit int views.
	/// </summary>
	internal unsafe static void SwapPointers(ajq** left, ajq** right)
	{
		int saved = *(int*)left;
		*(int*)left = *(int*)right;
		*(int*)right = saved;
	}

	/// <summary>
	/// Every NullLookup overload returns null without reading item or allocator.
	/// </summary>
	internal unsafe static void* NullLookup(rp* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(rl* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(anj* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(biw* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(afl* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(a4q* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(xb* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(axx* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(bdd* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(apa* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(ij* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(a9g* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(av4* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(av0* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(ahj* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(bgu* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(xk* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(aph* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(kl* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(mg* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(anc* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(bja* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(afs* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(a5o* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(l3* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(adx* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(az9* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(al5* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(a2r* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(fy* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(awg* item, al4* allocator)
	{
		return null;
	}

	internal unsafe static void* NullLookup(bck* item, al4* allocator)
	{
		return null;
	}

	/// <summary>
	/// Tears down the payload of the active alternative: 0 holds a wide string and 1 an out-of-row
	/// value. A non-negative which means the payload lives in storage itself and is destroyed
	/// there. A negative which means storage holds a 32-bit pointer to a heap copy, which is
	/// destroyed and then freed with FreeHeapBlock, and skipped when null.
	/// </summary>
	internal unsafe static void DestroyVariantContent(int which, int alternative, id* frame, void* storage, Marker marker, NVarCharVariant.c kind, aun* context, a5j* tag)
	{
		switch (alternative)
		{
		case 0:
			if (which >= 0)
			{
				DestroyWideString((NativeSequence*)storage);
			}
			else
			{
				// The destroy call comes before FreeHeapBlock so the string is torn down while its
				// block is still allocated.
				NativeSequence* ptr = (NativeSequence*)(*(int*)storage);
				if (ptr != null)
				{
					DestroyWideString(ptr);
					FreeHeapBlock(ptr);
				}
			}
			// Returning here keeps alternatives 0 and 1 from reaching the calls below.
			return;
		case 1:
			if (which >= 0)
			{
				ReleaseOutOfRowValue((OutOfRowValueRef*)storage);
			}
			else
			{
				OutOfRowValueRef* ptr2 = (OutOfRowValueRef*)(*(int*)storage);
				if (ptr2 != null)
				{
					ReleaseOutOfRowValue(ptr2);
					FreeHeapBlock(ptr2);
				}
			}
			return;
		}
		// Alternatives 2 through 19 go to ReleaseVoidValue with a loop count of 20 - alternative,
		// so 15 for alternative 5; any alternative other than 0 or 1 then reaches ReleaseVoidCase,
		// and both of these call ThrowInvalidVariant.
		if (alternative >= 2 && alternative <= 19)
		{
			for (int remaining = 20 - alternative; remaining > 0; remaining--)
			{
				ReleaseVoidValue(which, frame, storage, (apy*)null, kind, 1);
			}
		}
		ReleaseVoidCase(which, alternative, frame, storage, default(ah6), kind, null, null);
	}

	/// <summary>
	/// Same dispatch as the NVarCharVariant overload, but alternative 0 holds a narrow string
	/// released with DestroyString.
	/// </summary>
	internal unsafe static void DestroyVariantContent(int which, int alternative, id* frame, void* storage, Marker marker, VarCharVariant.b kind, aun* context, aqu* tag)
	{
		switch (alternative)
		{
		case 0:
			if (which >= 0)
			{
				DestroyString((NativeIterator*)storage);
			}
			else
			{
				NativeIterator* ptr = (NativeIterator*)(*(int*)storage);
				if (ptr != null)
				{
					DestroyString(ptr);
					FreeHeapBlock(ptr);
				}
			}
			return;
		case 1:
			if (which >= 0)
			{
				ReleaseOutOfRowValue((OutOfRowValueRef*)storage);
			}
			else
			{
				OutOfRowValueRef* ptr2 = (OutOfRowValueRef*)(*(int*)storage);
				if (ptr2 != null)
				{
					ReleaseOutOfRowValue(ptr2);
					FreeHeapBlock(ptr2);
				}
			}
			return;
		}
		if (alternative >= 2 && alternative <= 19)
		{
			for (int remaining = 20 - alternative; remaining > 0; remaining--)
			{
				ReleaseVoidValue(which, frame, storage, (apy*)null, kind, 1);
			}
		}
		ReleaseVoidCase(which, alternative, frame, storage, default(ah6), kind, null, null);
	}

	/// <summary>
	/// Same dispatch again, with alternative 0 holding a ByteBuffer released by DestroyByteBuffer.
	/// </summary>
	internal unsafe static void DestroyVariantContent(int which, int alternative, id* frame, void* storage, Marker marker, XmlVariant.b kind, aun* context, c2* tag)
	{
		switch (alternative)
		{
		case 0:
			if (which >= 0)
			{
				DestroyByteBuffer((ByteBuffer*)storage);
			}
			else
			{
				ByteBuffer* ptr = (ByteBuffer*)(*(int*)storage);
				if (ptr != null)
				{
					DestroyByteBuffer(ptr);
					FreeHeapBlock(ptr);
				}
			}
			return;
		case 1:
			if (which >= 0)
			{
				ReleaseOutOfRowValue((OutOfRowValueRef*)storage);
			}
			else
			{
				OutOfRowValueRef* ptr2 = (OutOfRowValueRef*)(*(int*)storage);
				if (ptr2 != null)
				{
					ReleaseOutOfRowValue(ptr2);
					FreeHeapBlock(ptr2);
				}
			}
			return;
		}
		if (alternative >= 2 && alternative <= 19)
		{
			for (int remaining = 20 - alternative; remaining > 0; remaining--)
			{
				ReleaseVoidValue(which, frame, storage, (apy*)null, kind, 1);
			}
		}
		ReleaseVoidCase(which, alternative, frame, storage, default(ah6), kind, null, null);
	}

	/// <summary>
	/// Each StoreAddress overload writes the source address as a 32-bit int into the target's first
	/// 4 bytes and returns target.
	/// </summary>
	internal unsafe static iu* StoreAddress(iu* target, acf* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static a8y* StoreAddress(a8y* target, ase* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static fh* StoreAddress(fh* target, ahv* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static az1* StoreAddress(az1* target, pl* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	internal unsafe static gy* StoreAddress(gy* target, aqi* source)
	{
		*(int*)target = (int)source;
		return target;
	}

	/// <summary>
	/// Same inline-or-pointer rule as the case 0 branch of DestroyVariantContent for an NVarCharVariant.
	/// </summary>
	internal unsafe static void ReleaseWideStringValue(int offset, id* frame, void* storage, NativeSequence* tag, NVarCharVariant.c kind, int flag)
	{
		if (offset >= 0)
		{
			DestroyWideString((NativeSequence*)storage);
			return;
		}
		// A null stored pointer means no heap copy exists, so nothing is destroyed or freed.
		NativeSequence* ptr = (NativeSequence*)(*(int*)storage);
		if (ptr != null)
		{
			DestroyWideString(ptr);
			FreeHeapBlock(ptr);
		}
	}

	/// <summary>
	/// For an out-of-row value of an NVarCharVariant, a non-negative offset releases it in place,
	/// while a negative one releases the heap copy its pointer names and frees that block; frame,
	/// tag, kind and flag are not read.
	/// </summary>
	internal unsafe static void ReleaseLargeValue(int offset, id* frame, void* storage, OutOfRowValueRef* tag, NVarCharVariant.c kind, int flag)
	{
		if (offset >= 0)
		{
			ReleaseOutOfRowValue((OutOfRowValueRef*)storage);
			return;
		}
		OutOfRowValueRef* ptr = (OutOfRowValueRef*)(*(int*)storage);
		if (ptr != null)
		{
			ReleaseOutOfRowValue(ptr);
			FreeHeapBlock(ptr);
		}
	}

	/// <summary>
	/// Calls ThrowInvalidVariant for alternatives without a payload type; none of its arguments are
	/// read.
	/// </summary>
	internal unsafe static void ReleaseVoidValue(int offset, id* frame, void* storage, apy* tag, NVarCharVariant.c kind, int flag)
	{
		ThrowInvalidVariant();
	}

	/// <summary>
	/// The catch-all for alternatives DestroyVariantContent does not handle itself; it also calls
	/// ThrowInvalidVariant.
	/// </summary>
	internal unsafe static void ReleaseVoidCase(int offset, int state, id* frame, void* storage, ah6 marker, NVarCharVariant.c kind, bll* context, akc* tag)
	{
		ThrowInvalidVariant();
	}

	/// <summary>
	/// Alternatives 0 and 1 both call VariantEquals, passing which, owner, storage and kind
	/// through; alternatives 2 through 19, and any other value, fall out of the switch and return
	/// false.
	/// </summary>
	internal unsafe static bool VisitEquals(int which, int alternative, all* owner, void* storage, Marker marker, NVarCharVariant.c kind, aun* context, a5j* tag)
	{
		switch (alternative)
		{
		case 0:
			return VariantEquals(which, owner, storage, 0, kind, 1);
		case 1:
			return VariantEquals(which, owner, storage, 0, kind, 1);
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
		case 16:
		case 17:
		case 18:
		case 19:
			break;
		}
		return false;
	}

	/// <summary>
	/// Same in-place or heap-copy release as the NVarCharVariant ReleaseLargeValue, for a
	/// VarBinaryVariant.
	/// </summary>
	internal unsafe static void ReleaseLargeValue(int offset, id* frame, void* storage, OutOfRowValueRef* tag, VarBinaryVariant.c kind, int flag)
	{
		if (offset >= 0)
		{
			ReleaseOutOfRowValue((OutOfRowValueRef*)storage);
			return;
		}
		OutOfRowValueRef* ptr = (OutOfRowValueRef*)(*(int*)storage);
		if (ptr != null)
		{
			ReleaseOutOfRowValue(ptr);
			FreeHeapBlock(ptr);
		}
	}

	/// <summary>
	/// Calls ThrowInvalidVariant, as for the other variant kinds.
	/// </summary>
	internal unsafe static void ReleaseVoidValue(int offset, id* frame, void* storage, apy* tag, VarBinaryVariant.c kind, int flag)
	{
		ThrowInvalidVariant();
	}

	internal unsafe static void ReleaseVoidCase(int offset, int state, id* frame, void* storage, ah6 marker, VarBinaryVariant.c kind, bll* context, akc* tag)
	{
		ThrowInvalidVariant();
	}

	/// <summary>
	/// Same result rule as the NVarCharVariant VisitEquals: VariantEquals for alternatives 0 and 1,
	/// false otherwise.
	/// </summary>
	internal unsafe static bool VisitEquals(int which, int alternative, ku* owner, void* storage, Marker marker, VarBinaryVariant.c kind, aun* context, biv* tag)
	{
		switch (alternative)
		{
		case 0:
			return VariantEquals(which, owner, storage, 0, kind, 1);
		case 1:
			return VariantEquals(which, owner, storage, 0, kind, 1);
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
		case 16:
		case 17:
		case 18:
		case 19:
			break;
		}
		return false;
	}

	/// <summary>
	/// Releases a narrow string in place when offset is non-negative. When it is negative, the
	/// string is reached through the stored pointer and released, and FreeHeapBlock then frees the
	/// block; a null pointer is skipped.
	/// </summary>
	internal unsafe static void ReleaseNarrowStringValue(int offset, id* frame, void* storage, NativeIterator* tag, VarCharVariant.b kind, int flag)
	{
		if (offset >= 0)
		{
			DestroyString((NativeIterator*)storage);
			return;
		}
		NativeIterator* ptr = (NativeIterator*)(*(int*)storage);
		if (ptr != null)
		{
			DestroyString(ptr);
			FreeHeapBlock(ptr);
		}
	}

	/// <summary>
	/// Out-of-row release for a VarCharVariant, same rule as the other ReleaseLargeValue overloads.
	/// </summary>
	internal unsafe static void ReleaseLargeValue(int offset, id* frame, void* storage, OutOfRowValueRef* tag, VarCharVariant.b kind, int flag)
	{
		if (offset >= 0)
		{
			ReleaseOutOfRowValue((OutOfRowValueRef*)storage);
			return;
		}
		OutOfRowValueRef* ptr = (OutOfRowValueRef*)(*(int*)storage);
		if (ptr != null)
		{
			ReleaseOutOfRowValue(ptr);
			FreeHeapBlock(ptr);
		}
	}

	/// <summary>
	/// Calls ThrowInvalidVariant for a VarCharVariant alternative with no payload handling.
	/// </summary>
	internal unsafe static void ReleaseVoidValue(int offset, id* frame, void* storage, apy* tag, VarCharVariant.b kind, int flag)
	{
		ThrowInvalidVariant();
	}

	internal unsafe static void ReleaseVoidCase(int offset, int state, id* frame, void* storage, ah6 marker, VarCharVariant.b kind, bll* context, akc* tag)
	{
		ThrowInvalidVariant();
	}

	/// <summary>
	/// VariantEquals for alternatives 0 and 1, false for every other alternative.
	/// </summary>
	internal unsafe static bool VisitEquals(int which, int alternative, abq* owner, void* storage, Marker marker, VarCharVariant.b kind, aun* context, aqu* tag)
	{
		switch (alternative)
		{
		case 0:
			return VariantEquals(which, owner, storage, 0, kind, 1);
		case 1:
			return VariantEquals(which, owner, storage, 0, kind, 1);
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
		case 16:
		case 17:
		case 18:
		case 19:
			break;
		}
		return false;
	}

	/// <summary>
	/// Destroys a ByteBuffer in place for a non-negative offset; for a negative one it follows the
	/// stored pointer, destroys the buffer and frees its heap block, skipping a null pointer.
	/// </summary>
	internal unsafe static void ReleaseByteBufferValue(int offset, id* frame, void* storage, ByteBuffer* tag, XmlVariant.b kind, int flag)
	{
		if (offset >= 0)
		{
			DestroyByteBuffer((ByteBuffer*)storage);
			return;
		}
		ByteBuffer* ptr = (ByteBuffer*)(*(int*)storage);
		if (ptr != null)
		{
			DestroyByteBuffer(ptr);
			FreeHeapBlock(ptr);
		}
	}

	/// <summary>
	/// Out-of-row release for an XmlVariant, with the same in-place or heap-copy rule.
	/// </summary>
	internal unsafe static void ReleaseLargeValue(int offset, id* frame, void* storage, OutOfRowValueRef* tag, XmlVariant.b kind, int flag)
	{
		if (offset >= 0)
		{
			ReleaseOutOfRowValue((OutOfRowValueRef*)storage);
			return;
		}
		OutOfRowValueRef* ptr = (OutOfRowValueRef*)(*(int*)storage);
		if (ptr != null)
		{
			ReleaseOutOfRowValue(ptr);
			FreeHeapBlock(ptr);
		}
	}

	/// <summary>
	/// Calls ThrowInvalidVariant for XmlVariant alternatives with no payload handling.
	/// </summary>
	internal unsafe static void ReleaseVoidValue(int offset, id* frame, void* storage, apy* tag, XmlVariant.b kind, int flag)
	{
		ThrowInvalidVariant();
	}

	/// <summary>
	/// Catch-all for XmlVariant alternatives, also calling ThrowInvalidVariant.
	/// </summary>
	internal unsafe static void ReleaseVoidCase(int offset, int state, id* frame, void* storage, ah6 marker, XmlVariant.b kind, bll* context, akc* tag)
	{
		ThrowInvalidVariant();
	}

	/// <summary>
	/// Compares through VariantEquals for alternatives 0 and 1 only; all others yield false.
	/// </summary>
	internal unsafe static bool VisitEquals(int which, int alternative, blx* owner, void* storage, Marker marker, XmlVariant.b kind, aun* context, c2* tag)
	{
		switch (alternative)
		{
		case 0:
			return VariantEquals(which, owner, storage, 0, kind, 1);
		case 1:
			return VariantEquals(which, owner, storage, 0, kind, 1);
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
		case 16:
		case 17:
		case 18:
		case 19:
			break;
		}
		return false;
	}
}
