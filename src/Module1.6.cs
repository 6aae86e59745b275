using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// The engine's heap: AllocateMemory and b(uint) take a block of the given size, and
	/// FreeMemory, eqw, DeleteObject and DeleteNative give one back. A null block is skipped.
	/// </summary>
	internal unsafe static void* AllocateMemory(uint size)
	{
		return NativeMemory.AllocZeroed(size == 0U ? 1U : size);
	}

	internal unsafe static void* b(uint size)
	{
		return AllocateMemory(size);
	}

	internal unsafe static void FreeMemory(void* block)
	{
		NativeMemory.Free(block);
	}

	internal unsafe static void eqw(void* block)
	{
		NativeMemory.Free(block);
	}

	internal unsafe static void DeleteObject(void* block)
	{
		NativeMemory.Free(block);
	}

	internal unsafe static void DeleteNative(void* block)
	{
		NativeMemory.Free(block);
	}
}
