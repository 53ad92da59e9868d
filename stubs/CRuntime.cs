// Stand-in: the C runtime of the native side (operator new/delete, _invalid_parameter_noinfo_noreturn,
// _atexit_m). The heap is one anonymous mapping below 2 GB, as in a 32-bit process, so that the
// bridge's 32-bit pointer copies stay valid.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

unsafe partial class Module1
{
	const long HeapBase = 0x10000000, HeapSize = 0x10000000;
	static byte* s_pHeapNext, s_pHeapEnd;
	static readonly Dictionary<uint, Stack<IntPtr>> s_freeBlocks = new();
	internal static int s_nHeapBlocks;

	[DllImport("libc", EntryPoint = "mmap")]
	static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

	internal static void* @new(int _Size) => @new((uint)_Size);

	internal static void* @new(uint _Size)
	{
		lock (s_freeBlocks)
		{
			if (s_pHeapNext == null)
			{
				var p = mmap(new IntPtr(HeapBase), new UIntPtr((ulong)HeapSize), 3, 0x22, -1, IntPtr.Zero);
				if ((long)p == -1 || (long)p + HeapSize > 0x80000000)
				{
					throw new OutOfMemoryException("no heap below 2 GB");
				}

				s_pHeapNext = (byte*)p;
				s_pHeapEnd = s_pHeapNext + HeapSize;
			}

			uint size = (_Size + 7) & ~7u;
			byte* block;
			if (s_freeBlocks.TryGetValue(size, out var free) && free.Count > 0)
			{
				block = (byte*)free.Pop();
			}
			else
			{
				if (s_pHeapEnd - s_pHeapNext < size + 8)
				{
					throw new OutOfMemoryException();
				}

				block = s_pHeapNext;
				s_pHeapNext += size + 8;
				*(uint*)block = size;
			}

			s_nHeapBlocks++;
			// Zeroes every block, unlike the C runtime's operator new, which leaves new storage
			// uninitialized.
			for (uint i = 0; i < size; i++)
			{
				block[8 + i] = 0;
			}

			return block + 8;
		}
	}

	internal static void delete(void* _Block)
	{
		if (_Block == null)
		{
			return;
		}

		lock (s_freeBlocks)
		{
			byte* block = (byte*)_Block - 8;
			uint size = *(uint*)block;
			if (!s_freeBlocks.TryGetValue(size, out var free))
			{
				s_freeBlocks[size] = free = new Stack<IntPtr>();
			}

			free.Push((IntPtr)block);
			s_nHeapBlocks--;
		}
	}

	internal static void delete(void* _Block, int _Size)
	{
		delete(_Block);
	}

	internal static void _invalid_parameter_noinfo_noreturn()
	{
		// Throws a catchable exception, while the C runtime ends the process here.
		throw new ArgumentException("invalid parameter");
	}

	internal static void _atexit_m(delegate*<void> _Function)
	{
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => _Function();
	}
}
