/*
 * Connects a native-facing wrapper object to managed Lync plugin modules, and provides the native
 * runtime support that connection needs. A LyncWrapper block stores caller-supplied logger,
 * listener and interceptor pointers plus a pointer to a 52-byte private block. The private block's
 * slots hold 32-bit GCHandle values that name the managed LyncInstance, the contacts, presence and
 * call modules, and the delegates attached to their events. Most public entry points only forward
 * to that private block, which creates each module on first use and disposes it through the Reset
 * helpers. Contact results are copied into native TranslatedContact records, whose vectors and
 * strings are handled by the allocation, vector and string helpers that follow. The rest of the
 * file covers loading and unloading: staged initialization with a shared domain count, an unload
 * handler, and lock-guarded exit-callback tables that grow on demand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Threading;
using CrtImplementationDetails;
using raltelin.lp;
using ContactEndpointData = raltelin.lp.Detail.ContactEndpointData;

[assembly: AssemblyVersion("2.6.0.0")]
[assembly: TargetFramework(".NETFramework,Version=v4.6.2", FrameworkDisplayName=".NET Framework 4.6.2")]
internal partial class Module1
{
	/// <summary>
	/// Progress marker for one initialization stage; ResetInitializedVtables returns it to
	/// Progress.START.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress s_initializedVtables;

	/// <summary>
	/// Set to 1 by the Interlocked.Exchange in DomainUnload, so the unload body runs at most once
	/// while s_initialized is nonzero; ResetUninitialized clears it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int s_uninitialized;

	/// <summary>
	/// Progress marker for the native initialization stage; ResetInitializedNative returns it to
	/// Progress.START.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress s_initializedNative;

	/// <summary>
	/// Nonzero once loading has completed. While it is 0, DomainUnload does nothing, and
	/// ResetInitialized puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int s_initialized;

	/// <summary>
	/// Progress marker for per-process initialization; ResetInitializedPerProcess returns it to
	/// Progress.START.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress s_initializedPerProcess;

	/// <summary>
	/// Records whether the module is running in the default domain; ResetIsDefaultDomain clears it
	/// to false.
	/// </summary>
	[FixedAddressValueType]
	internal static bool s_isDefaultDomain;

	/// <summary>
	/// Progress marker for per-appdomain initialization; ResetInitializedPerAppDomain returns it to
	/// Progress.START.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress s_initializedPerAppDomain;

	/// <summary>
	/// End pointer of the appdomain exit-callback table, held only in EncodePointer form. It starts
	/// equal to the begin pointer in _initatexit_app_domain and moves 4 bytes forward for each
	/// callback that _atexit_helper stores.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value for the object used as the exit-table monitor, or null when there is
	/// none. GetExitLockHandle turns it back into a GCHandle, and CreateExitLock clears it before
	/// storing a new one.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* s_exitLockHandle;

	/// <summary>
	/// Count of exit-lock references not yet released. AddExitLockReference raises it and resets it
	/// to 0 whenever it creates a new lock object; RemoveExitLockReference lowers it and frees the
	/// handle when it reaches 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int s_exitLockRefCount;

	/// <summary>
	/// Capacity of the appdomain exit table in 4-byte slots. It is 32 for the initial 128-byte
	/// block, and _atexit_helper raises it each time the table grows.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Start of the appdomain exit table, stored encoded; it must go through DecodePointer before
	/// the slots are read or written.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Reverses EncodePointer. The exit-table begin and end pointers are kept only in encoded form
	/// and are decoded here before any access.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint="DecodePointer", SetLastError=false, CallingConvention=CallingConvention.Winapi, CharSet=CharSet.None, ExactSpelling=false, BestFitMapping=false, PreserveSig=true, ThrowOnUnmappableChar=false), ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SuppressUnmanagedCodeSecurity, SecurityCritical]
	public static extern unsafe void* DecodePointer(void* _Ptr);

	/// <summary>
	/// Encodes a pointer for storage. _atexit_helper and the table initializers pass every stored
	/// begin and end pointer through this.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint="EncodePointer", SetLastError=false, CallingConvention=CallingConvention.Winapi, CharSet=CharSet.None, ExactSpelling=false, BestFitMapping=false, PreserveSig=true, ThrowOnUnmappableChar=false), ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SuppressUnmanagedCodeSecurity, SecurityCritical]
	public static extern unsafe void* EncodePointer(void* _Ptr);

	/// <summary>
	/// Bound to the C runtime's abort export, so the allocation and deallocation checks that call
	/// this end the process and never return.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[DllImport("msvcrt.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("msvcrt.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("msvcrt.dll", EntryPoint = "malloc", CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* NewArray(uint p0);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxDetectRethrow(void* p0);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("msvcp140.dll", EntryPoint = "?__ExceptionPtrDestroy@@YAXPAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrDestroy(void* p0);

	/// <summary>
	/// Both delete overloads map to free. free takes only the pointer, so the size argument that
	/// callers pass has no effect on the release.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* p0, uint p1);

	[DllImport("msvcrt.dll", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* p0);

	[DllImport("vcruntime140.dll", EntryPoint = "__std_exception_copy", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	[DllImport("msvcp140.dll", EntryPoint = "?_Xlength_error@std@@YAXPBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ThrowLengthError(sbyte* p0);

	[DllImport("msvcp140.dll", EntryPoint = "?_Xout_of_range@std@@YAXPBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ThrowOutOfRange(sbyte* p0);

	/// <summary>
	/// Raises the C++ bad array length error. AllocateElements calls it when the element count
	/// times the element size would not fit in 32 bits.
	/// </summary>
	[DllImport("msvcp140.dll", EntryPoint = "?_Xbad_array_new_length@std@@YAXXZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void ThrowBadArrayLength();

	[DllImport("msvcp140.dll", EntryPoint = "?__ExceptionPtrCopy@@YAXPAXPBX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

	/// <summary>
	/// Raw allocation through malloc. It returns null on failure, so each caller here checks for
	/// null itself.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "malloc", CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new(uint p0);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("msvcrt.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

	/// <summary>
	/// Array release through free; as with delete, the size argument is not used.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DeleteArray(void* p0, uint p1);

	[DllImport("vcruntime140.dll", EntryPoint = "__std_exception_destroy", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _getFiberPtrId();

	/// <summary>
	/// Runs the C runtime's exit processing without ending the process. UninitializeDefaultDomain
	/// calls it only when native startup ran here.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[DllImport("msvcrt.dll", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("vcruntime140.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("msvcrt.dll", EntryPoint = "?terminate@@YAXXZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	/// <summary>
	/// Moves _N UTF-16 characters. The shift by 1 turns characters into bytes, so 5 characters move
	/// 10 bytes. memmove is used, so the ranges may overlap.
	/// </summary>
	internal unsafe static char* wmemmove(char* _S1, char* _S2, uint _N)
	{
		return (char*)memmove(_S1, _S2, _N << 1);
	}

	/// <summary>
	/// Placement form: it allocates nothing and returns _Where unchanged, so construction happens
	/// in memory the caller already owns.
	/// </summary>
	internal unsafe static void* @new(uint _Size, void* _Where)
	{
		return _Where;
	}

	/// <summary>
	/// Counts the UTF-16 units before the first zero unit by stepping 2 bytes at a time. For "ab"
	/// the scan stops 4 bytes in, and 4 &gt;&gt; 1 gives 2. _First must be non-null and terminated;
	/// an empty string returns 0 without entering the loop.
	/// </summary>
	internal unsafe static uint WideStrLen(char* _First)
	{
		char* ptr;
		uint result;
		if (*(ushort*)_First == 0)
		{
			result = 0u;
		}
		else
		{
			ptr = _First;
			do
			{
				ptr = (char*)((nint)ptr + 2);
			}
			while (*(short*)ptr != 0);
			result = (uint)(int)((nint)ptr - (nint)_First >> 1);
		}
		return result;
	}

	/// <summary>
	/// Copies _Count characters and returns _First1. A zero count skips memmove and still returns
	/// _First1.
	/// </summary>
	internal unsafe static char* WideCopy(char* _First1, char* _First2, uint _Count)
	{
		char* result;
		if (_Count == 0)
		{
			result = _First1;
		}
		else
		{
			result = (char*)memmove(_First1, _First2, _Count << 1);
		}
		return result;
	}

	/// <summary>
	/// Copies exactly one 16-bit unit; no terminator is written.
	/// </summary>
	internal unsafe static void WideAssign(char* _Left, char* _Right)
	{
		*(ushort*)_Left = *(ushort*)_Right;
	}

	/// <summary>
	/// Byte version of WideCopy: _Count bytes, with a zero count skipping memmove.
	/// </summary>
	internal unsafe static sbyte* NarrowCopy(sbyte* _First1, sbyte* _First2, uint _Count)
	{
		sbyte* result;
		if (_Count == 0)
		{
			result = _First1;
		}
		else
		{
			result = (sbyte*)memmove(_First1, _First2, _Count);
		}
		return result;
	}

	internal unsafe static void NarrowAssign(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	/// <summary>
	/// Releases the exception reference held by exceptionPtr through the C++ runtime.
	/// </summary>
	internal unsafe static void DestroyExceptionPtr(std.exception_ptr* exceptionPtr)
	{
		__ExceptionPtrDestroy(exceptionPtr);
	}

	/// <summary>
	/// Copies _Rhs into exceptionPtr through the C++ runtime and returns the target, so assignments
	/// can be chained.
	/// </summary>
	[SpecialName]
	internal unsafe static std.exception_ptr* AssignExceptionPtr(std.exception_ptr* exceptionPtr, std.exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy(exceptionPtr, _Rhs);
		return exceptionPtr;
	}

	internal unsafe static void DestroyContainerBase0(std._Container_base0* container)
	{
	}

	/// <summary>
	/// Assignment zeroes the first 32-bit word of the target instead of copying from other, so the
	/// target never takes over what other's first word refers to.
	/// </summary>
	[SpecialName]
	internal unsafe static std._Container_base12* AssignContainerBase12(std._Container_base12* container, std._Container_base12* other)
	{
		*(int*)container = 0;
		return container;
	}

	/// <summary>
	/// Copies the parent container's first word into the iterator. With a null parent the iterator
	/// is left as it was.
	/// </summary>
	internal unsafe static void AdoptIteratorParent(std._Iterator_base12* iterator, std._Container_base12* _Parent)
	{
		if (_Parent != null)
		{
			*(int*)iterator = *(int*)_Parent;
		}
	}

	/// <summary>
	/// Allocates _Count elements of _Sz bytes through malloc. A zero count returns null without
	/// allocating. When the aligned flag is set and the request is 4096 bytes or more, the block is
	/// over-allocated and aligned to 32 bytes, and the raw malloc pointer is saved in the 4 bytes
	/// just below the returned address; DeallocateElements needs that word to find the block to
	/// free. A failed malloc ends the process through _invalid_parameter_noinfo_noreturn.
	/// </summary>
	internal unsafe static void* AllocateElements(uint _Count, uint _Sz, [MarshalAs(UnmanagedType.U1)] bool _Try_aligned_allocation)
	{
		if (_Count == 0u)
		{
			return null;
		}
		// Overflow test done by division. With _Sz 28, any _Count above 153391689 would push
		// _Count * _Sz past uint.MaxValue.
		if (uint.MaxValue / _Sz < _Count)
		{
			ThrowBadArrayLength();
		}
		void* result;
		uint size = _Count * _Sz;
		if (_Try_aligned_allocation && 4096u <= size)
		{
			// The 35 extra bytes are 31 bytes of worst-case slack to reach a 32-byte boundary,
			// plus 4 bytes to store the original pointer just below the aligned one. If the
			// addition wraps, the sum is no larger than size, and that case is rejected.
			uint paddedSize = size + 35u;
			if (paddedSize <= size)
			{
				ThrowBadArrayLength();
			}
			uint rawBlock = (uint)@new(paddedSize);
			if (rawBlock == 0u)
			{
				_invalid_parameter_noinfo_noreturn();
			}
			// 4294967264 is 0xFFFFFFE0, which clears the low five bits. Adding 35 first makes the
			// result the first 32-byte boundary at least 4 bytes past the raw block. Example: raw
			// 0x1004 plus 35 is 0x1027, masked to 0x1020, a gap of 28, and the raw pointer goes to
			// 0x101C.
			result = (void*)((rawBlock + 35u) & 4294967264u);
			*(int*)((nint)result - 4) = (int)rawBlock;
		}
		else
		{
			result = @new(size);
			if (result == null)
			{
				_invalid_parameter_noinfo_noreturn();
			}
		}
		return result;
	}

	/// <summary>
	/// Frees a block from AllocateElements. It must be given the same _Count and _Sz so that it
	/// takes the same path. Every allocator in this file passes true for the aligned flag, so size
	/// alone decides the path. For 4096 bytes or more it checks that _Ptr is 32-byte aligned and
	/// that the saved raw pointer lies 4 to 35 bytes below it, then frees the raw pointer. Any
	/// failed check ends the process.
	/// </summary>
	internal unsafe static void DeallocateElements(void* _Ptr, uint _Count, uint _Sz)
	{
		if (_Count > uint.MaxValue / _Sz)
		{
			_invalid_parameter_noinfo_noreturn();
		}
		if (4096u <= _Count * _Sz)
		{
			if (((nint)_Ptr & 31) != 0)
			{
				_invalid_parameter_noinfo_noreturn();
			}
			uint rawBlock = (uint)(*(int*)((nint)_Ptr - 4));
			if (!(rawBlock < (nuint)_Ptr))
			{
				_invalid_parameter_noinfo_noreturn();
			}
			// gap is the distance from the raw block to the aligned pointer. AllocateElements only
			// produces gaps from 4 to 35, because (raw + 35) & ~31 lies between raw + 4 and raw +
			// 35.
			uint gap = (uint)(int)((nint)_Ptr - (int)rawBlock);
			if (4u > gap)
			{
				_invalid_parameter_noinfo_noreturn();
			}
			if (gap > 35u)
			{
				_invalid_parameter_noinfo_noreturn();
			}
			_Ptr = (void*)rawBlock;
		}
		delete(_Ptr);
	}

	/// <summary>
	/// Assignment copies nothing and returns target unchanged.
	/// </summary>
	[SpecialName]
	internal unsafe static std.TrivialBase* AssignTrivialBase(std.TrivialBase* target, std.TrivialBase* other)
	{
		return target;
	}

	/// <summary>
	/// A TranslatedContact is one 4-byte pointer to its 100-byte data block. This reads that
	/// pointer, which is null if the block allocation failed.
	/// </summary>
	internal unsafe static TranslatedContactData* GetContactData(TranslatedContact* c)
	{
		return *(TranslatedContactData**)c;
	}

	/// <summary>
	/// Allocates the contact's 100-byte data block and initializes it with
	/// ConstructTranslatedContactData. If the allocation returns null, the stored data pointer is
	/// null.
	/// </summary>
	internal unsafe static TranslatedContact* ConstructTranslatedContact(TranslatedContact* contact)
	{
		TranslatedContactData* ptr2;
		TranslatedContactData* ptr = (TranslatedContactData*)@new(100u);
		if (ptr != null)
		{
			ptr2 = ConstructTranslatedContactData(ptr);
		}
		else
		{
			ptr2 = null;
		}
		*(TranslatedContactData**)contact = ptr2;
		return contact;
	}

	/// <summary>
	/// Destroys and frees the 100-byte data block but not the 4-byte TranslatedContact;
	/// DeleteTranslatedContact frees the contact afterwards. A null data pointer is skipped.
	/// </summary>
	internal unsafe static void DestroyTranslatedContact(TranslatedContact* contact)
	{
		TranslatedContactData* ptr = *(TranslatedContactData**)contact;
		if (ptr != null)
		{
			DestroyTranslatedContactData(ptr);
			delete(ptr, 100u);
		}
	}

	/// <summary>
	/// Deleting-destructor shape: it always runs DestroyTranslatedContactData, frees the 100 bytes
	/// only when bit 0 of flags is set, and returns the pointer in both cases.
	/// </summary>
	internal unsafe static void* DestroyTranslatedContactDataScalar(TranslatedContactData* data, uint flags)
	{
		DestroyTranslatedContactData(data);
		if ((flags & 1) != 0)
		{
			delete(data, 100u);
		}
		return data;
	}

	/// <summary>
	/// The endpoint vector sits at offset 76 of the data block as first, last and end pointers.
	/// (last - first) / 28 is the element count, so 84 bytes in use means 3 endpoints. The data
	/// pointer must be non-null.
	/// </summary>
	internal unsafe static uint GetEndpointCount(TranslatedContact* _this)
	{
		std.EndpointVector* endpoints = (std.EndpointVector*)((nint)(*(TranslatedContactData**)_this) + 76);
		return (uint)((*(int*)((nint)endpoints + 4) - *(int*)endpoints) / 28);
	}

	/// <summary>
	/// The byte vector at offset 88 has 1-byte elements, so last minus first is its length in
	/// bytes. The data pointer must be non-null.
	/// </summary>
	internal unsafe static int GetRawDataLength(TranslatedContact* _this)
	{
		std.CharVector* data = (std.CharVector*)((nint)(*(TranslatedContactData**)_this) + 88);
		return *(int*)((nint)data + 4) - *(int*)data;
	}

	/// <summary>
	/// Reads LyncSignedIn from the LyncInstance whose handle sits at offset 8 of the private block.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsPrivateSignedIn(LyncWrapperPrivate* _this)
	{
		return GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8)).LyncSignedIn;
	}

	/// <summary>
	/// Creates the call module only when the slot at offset 20 is empty, so repeated calls never
	/// subscribe twice. The handler delegate is stored at offset 24 before it is subscribed, so
	/// that DisableCallInterception can remove the same delegate instance later.
	/// </summary>
	internal unsafe static void EnableCallInterception(LyncWrapperPrivate* _this)
	{
		LyncWrapperPrivate* ptr = (LyncWrapperPrivate*)((nint)_this + 20);
		if (GetCallModule((CallModuleRoot*)ptr) == null)
		{
			ResetCallModule((msclr.CallModuleHolder*)ptr, new LyncPlugin.Calls.CallModule(GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8))));
			LyncWrapperPrivate* ptr2 = (LyncWrapperPrivate*)((nint)_this + 24);
			ResetCallStartHandler((msclr.CallStartHolder*)ptr2, new LyncPlugin.Calls.CallModule.LyncCallStart(GetListenerRef((ListenerRefRoot*)((nint)_this + 4)).onLyncCallStart));
			GetCallModule((CallModuleRoot*)ptr).LyncCallStarted += GetCallStartHandler((CallStartRoot*)ptr2);
		}
	}

	/// <summary>
	/// Removes the subscription using the stored delegate before clearing it. Clearing first would
	/// leave nothing to unsubscribe with. ResetCallModule then disposes the module and empties its
	/// slot.
	/// </summary>
	internal unsafe static void DisableCallInterception(LyncWrapperPrivate* _this)
	{
		LyncWrapperPrivate* ptr = (LyncWrapperPrivate*)((nint)_this + 20);
		if (GetCallModule((CallModuleRoot*)ptr) != null)
		{
			LyncWrapperPrivate* ptr2 = (LyncWrapperPrivate*)((nint)_this + 24);
			GetCallModule((CallModuleRoot*)ptr).LyncCallStarted -= GetCallStartHandler((CallStartRoot*)ptr2);
			ResetCallStartHandler((msclr.CallStartHolder*)ptr2, null);
			ResetCallModule((msclr.CallModuleHolder*)ptr, null);
		}
	}

	/// <summary>
	/// Does nothing while signed out. Otherwise it makes sure the presence module exists, then
	/// passes the flag to it.
	/// </summary>
	internal unsafe static void SetPrivateBusy(LyncWrapperPrivate* _this, [MarshalAs(UnmanagedType.U1)] bool busy)
	{
		if (GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8)).LyncSignedIn)
		{
			EnsurePresenceModule(_this);
			GetPresenceModule((PresenceModuleRoot*)((nint)_this + 48)).SetBusy(busy);
		}
	}

	/// <summary>
	/// Returns null when signed out or when the contacts module finds nothing for id. Otherwise it
	/// allocates a 4-byte TranslatedContact and its 100-byte data block, then fills them through
	/// TranslateContact. DeleteTranslatedContact undoes exactly these two allocations, and the
	/// caller owns the result.
	/// </summary>
	internal unsafe static TranslatedContact* GetPrivateContact(LyncWrapperPrivate* _this, uint id)
	{
		TranslatedContact* ptr;
		if (!GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8)).LyncSignedIn)
		{
			ptr = null;
		}
		else
		{
			EnsureContactsModule(_this);
			LyncPlugin.Contacts.Model.LyncContact contact = GetContactsModule((ContactsModuleRoot*)((nint)_this + 28)).GetContact(id);
			if (contact == null)
			{
				ptr = null;
			}
			else
			{
				TranslatedContact* ptr2 = (TranslatedContact*)@new(4u);
				bool flag = false;
				try
				{
					if (ptr2 != null)
					{
						TranslatedContactData* ptr3 = (TranslatedContactData*)@new(100u);
						TranslatedContactData* ptr4;
						if (ptr3 != null)
						{
							ptr4 = ConstructTranslatedContactData(ptr3);
						}
						else
						{
							// If the 100-byte allocation returns null, the contact's data pointer
							// is null. TranslateContact and later readers such as GetContactData
							// see that null.
							ptr4 = null;
						}
						*(TranslatedContactData**)ptr2 = ptr4;
						ptr = ptr2;
					}
					else
					{
						ptr = null;
					}
					// flag is set only after the block finished normally; if anything threw before
					// that point, the finally frees the 4-byte contact.
					flag = true;
				}
				finally
				{
					if (!flag)
					{
						delete(ptr2, 4u);
					}
				}
				// TranslateContact fills the new contact from the managed contact. It runs after
				// the try, so a failure inside TranslateContact is not covered by the finally.
				TranslateContact(contact, ptr);
			}
		}
		return ptr;
	}

	/// <summary>
	/// Loads all contacts into a native array built by TranslateContacts. It returns false when
	/// signed out, and then leaves *result and *length unwritten, so callers must not read them on
	/// false. On success, *length equals the managed list count.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool LoadPrivateContacts(LyncWrapperPrivate* _this, TranslatedContact** result, int* length)
	{
		bool result2;
		if (!GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8)).LyncSignedIn)
		{
			result2 = false;
		}
		else
		{
			EnsureContactsModule(_this);
			List<LyncPlugin.Contacts.Model.LyncContact> contacts = GetContactsModule((ContactsModuleRoot*)((nint)_this + 28)).LoadContacts();
			*result = TranslateContacts(contacts);
			*length = contacts.Count;
			result2 = true;
		}
		return result2;
	}

	/// <summary>
	/// Works like LoadPrivateContacts, except that the contacts module matches against number
	/// copied into a managed string. number must be a non-null, terminated UTF-16 string. On false
	/// the outputs are left unwritten.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool MatchPrivateContact(LyncWrapperPrivate* _this, char* number, TranslatedContact** result, int* length)
	{
		bool result2;
		if (!GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8)).LyncSignedIn)
		{
			result2 = false;
		}
		else
		{
			EnsureContactsModule(_this);
			List<LyncPlugin.Contacts.Model.LyncContact> contacts = GetContactsModule((ContactsModuleRoot*)((nint)_this + 28)).MatchContact(new string(number));
			*result = TranslateContacts(contacts);
			*length = contacts.Count;
			result2 = true;
		}
		return result2;
	}

	/// <summary>
	/// Same flow as MatchPrivateContact, with the free-text query going to SearchContacts. On true,
	/// *result holds the array from TranslateContacts and *length holds the managed list count; the
	/// array is released with DeleteContactList.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SearchPrivateContacts(LyncWrapperPrivate* _this, char* query, TranslatedContact** result, int* length)
	{
		bool result2;
		if (!GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8)).LyncSignedIn)
		{
			result2 = false;
		}
		else
		{
			EnsureContactsModule(_this);
			List<LyncPlugin.Contacts.Model.LyncContact> contacts = GetContactsModule((ContactsModuleRoot*)((nint)_this + 28)).SearchContacts(new string(query));
			*result = TranslateContacts(contacts);
			*length = contacts.Count;
			result2 = true;
		}
		return result2;
	}

	/// <summary>
	/// Creates the contacts module once. For each of its four events it builds a delegate bound to
	/// the listener at offset 4, stores it in its own slot (32, 36, 40 or 44), and only then
	/// subscribes it, so ReleaseContactsModule can detach those same delegates. When the module
	/// already exists, nothing happens.
	/// </summary>
	internal unsafe static void EnsureContactsModule(LyncWrapperPrivate* _this)
	{
		LyncWrapperPrivate* ptr = (LyncWrapperPrivate*)((nint)_this + 28);
		if (GetContactsModule((ContactsModuleRoot*)ptr) == null)
		{
			ResetContactsModule((msclr.ContactsModuleHolder*)ptr, new LyncPlugin.Contacts.ContactsModule(GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8))));
			LyncWrapperPrivate* ptr2 = (LyncWrapperPrivate*)((nint)_this + 4);
			LyncWrapperPrivate* ptr3 = (LyncWrapperPrivate*)((nint)_this + 32);
			ResetContactListResetHandler((msclr.ContactListResetHolder*)ptr3, new LyncPlugin.Contacts.ContactsModule.ContactListReset(GetListenerRef((ListenerRefRoot*)ptr2).onLyncContactListReset));
			GetContactsModule((ContactsModuleRoot*)ptr).ContactListReseted += GetContactListResetHandler((ContactListResetRoot*)ptr3);
			LyncWrapperPrivate* ptr4 = (LyncWrapperPrivate*)((nint)_this + 36);
			ResetContactAddHandler((msclr.ContactAddHolder*)ptr4, new LyncPlugin.Contacts.ContactsModule.ContactAdd(GetListenerRef((ListenerRefRoot*)ptr2).onLyncContactAdded));
			GetContactsModule((ContactsModuleRoot*)ptr).ContactAdded += GetContactAddHandler((ContactAddRoot*)ptr4);
			LyncWrapperPrivate* ptr5 = (LyncWrapperPrivate*)((nint)_this + 40);
			ResetContactUpdateHandler((msclr.ContactUpdateHolder*)ptr5, new LyncPlugin.Contacts.ContactsModule.ContactUpdate(GetListenerRef((ListenerRefRoot*)ptr2).onLyncContactUpdated));
			GetContactsModule((ContactsModuleRoot*)ptr).ContactUpdated += GetContactUpdateHandler((ContactUpdateRoot*)ptr5);
			LyncWrapperPrivate* ptr6 = (LyncWrapperPrivate*)((nint)_this + 44);
			ResetContactDeleteHandler((msclr.ContactDeleteHolder*)ptr6, new LyncPlugin.Contacts.ContactsModule.ContactDelete(GetListenerRef((ListenerRefRoot*)ptr2).onLyncContactDeleted));
			GetContactsModule((ContactsModuleRoot*)ptr).ContactDeleted += GetContactDeleteHandler((ContactDeleteRoot*)ptr6);
		}
	}

	/// <summary>
	/// Detaches and clears the four handlers in slot order, and resets the module last, because
	/// each unsubscribe needs the live module instance.
	/// </summary>
	internal unsafe static void ReleaseContactsModule(LyncWrapperPrivate* _this)
	{
		LyncWrapperPrivate* ptr = (LyncWrapperPrivate*)((nint)_this + 28);
		if (GetContactsModule((ContactsModuleRoot*)ptr) != null)
		{
			LyncWrapperPrivate* ptr2 = (LyncWrapperPrivate*)((nint)_this + 32);
			GetContactsModule((ContactsModuleRoot*)ptr).ContactListReseted -= GetContactListResetHandler((ContactListResetRoot*)ptr2);
			ResetContactListResetHandler((msclr.ContactListResetHolder*)ptr2, null);
			LyncWrapperPrivate* ptr3 = (LyncWrapperPrivate*)((nint)_this + 36);
			GetContactsModule((ContactsModuleRoot*)ptr).ContactAdded -= GetContactAddHandler((ContactAddRoot*)ptr3);
			ResetContactAddHandler((msclr.ContactAddHolder*)ptr3, null);
			LyncWrapperPrivate* ptr4 = (LyncWrapperPrivate*)((nint)_this + 40);
			GetContactsModule((ContactsModuleRoot*)ptr).ContactUpdated -= GetContactUpdateHandler((ContactUpdateRoot*)ptr4);
			ResetContactUpdateHandler((msclr.ContactUpdateHolder*)ptr4, null);
			LyncWrapperPrivate* ptr5 = (LyncWrapperPrivate*)((nint)_this + 44);
			GetContactsModule((ContactsModuleRoot*)ptr).ContactDeleted -= GetContactDeleteHandler((ContactDeleteRoot*)ptr5);
			ResetContactDeleteHandler((msclr.ContactDeleteHolder*)ptr5, null);
			ResetContactsModule((msclr.ContactsModuleHolder*)ptr, null);
		}
	}

	/// <summary>
	/// Creates the presence module at offset 48 from the held LyncInstance, but only if the slot is
	/// empty. No events are subscribed, so releasing it only needs the dispose done by
	/// ResetPresenceModule.
	/// </summary>
	internal unsafe static void EnsurePresenceModule(LyncWrapperPrivate* _this)
	{
		LyncWrapperPrivate* ptr = (LyncWrapperPrivate*)((nint)_this + 48);
		if (GetPresenceModule((PresenceModuleRoot*)ptr) == null)
		{
			ResetPresenceModule((msclr.PresenceModuleHolder*)ptr, new LyncPlugin.Presence.PresenceModule(GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8))));
		}
	}

	/// <summary>
	/// Disposes and clears the presence module if one exists; an empty slot is left as it is.
	/// </summary>
	internal unsafe static void ReleasePresenceModule(LyncWrapperPrivate* _this)
	{
		LyncWrapperPrivate* ptr = (LyncWrapperPrivate*)((nint)_this + 48);
		if (GetPresenceModule((PresenceModuleRoot*)ptr) != null)
		{
			ResetPresenceModule((msclr.PresenceModuleHolder*)ptr, null);
		}
	}

	/// <summary>
	/// Builds the public wrapper. The layout is logger at +0, state listener at +4, call
	/// interceptor at +8, contact listener at +12, and the private part at +16. The interceptor and
	/// contact listener start as null. The private part is 52 bytes and is built by
	/// ConstructLyncWrapperPrivate. If ConstructLyncWrapperPrivate throws, the raw block is freed
	/// in the finally. If the allocation itself returns null, the private pointer stays null and
	/// every call that goes through +16 will use a null base.
	/// </summary>
	internal unsafe static LyncWrapper* ConstructLyncWrapper(LyncWrapper* _this, LyncStateListener* listener, LyncLogger* logger)
	{
		*(LyncLogger**)_this = logger;
		*(LyncStateListener**)((nint)_this + 4) = listener;
		*(int*)((nint)_this + 8) = 0;
		*(int*)((nint)_this + 12) = 0;
		LyncWrapperPrivate* ptr = (LyncWrapperPrivate*)@new(52u);
		bool flag = false;
		LyncWrapperPrivate* ptr2;
		try
		{
			if (ptr != null)
			{
				ptr2 = ConstructLyncWrapperPrivate(ptr, _this);
				flag = true;
			}
			else
			{
				ptr2 = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete(ptr, 52u);
			}
		}
		*(LyncWrapperPrivate**)((nint)_this + 16) = ptr2;
		return _this;
	}

	/// <summary>
	/// Tears down the private part with DestroyLyncWrapperPrivate, then frees its 52 bytes. A null
	/// private pointer is skipped.
	/// </summary>
	internal unsafe static void DestroyLyncWrapper(LyncWrapper* _this)
	{
		LyncWrapperPrivate* ptr = *(LyncWrapperPrivate**)((nint)_this + 16);
		if (ptr != null)
		{
			DestroyLyncWrapperPrivate(ptr);
			delete(ptr, 52u);
		}
	}

	/// <summary>
	/// Deleting-destructor shape for the private block: it always tears down, and it frees the 52
	/// bytes only when bit 0 of flags is set.
	/// </summary>
	internal unsafe static void* DestroyLyncWrapperPrivateScalar(LyncWrapperPrivate* _this, uint flags)
	{
		DestroyLyncWrapperPrivate(_this);
		if ((flags & 1) != 0)
		{
			delete(_this, 52u);
		}
		return _this;
	}

	/// <summary>
	/// Goes through the private block at +16 to the LyncInstance at +8; the private pointer must be
	/// non-null.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsSignedIn(LyncWrapper* _this)
	{
		return GetLyncInstance((LyncInstanceRoot*)((nint)(*(LyncWrapperPrivate**)((nint)_this + 16)) + 8)).LyncSignedIn;
	}

	/// <summary>
	/// Stores the interceptor pointer at +8, then switches interception to match: non-null enables
	/// it and null disables it. Repeating the same call has no further effect, because both paths
	/// check the call-module slot first.
	/// </summary>
	internal unsafe static void SetCallInterceptor(LyncWrapper* _this, LyncCallInterceptor* interceptor)
	{
		*(LyncCallInterceptor**)((nint)_this + 8) = interceptor;
		if (interceptor != null)
		{
			EnableCallInterception(*(LyncWrapperPrivate**)((nint)_this + 16));
		}
		else
		{
			DisableCallInterception(*(LyncWrapperPrivate**)((nint)_this + 16));
		}
	}

	/// <summary>
	/// Forwards to SetPrivateBusy, which ignores the request while signed out.
	/// </summary>
	internal unsafe static void SetBusy(LyncWrapper* _this, [MarshalAs(UnmanagedType.U1)] bool busy)
	{
		SetPrivateBusy(*(LyncWrapperPrivate**)((nint)_this + 16), busy);
	}

	/// <summary>
	/// Only stores the pointer at +12. Unlike SetCallInterceptor, it creates and subscribes
	/// nothing.
	/// </summary>
	internal unsafe static void SetContactListener(LyncWrapper* _this, LyncContactListener* contactListener)
	{
		*(LyncContactListener**)((nint)_this + 12) = contactListener;
	}

	/// <summary>
	/// Forwards to GetPrivateContact. The result may be null and is released with
	/// DeleteTranslatedContact.
	/// </summary>
	internal unsafe static TranslatedContact* GetContact(LyncWrapper* _this, uint id)
	{
		return GetPrivateContact(*(LyncWrapperPrivate**)((nint)_this + 16), id);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool LoadContacts(LyncWrapper* _this, TranslatedContact** contacts, int* length)
	{
		return LoadPrivateContacts(*(LyncWrapperPrivate**)((nint)_this + 16), contacts, length);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool MatchContact(LyncWrapper* _this, char* number, TranslatedContact** contacts, int* length)
	{
		return MatchPrivateContact(*(LyncWrapperPrivate**)((nint)_this + 16), number, contacts, length);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SearchContacts(LyncWrapper* _this, char* query, TranslatedContact** contacts, int* length)
	{
		return SearchPrivateContacts(*(LyncWrapperPrivate**)((nint)_this + 16), query, contacts, length);
	}

	/// <summary>
	/// Releases a contact returned by GetContact: its data block first, then the 4-byte contact.
	/// Null is ignored.
	/// </summary>
	internal unsafe static void DeleteTranslatedContact(TranslatedContact* contact)
	{
		if (contact != null)
		{
			DestroyTranslatedContact(contact);
			delete(contact, 4u);
		}
	}

	/// <summary>
	/// Same flag rule as the other scalar destructors: it always destroys the data, and it frees
	/// the 4-byte contact only when bit 0 is set.
	/// </summary>
	internal unsafe static void* DestroyTranslatedContactScalar(TranslatedContact* contact, uint flags)
	{
		DestroyTranslatedContact(contact);
		if ((flags & 1) != 0)
		{
			delete(contact, 4u);
		}
		return contact;
	}

	/// <summary>
	/// Frees an array returned by the Load, Match or Search calls. The flag value 3 passed to
	/// DestroyTranslatedContactVector matches the array form of the deleting destructor. A null
	/// list is ignored.
	/// </summary>
	internal unsafe static void DeleteContactList(TranslatedContact* list)
	{
		if (list != null)
		{
			DestroyTranslatedContactVector(list, 3u);
		}
	}

	/// <summary>
	/// Replaces the module held in the handle slot. If the new value is the same instance, nothing
	/// happens. Otherwise the old module is disposed before the handle is retargeted, so a replaced
	/// module is not left undisposed in the slot. Passing null disposes the current module and
	/// leaves the slot holding a handle to null.
	/// </summary>
	internal unsafe static void ResetPresenceModule(msclr.PresenceModuleHolder* holder, LyncPlugin.Presence.PresenceModule _new_ptr)
	{
		if (GetPresenceModule((PresenceModuleRoot*)holder) != _new_ptr)
		{
			if (GetPresenceModule((PresenceModuleRoot*)holder) != null)
			{
				IDisposable disposable = GetPresenceModule((PresenceModuleRoot*)holder);
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			SetPresenceModule((PresenceModuleRoot*)holder, _new_ptr);
		}
	}

	/// <summary>
	/// Get and Dereference both read the same slot; neither changes ownership.
	/// </summary>
	internal unsafe static LyncPlugin.Presence.PresenceModule GetHeldPresenceModule(msclr.PresenceModuleHolder* holder)
	{
		return GetPresenceModule((PresenceModuleRoot*)holder);
	}

	internal unsafe static LyncPlugin.Presence.PresenceModule DereferencePresenceModule(msclr.PresenceModuleHolder* holder)
	{
		return GetPresenceModule((PresenceModuleRoot*)holder);
	}

	/// <summary>
	/// Assignment goes through ResetPresenceModule, so the previous module is disposed, and the
	/// holder is returned for chaining.
	/// </summary>
	internal unsafe static msclr.PresenceModuleHolder* AssignPresenceModule(msclr.PresenceModuleHolder* holder, LyncPlugin.Presence.PresenceModule _right)
	{
		ResetPresenceModule(holder, _right);
		return holder;
	}

	/// <summary>
	/// Allocates a new GCHandle for _ptr and stores its 32-bit value in the holder's first word.
	/// The handle stays there until a Free call releases it. A null _ptr still gets a handle, which
	/// Reset can later retarget.
	/// </summary>
	internal unsafe static msclr.PresenceModuleHolder* InitPresenceModuleHolder(msclr.PresenceModuleHolder* holder, LyncPlugin.Presence.PresenceModule _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	internal unsafe static LyncPlugin.Contacts.ContactsModule.ContactDelete GetHeldContactDeleteHandler(msclr.ContactDeleteHolder* holder)
	{
		return GetContactDeleteHandler((ContactDeleteRoot*)holder);
	}

	internal unsafe static msclr.ContactDeleteHolder* AssignContactDeleteHandler(msclr.ContactDeleteHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactDelete _right)
	{
		ResetContactDeleteHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle setup as InitPresenceModuleHolder, for the contact-delete delegate slot.
	/// </summary>
	internal unsafe static msclr.ContactDeleteHolder* InitContactDeleteHandlerHolder(msclr.ContactDeleteHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactDelete _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	internal unsafe static LyncPlugin.Contacts.ContactsModule.ContactUpdate GetHeldContactUpdateHandler(msclr.ContactUpdateHolder* holder)
	{
		return GetContactUpdateHandler((ContactUpdateRoot*)holder);
	}

	internal unsafe static msclr.ContactUpdateHolder* AssignContactUpdateHandler(msclr.ContactUpdateHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactUpdate _right)
	{
		ResetContactUpdateHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle setup as InitPresenceModuleHolder, for the contact-update delegate slot.
	/// </summary>
	internal unsafe static msclr.ContactUpdateHolder* InitContactUpdateHandlerHolder(msclr.ContactUpdateHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactUpdate _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	internal unsafe static LyncPlugin.Contacts.ContactsModule.ContactAdd GetHeldContactAddHandler(msclr.ContactAddHolder* holder)
	{
		return GetContactAddHandler((ContactAddRoot*)holder);
	}

	internal unsafe static msclr.ContactAddHolder* AssignContactAddHandler(msclr.ContactAddHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactAdd _right)
	{
		ResetContactAddHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle setup as InitPresenceModuleHolder, for the contact-add delegate slot.
	/// </summary>
	internal unsafe static msclr.ContactAddHolder* InitContactAddHandlerHolder(msclr.ContactAddHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactAdd _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	internal unsafe static LyncPlugin.Contacts.ContactsModule.ContactListReset GetHeldContactListResetHandler(msclr.ContactListResetHolder* holder)
	{
		return GetContactListResetHandler((ContactListResetRoot*)holder);
	}

	internal unsafe static msclr.ContactListResetHolder* AssignContactListResetHandler(msclr.ContactListResetHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactListReset _right)
	{
		ResetContactListResetHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle setup as InitPresenceModuleHolder, for the contact-list-reset delegate slot.
	/// </summary>
	internal unsafe static msclr.ContactListResetHolder* InitContactListResetHandlerHolder(msclr.ContactListResetHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactListReset _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	/// <summary>
	/// Disposes the old contacts module without touching its event subscriptions.
	/// ReleaseContactsModule removes the four handlers before it calls this with null.
	/// </summary>
	internal unsafe static void ResetContactsModule(msclr.ContactsModuleHolder* holder, LyncPlugin.Contacts.ContactsModule _new_ptr)
	{
		if (GetContactsModule((ContactsModuleRoot*)holder) != _new_ptr)
		{
			if (GetContactsModule((ContactsModuleRoot*)holder) != null)
			{
				IDisposable disposable = GetContactsModule((ContactsModuleRoot*)holder);
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			SetContactsModule((ContactsModuleRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static LyncPlugin.Contacts.ContactsModule GetHeldContactsModule(msclr.ContactsModuleHolder* holder)
	{
		return GetContactsModule((ContactsModuleRoot*)holder);
	}

	internal unsafe static LyncPlugin.Contacts.ContactsModule DereferenceContactsModule(msclr.ContactsModuleHolder* holder)
	{
		return GetContactsModule((ContactsModuleRoot*)holder);
	}

	internal unsafe static msclr.ContactsModuleHolder* AssignContactsModule(msclr.ContactsModuleHolder* holder, LyncPlugin.Contacts.ContactsModule _right)
	{
		ResetContactsModule(holder, _right);
		return holder;
	}

	/// <summary>
	/// Gives the contacts-module slot its first handle; EnsureContactsModule and
	/// ResetContactsModule only retarget it afterwards.
	/// </summary>
	internal unsafe static msclr.ContactsModuleHolder* InitContactsModuleHolder(msclr.ContactsModuleHolder* holder, LyncPlugin.Contacts.ContactsModule _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	internal unsafe static LyncPlugin.Calls.CallModule.LyncCallStart GetHeldCallStartHandler(msclr.CallStartHolder* holder)
	{
		return GetCallStartHandler((CallStartRoot*)holder);
	}

	internal unsafe static msclr.CallStartHolder* AssignCallStartHandler(msclr.CallStartHolder* holder, LyncPlugin.Calls.CallModule.LyncCallStart _right)
	{
		ResetCallStartHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle setup as InitPresenceModuleHolder, for the call-start delegate slot.
	/// </summary>
	internal unsafe static msclr.CallStartHolder* InitCallStartHandlerHolder(msclr.CallStartHolder* holder, LyncPlugin.Calls.CallModule.LyncCallStart _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	/// <summary>
	/// Same replace-and-dispose rule, for the call module. DisableCallInterception removes the
	/// call-start subscription before calling this with null.
	/// </summary>
	internal unsafe static void ResetCallModule(msclr.CallModuleHolder* holder, LyncPlugin.Calls.CallModule _new_ptr)
	{
		if (GetCallModule((CallModuleRoot*)holder) != _new_ptr)
		{
			if (GetCallModule((CallModuleRoot*)holder) != null)
			{
				IDisposable disposable = GetCallModule((CallModuleRoot*)holder);
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			SetCallModule((CallModuleRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static LyncPlugin.Calls.CallModule GetHeldCallModule(msclr.CallModuleHolder* holder)
	{
		return GetCallModule((CallModuleRoot*)holder);
	}

	internal unsafe static LyncPlugin.Calls.CallModule DereferenceCallModule(msclr.CallModuleHolder* holder)
	{
		return GetCallModule((CallModuleRoot*)holder);
	}

	internal unsafe static msclr.CallModuleHolder* AssignCallModule(msclr.CallModuleHolder* holder, LyncPlugin.Calls.CallModule _right)
	{
		ResetCallModule(holder, _right);
		return holder;
	}

	internal unsafe static msclr.CallModuleHolder* InitCallModuleHolder(msclr.CallModuleHolder* holder, LyncPlugin.Calls.CallModule _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	internal unsafe static LyncPlugin.Core.LyncInstance.LyncFatalError GetHeldFatalErrorHandler(msclr.FatalErrorHolder* holder)
	{
		return GetFatalErrorHandler((FatalErrorRoot*)holder);
	}

	internal unsafe static msclr.FatalErrorHolder* AssignFatalErrorHandler(msclr.FatalErrorHolder* holder, LyncPlugin.Core.LyncInstance.LyncFatalError _right)
	{
		ResetFatalErrorHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle setup as InitPresenceModuleHolder, for the fatal-error delegate slot.
	/// </summary>
	internal unsafe static msclr.FatalErrorHolder* InitFatalErrorHandlerHolder(msclr.FatalErrorHolder* holder, LyncPlugin.Core.LyncInstance.LyncFatalError _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	internal unsafe static LyncPlugin.Core.LyncInstance.LyncRegistrationStateChange GetHeldRegistrationChangeHandler(msclr.RegistrationChangeHolder* holder)
	{
		return GetRegistrationChangeHandler((RegistrationChangeRoot*)holder);
	}

	internal unsafe static msclr.RegistrationChangeHolder* AssignRegistrationChangeHandler(msclr.RegistrationChangeHolder* holder, LyncPlugin.Core.LyncInstance.LyncRegistrationStateChange _right)
	{
		ResetRegistrationChangeHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle setup as InitPresenceModuleHolder, for the registration-change delegate slot.
	/// </summary>
	internal unsafe static msclr.RegistrationChangeHolder* InitRegistrationChangeHandlerHolder(msclr.RegistrationChangeHolder* holder, LyncPlugin.Core.LyncInstance.LyncRegistrationStateChange _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	/// <summary>
	/// Same replace-and-dispose rule, for the LyncInstance. The contacts, presence and call modules
	/// are each constructed from the instance in this slot.
	/// </summary>
	internal unsafe static void ResetLyncInstance(msclr.LyncInstanceHolder* holder, LyncPlugin.Core.LyncInstance _new_ptr)
	{
		if (GetLyncInstance((LyncInstanceRoot*)holder) != _new_ptr)
		{
			if (GetLyncInstance((LyncInstanceRoot*)holder) != null)
			{
				IDisposable disposable = GetLyncInstance((LyncInstanceRoot*)holder);
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			SetLyncInstance((LyncInstanceRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static LyncPlugin.Core.LyncInstance GetHeldLyncInstance(msclr.LyncInstanceHolder* holder)
	{
		return GetLyncInstance((LyncInstanceRoot*)holder);
	}

	internal unsafe static LyncPlugin.Core.LyncInstance DereferenceLyncInstance(msclr.LyncInstanceHolder* holder)
	{
		return GetLyncInstance((LyncInstanceRoot*)holder);
	}

	internal unsafe static msclr.LyncInstanceHolder* AssignLyncInstance(msclr.LyncInstanceHolder* holder, LyncPlugin.Core.LyncInstance _right)
	{
		ResetLyncInstance(holder, _right);
		return holder;
	}

	internal unsafe static msclr.LyncInstanceHolder* InitLyncInstanceHolder(msclr.LyncInstanceHolder* holder, LyncPlugin.Core.LyncInstance _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	/// <summary>
	/// LyncListenerRef is tested with as IDisposable, and it is disposed only when it implements
	/// that interface; the module resets instead convert directly.
	/// </summary>
	internal unsafe static void ResetListenerRef(msclr.ListenerRefHolder* holder, LyncListenerRef _new_ptr)
	{
		if (GetListenerRef((ListenerRefRoot*)holder) != _new_ptr)
		{
			if (GetListenerRef((ListenerRefRoot*)holder) != null)
			{
				IDisposable disposable = GetListenerRef((ListenerRefRoot*)holder) as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			SetListenerRef((ListenerRefRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static LyncListenerRef GetHeldListenerRef(msclr.ListenerRefHolder* holder)
	{
		return GetListenerRef((ListenerRefRoot*)holder);
	}

	internal unsafe static msclr.ListenerRefHolder* AssignListenerRef(msclr.ListenerRefHolder* holder, LyncListenerRef _right)
	{
		ResetListenerRef(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle setup as InitPresenceModuleHolder, for the listener reference at offset 4 of the
	/// private block.
	/// </summary>
	internal unsafe static msclr.ListenerRefHolder* InitListenerRefHolder(msclr.ListenerRefHolder* holder, LyncListenerRef _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	internal unsafe static LyncPlugin.Logger.Log GetHeldLog(msclr.LogHolder* holder)
	{
		return GetLog((LogRoot*)holder);
	}

	internal unsafe static msclr.LogHolder* AssignLog(msclr.LogHolder* holder, LyncPlugin.Logger.Log _right)
	{
		ResetLog(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle setup as InitPresenceModuleHolder, for the log slot.
	/// </summary>
	internal unsafe static msclr.LogHolder* InitLogHolder(msclr.LogHolder* holder, LyncPlugin.Logger.Log _ptr)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
		*(int*)holder = handle.ToInt32();
		return holder;
	}

	/// <summary>
	/// The vector layout is first at +0, last at +4 and end at +8; this returns first, which is
	/// null for an empty vector.
	/// </summary>
	internal unsafe static sbyte* CharVectorData(std.CharVector* vector)
	{
		return *(sbyte**)vector;
	}

	/// <summary>
	/// Size in bytes is last minus first, since elements are 1 byte; an empty vector gives 0 - 0.
	/// </summary>
	internal unsafe static uint CharVectorSize(std.CharVector* vector)
	{
		return (uint)(*(int*)((nint)vector + 4) - *(int*)vector);
	}

	/// <summary>
	/// Frees the storage through TidyCharVector, which also zeroes all three pointers.
	/// </summary>
	internal unsafe static void DestroyCharVector(std.CharVector* vector)
	{
		TidyCharVector(vector);
	}

	/// <summary>
	/// An empty vector has first, last and end all null, so size and capacity both compute as 0 and
	/// nothing needs freeing.
	/// </summary>
	internal unsafe static std.CharVector* ConstructCharVector(std.CharVector* vector)
	{
		*(int*)vector = 0;
		*(int*)((nint)vector + 4) = 0;
		*(int*)((nint)vector + 8) = 0;
		return vector;
	}

	/// <summary>
	/// Byte distance between last and first, divided by the 28-byte element size.
	/// </summary>
	internal unsafe static uint EndpointVectorSize(std.EndpointVector* vector)
	{
		return (uint)((*(int*)((nint)vector + 4) - *(int*)vector) / 28);
	}

	internal unsafe static void DestroyEndpointVector(std.EndpointVector* vector)
	{
		TidyEndpointVector(vector);
	}

	/// <summary>
	/// Same all-null empty state as ConstructCharVector, for the 28-byte endpoint elements.
	/// </summary>
	internal unsafe static std.EndpointVector* ConstructEndpointVector(std.EndpointVector* vector)
	{
		*(int*)vector = 0;
		*(int*)((nint)vector + 4) = 0;
		*(int*)((nint)vector + 8) = 0;
		return vector;
	}

	/// <summary>
	/// Counts characters up to the first null, then assigns exactly that many through
	/// AssignWideChars. _Ptr must be non-null and terminated.
	/// </summary>
	internal unsafe static std.WideString* AssignWideString(std.WideString* text, char* _Ptr)
	{
		char* ptr;
		uint num;
		if (*(ushort*)_Ptr == 0)
		{
			num = 0u;
		}
		else
		{
			ptr = _Ptr;
			do
			{
				ptr = (char*)((nint)ptr + 2);
			}
			while (*(short*)ptr != 0);
			num = (uint)(int)((nint)ptr - (nint)_Ptr >> 1);
		}
		return AssignWideChars(text, _Ptr, num);
	}

	/// <summary>
	/// No-op. These pair and value layouts own nothing themselves; a heap buffer is released by
	/// TidyWideString on the owning string.
	/// </summary>
	internal unsafe static void DestroyWideStringPair(std.WideStringPair* pair)
	{
	}

	internal unsafe static void DestroyNarrowStringPair(std.NarrowStringPair* pair)
	{
	}

	internal unsafe static void DestroyWideTraitsPair(std.WideTraitsPair* pair)
	{
	}

	internal unsafe static void DestroyNarrowTraitsPair(std.NarrowTraitsPair* pair)
	{
	}

	internal unsafe static void DestroyWideStringVal(std.WideStringVal* value)
	{
	}

	internal unsafe static void DestroyNarrowStringVal(std.NarrowStringVal* value)
	{
	}

	/// <summary>
	/// Each Root slot holds a 32-bit GCHandle value in its first word. The getter rebuilds the
	/// GCHandle and casts its target. The slot must already hold a handle from an Alloc or Init
	/// call, because converting zero to a GCHandle throws InvalidOperationException.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Presence.PresenceModule GetPresenceModule(PresenceModuleRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Presence.PresenceModule)gcHandle.Target;
	}

	/// <summary>
	/// Retargets the existing handle instead of allocating a new one, so the slot's value stays the
	/// same and no handle is created or freed.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static PresenceModuleRoot* SetPresenceModule(PresenceModuleRoot* root, LyncPlugin.Presence.PresenceModule value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot; afterwards Get on this slot throws until the slot is
	/// filled again.
	/// </summary>
	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreePresenceModule(PresenceModuleRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	/// <summary>
	/// Writes a fresh handle into the slot without freeing a previous one, so it is meant for a
	/// slot that is still empty.
	/// </summary>
	internal unsafe static PresenceModuleRoot* AllocPresenceModule(PresenceModuleRoot* root, LyncPlugin.Presence.PresenceModule value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	/// <summary>
	/// Tests the handle's target rather than the handle, so a slot that holds a handle to null
	/// reports false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasPresenceModule(msclr.PresenceModuleHolder* holder)
	{
		return GetPresenceModule((PresenceModuleRoot*)holder) != null;
	}

	/// <summary>
	/// Same as AssignPresenceModule: replace, disposing the old module, then return the holder.
	/// </summary>
	internal unsafe static msclr.PresenceModuleHolder* ReplacePresenceModule(msclr.PresenceModuleHolder* holder, LyncPlugin.Presence.PresenceModule _right)
	{
		ResetPresenceModule(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors as the presence module, for the contact-delete delegate stored at
	/// offset 44.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Contacts.ContactsModule.ContactDelete GetContactDeleteHandler(ContactDeleteRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Contacts.ContactsModule.ContactDelete)gcHandle.Target;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static ContactDeleteRoot* SetContactDeleteHandler(ContactDeleteRoot* root, LyncPlugin.Contacts.ContactsModule.ContactDelete value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeContactDeleteHandler(ContactDeleteRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static ContactDeleteRoot* AllocContactDeleteHandler(ContactDeleteRoot* root, LyncPlugin.Contacts.ContactsModule.ContactDelete value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasContactDeleteHandler(msclr.ContactDeleteHolder* holder)
	{
		return GetContactDeleteHandler((ContactDeleteRoot*)holder) != null;
	}

	internal unsafe static msclr.ContactDeleteHolder* ReplaceContactDeleteHandler(msclr.ContactDeleteHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactDelete _right)
	{
		ResetContactDeleteHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the contact-update delegate stored at offset 40.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Contacts.ContactsModule.ContactUpdate GetContactUpdateHandler(ContactUpdateRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Contacts.ContactsModule.ContactUpdate)gcHandle.Target;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static ContactUpdateRoot* SetContactUpdateHandler(ContactUpdateRoot* root, LyncPlugin.Contacts.ContactsModule.ContactUpdate value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeContactUpdateHandler(ContactUpdateRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static ContactUpdateRoot* AllocContactUpdateHandler(ContactUpdateRoot* root, LyncPlugin.Contacts.ContactsModule.ContactUpdate value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasContactUpdateHandler(msclr.ContactUpdateHolder* holder)
	{
		return GetContactUpdateHandler((ContactUpdateRoot*)holder) != null;
	}

	internal unsafe static msclr.ContactUpdateHolder* ReplaceContactUpdateHandler(msclr.ContactUpdateHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactUpdate _right)
	{
		ResetContactUpdateHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the contact-add delegate stored at offset 36.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Contacts.ContactsModule.ContactAdd GetContactAddHandler(ContactAddRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Contacts.ContactsModule.ContactAdd)gcHandle.Target;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static ContactAddRoot* SetContactAddHandler(ContactAddRoot* root, LyncPlugin.Contacts.ContactsModule.ContactAdd value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeContactAddHandler(ContactAddRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static ContactAddRoot* AllocContactAddHandler(ContactAddRoot* root, LyncPlugin.Contacts.ContactsModule.ContactAdd value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasContactAddHandler(msclr.ContactAddHolder* holder)
	{
		return GetContactAddHandler((ContactAddRoot*)holder) != null;
	}

	internal unsafe static msclr.ContactAddHolder* ReplaceContactAddHandler(msclr.ContactAddHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactAdd _right)
	{
		ResetContactAddHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the contact-list-reset delegate stored at offset 32.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Contacts.ContactsModule.ContactListReset GetContactListResetHandler(ContactListResetRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Contacts.ContactsModule.ContactListReset)gcHandle.Target;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static ContactListResetRoot* SetContactListResetHandler(ContactListResetRoot* root, LyncPlugin.Contacts.ContactsModule.ContactListReset value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeContactListResetHandler(ContactListResetRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static ContactListResetRoot* AllocContactListResetHandler(ContactListResetRoot* root, LyncPlugin.Contacts.ContactsModule.ContactListReset value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasContactListResetHandler(msclr.ContactListResetHolder* holder)
	{
		return GetContactListResetHandler((ContactListResetRoot*)holder) != null;
	}

	internal unsafe static msclr.ContactListResetHolder* ReplaceContactListResetHandler(msclr.ContactListResetHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactListReset _right)
	{
		ResetContactListResetHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the contacts module at offset 28. EnsureContactsModule
	/// treats a null target as "not created yet".
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Contacts.ContactsModule GetContactsModule(ContactsModuleRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Contacts.ContactsModule)gcHandle.Target;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static ContactsModuleRoot* SetContactsModule(ContactsModuleRoot* root, LyncPlugin.Contacts.ContactsModule value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeContactsModule(ContactsModuleRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static ContactsModuleRoot* AllocContactsModule(ContactsModuleRoot* root, LyncPlugin.Contacts.ContactsModule value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasContactsModule(msclr.ContactsModuleHolder* holder)
	{
		return GetContactsModule((ContactsModuleRoot*)holder) != null;
	}

	internal unsafe static msclr.ContactsModuleHolder* ReplaceContactsModule(msclr.ContactsModuleHolder* holder, LyncPlugin.Contacts.ContactsModule _right)
	{
		ResetContactsModule(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the call-start delegate at offset 24.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Calls.CallModule.LyncCallStart GetCallStartHandler(CallStartRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Calls.CallModule.LyncCallStart)gcHandle.Target;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static CallStartRoot* SetCallStartHandler(CallStartRoot* root, LyncPlugin.Calls.CallModule.LyncCallStart value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeCallStartHandler(CallStartRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static CallStartRoot* AllocCallStartHandler(CallStartRoot* root, LyncPlugin.Calls.CallModule.LyncCallStart value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasCallStartHandler(msclr.CallStartHolder* holder)
	{
		return GetCallStartHandler((CallStartRoot*)holder) != null;
	}

	internal unsafe static msclr.CallStartHolder* ReplaceCallStartHandler(msclr.CallStartHolder* holder, LyncPlugin.Calls.CallModule.LyncCallStart _right)
	{
		ResetCallStartHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the call module at offset 20. A null target tells
	/// EnableCallInterception and DisableCallInterception that interception is off.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Calls.CallModule GetCallModule(CallModuleRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Calls.CallModule)gcHandle.Target;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static CallModuleRoot* SetCallModule(CallModuleRoot* root, LyncPlugin.Calls.CallModule value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeCallModule(CallModuleRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static CallModuleRoot* AllocCallModule(CallModuleRoot* root, LyncPlugin.Calls.CallModule value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasCallModule(msclr.CallModuleHolder* holder)
	{
		return GetCallModule((CallModuleRoot*)holder) != null;
	}

	internal unsafe static msclr.CallModuleHolder* ReplaceCallModule(msclr.CallModuleHolder* holder, LyncPlugin.Calls.CallModule _right)
	{
		ResetCallModule(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the fatal-error delegate. Its setter, SetFatalErrorHandler,
	/// appears further down but follows the same retarget rule.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Core.LyncInstance.LyncFatalError GetFatalErrorHandler(FatalErrorRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Core.LyncInstance.LyncFatalError)gcHandle.Target;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeFatalErrorHandler(FatalErrorRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static FatalErrorRoot* AllocFatalErrorHandler(FatalErrorRoot* root, LyncPlugin.Core.LyncInstance.LyncFatalError value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasFatalErrorHandler(msclr.FatalErrorHolder* holder)
	{
		return GetFatalErrorHandler((FatalErrorRoot*)holder) != null;
	}

	internal unsafe static msclr.FatalErrorHolder* ReplaceFatalErrorHandler(msclr.FatalErrorHolder* holder, LyncPlugin.Core.LyncInstance.LyncFatalError _right)
	{
		ResetFatalErrorHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the registration-change delegate.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Core.LyncInstance.LyncRegistrationStateChange GetRegistrationChangeHandler(RegistrationChangeRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Core.LyncInstance.LyncRegistrationStateChange)gcHandle.Target;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static RegistrationChangeRoot* SetRegistrationChangeHandler(RegistrationChangeRoot* root, LyncPlugin.Core.LyncInstance.LyncRegistrationStateChange value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeRegistrationChangeHandler(RegistrationChangeRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static RegistrationChangeRoot* AllocRegistrationChangeHandler(RegistrationChangeRoot* root, LyncPlugin.Core.LyncInstance.LyncRegistrationStateChange value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasRegistrationChangeHandler(msclr.RegistrationChangeHolder* holder)
	{
		return GetRegistrationChangeHandler((RegistrationChangeRoot*)holder) != null;
	}

	internal unsafe static msclr.RegistrationChangeHolder* ReplaceRegistrationChangeHandler(msclr.RegistrationChangeHolder* holder, LyncPlugin.Core.LyncInstance.LyncRegistrationStateChange _right)
	{
		ResetRegistrationChangeHandler(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the LyncInstance at offset 8. Every signed-in check reads
	/// LyncSignedIn through this getter.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Core.LyncInstance GetLyncInstance(LyncInstanceRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Core.LyncInstance)gcHandle.Target;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static LyncInstanceRoot* SetLyncInstance(LyncInstanceRoot* root, LyncPlugin.Core.LyncInstance value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeLyncInstance(LyncInstanceRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static LyncInstanceRoot* AllocLyncInstance(LyncInstanceRoot* root, LyncPlugin.Core.LyncInstance value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasLyncInstance(msclr.LyncInstanceHolder* holder)
	{
		return GetLyncInstance((LyncInstanceRoot*)holder) != null;
	}

	internal unsafe static msclr.LyncInstanceHolder* ReplaceLyncInstance(msclr.LyncInstanceHolder* holder, LyncPlugin.Core.LyncInstance _right)
	{
		ResetLyncInstance(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the listener reference at offset 4. Its target supplies the
	/// methods that all the event delegates are bound to.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncListenerRef GetListenerRef(ListenerRefRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncListenerRef)gcHandle.Target;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static ListenerRefRoot* SetListenerRef(ListenerRefRoot* root, LyncListenerRef value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeListenerRef(ListenerRefRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static ListenerRefRoot* AllocListenerRef(ListenerRefRoot* root, LyncListenerRef value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasListenerRef(msclr.ListenerRefHolder* holder)
	{
		return GetListenerRef((ListenerRefRoot*)holder) != null;
	}

	internal unsafe static msclr.ListenerRefHolder* ReplaceListenerRef(msclr.ListenerRefHolder* holder, LyncListenerRef _right)
	{
		ResetListenerRef(holder, _right);
		return holder;
	}

	/// <summary>
	/// Same handle-slot accessors, for the log object.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static LyncPlugin.Logger.Log GetLog(LogRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (LyncPlugin.Logger.Log)gcHandle.Target;
	}

	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static LogRoot* SetLog(LogRoot* root, LyncPlugin.Logger.Log value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeLog(LogRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	internal unsafe static LogRoot* AllocLog(LogRoot* root, LyncPlugin.Logger.Log value)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(value);
		*(int*)root = handle.ToInt32();
		return root;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasLog(msclr.LogHolder* holder)
	{
		return GetLog((LogRoot*)holder) != null;
	}

	internal unsafe static msclr.LogHolder* ReplaceLog(msclr.LogHolder* holder, LyncPlugin.Logger.Log _right)
	{
		ResetLog(holder, _right);
		return holder;
	}

	/// <summary>
	/// Returns the address of last at +4, not its value, so the caller can update it.
	/// </summary>
	internal unsafe static sbyte** CharVectorLast(std.CharVectorPair* pair)
	{
		return (sbyte**)((nint)pair + 4);
	}

	internal unsafe static sbyte** CharVectorLastConst(std.CharVectorPair* pair)
	{
		return (sbyte**)((nint)pair + 4);
	}

	/// <summary>
	/// Returns the address of first at +0.
	/// </summary>
	internal unsafe static sbyte** CharVectorFirst(std.CharVectorPair* pair)
	{
		return (sbyte**)pair;
	}

	internal unsafe static sbyte** CharVectorFirstConst(std.CharVectorPair* pair)
	{
		return (sbyte**)pair;
	}

	/// <summary>
	/// The allocator has no state, so it shares the pair's address with first at +0.
	/// </summary>
	internal unsafe static std.CharAllocator* CharVectorAllocator(std.CharVectorPair* pair)
	{
		return (std.CharAllocator*)pair;
	}

	/// <summary>
	/// Zeroes first, last and end, the same empty state as ConstructCharVector.
	/// </summary>
	internal unsafe static std.CharVectorPair* ConstructCharVectorPair(std.CharVectorPair* pair)
	{
		*(int*)pair = 0;
		*(int*)((nint)pair + 4) = 0;
		*(int*)((nint)pair + 8) = 0;
		return pair;
	}

	/// <summary>
	/// Frees the storage using the capacity (end - first) as the count, because DeallocateElements
	/// must see the same byte count as the allocation to pick the aligned path at 4096 bytes or
	/// more. A vector with a null first is left as it is.
	/// </summary>
	internal unsafe static void TidyCharVector(std.CharVector* vector)
	{
		uint first = (uint)(*(int*)vector);
		if (first != 0u)
		{
			DeallocateElements((void*)first, (uint)(*(int*)((nint)vector + 8)) - first, 1u);
			*(int*)vector = 0;
			*(int*)((nint)vector + 4) = 0;
			*(int*)((nint)vector + 8) = 0;
		}
	}

	/// <summary>
	/// Moves last back by _Count bytes without freeing anything; _Count must not exceed the current
	/// size.
	/// </summary>
	internal unsafe static void PopCharVector(std.CharVector* vector, uint _Count)
	{
		*(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) - (int)_Count;
	}

	internal unsafe static ContactEndpointData** EndpointVectorLast(std.EndpointVectorPair* pair)
	{
		return (ContactEndpointData**)((nint)pair + 4);
	}

	internal unsafe static ContactEndpointData** EndpointVectorFirst(std.EndpointVectorPair* pair)
	{
		return (ContactEndpointData**)pair;
	}

	internal unsafe static ContactEndpointData** EndpointVectorFirstConst(std.EndpointVectorPair* pair)
	{
		return (ContactEndpointData**)pair;
	}

	internal unsafe static std.EndpointVectorPair* ConstructEndpointVectorPair(std.EndpointVectorPair* pair)
	{
		*(int*)pair = 0;
		*(int*)((nint)pair + 4) = 0;
		*(int*)((nint)pair + 8) = 0;
		return pair;
	}

	/// <summary>
	/// 153391689 is uint.MaxValue / 28 rounded down: 153391689 * 28 = 4294967292, the largest
	/// element count whose byte size still fits in 32 bits.
	/// </summary>
	internal unsafe static uint EndpointVectorMaxSize(std.EndpointVector* vector)
	{
		return 153391689u;
	}

	/// <summary>
	/// Capacity in elements: (end - first) / 28. A 280-byte block gives 10.
	/// </summary>
	internal unsafe static uint EndpointVectorCapacity(std.EndpointVector* vector)
	{
		return (uint)((*(int*)((nint)vector + 8) - *(int*)vector) / 28);
	}

	internal unsafe static void DestroyWideBuffer(std.WideStringVal._Bxty* buffer)
	{
	}

	internal unsafe static void DestroyNarrowBuffer(std.NarrowStringVal._Bxty* buffer)
	{
	}

	/// <summary>
	/// Rebinding returns other; the allocator has no state to convert.
	/// </summary>
	internal unsafe static std.CharAllocator* RebindCharAllocator(std.CharAllocator* allocator, std.CharAllocator* other, std._Nil nil)
	{
		return other;
	}

	/// <summary>
	/// String layout: a 16-byte buffer or heap pointer at +0, the size at +16, and the capacity at
	/// +20.
	/// </summary>
	internal unsafe static uint* NarrowStringSizePtr(std.NarrowStringPair* pair)
	{
		return (uint*)((nint)pair + 16);
	}

	internal unsafe static std.CharAllocator* NarrowStringAllocator(std.NarrowStringPair* pair)
	{
		return (std.CharAllocator*)pair;
	}

	internal unsafe static std.CharAllocator* NarrowStringAllocatorConst(std.NarrowStringPair* pair)
	{
		return (std.CharAllocator*)pair;
	}

	/// <summary>
	/// Same length scan and hand-off to AssignWideChars as AssignWideString; _Ptr must be non-null
	/// and terminated.
	/// </summary>
	internal unsafe static std.WideString* AssignWideCString(std.WideString* text, char* _Ptr)
	{
		char* ptr;
		uint num;
		if (*(ushort*)_Ptr == 0)
		{
			num = 0u;
		}
		else
		{
			ptr = _Ptr;
			do
			{
				ptr = (char*)((nint)ptr + 2);
			}
			while (*(short*)ptr != 0);
			num = (uint)(int)((nint)ptr - (nint)_Ptr >> 1);
		}
		return AssignWideChars(text, _Ptr, num);
	}

	internal unsafe static std.CharAllocator* CharVectorStorageAllocator(std.CharVectorStorage* storage)
	{
		return (std.CharAllocator*)storage;
	}

	internal unsafe static sbyte** CharVectorEnd(std.CharVectorPair* pair)
	{
		return (sbyte**)((nint)pair + 8);
	}

	internal unsafe static std.CharVectorVal* CharVectorVal(std.CharVectorPair* pair)
	{
		return (std.CharVectorVal*)pair;
	}

	internal unsafe static std.CharVectorVal* CharVectorValConst(std.CharVectorPair* pair)
	{
		return (std.CharVectorVal*)pair;
	}

	internal unsafe static void DestroyCharVectorPair(std.CharVectorPair* pair)
	{
	}

	/// <summary>
	/// Chooses a new capacity: the current capacity times 1.5, or _Count if that is larger.
	/// Capacity 10 with _Count 11 gives half 5 and a result of 15; capacity 10 with _Count 20 gives
	/// 20. If the 1.5 times value would pass uint.MaxValue, it becomes 0 and _Count is used.
	/// </summary>
	internal unsafe static uint CharVectorGrowTo(std.CharVector* vector, uint _Count)
	{
		uint capacity = (uint)(*(int*)((nint)vector + 8) - *(int*)vector);
		uint half = capacity >> 1;
		uint geometric;
		if (uint.MaxValue - half < capacity)
		{
			geometric = 0u;
		}
		else
		{
			geometric = half + capacity;
		}
		uint result;
		if (geometric >= _Count)
		{
			result = geometric;
		}
		else
		{
			result = _Count;
		}
		return result;
	}

	internal unsafe static void OrphanCharRange(std.CharVector* vector, sbyte* _First, sbyte* _Last)
	{
	}

	/// <summary>
	/// Byte elements, so the limit is the full 32-bit range.
	/// </summary>
	internal unsafe static uint CharVectorMaxSize(std.CharVector* vector)
	{
		return uint.MaxValue;
	}

	/// <summary>
	/// Free room in bytes: end minus last.
	/// </summary>
	internal unsafe static uint CharVectorUnusedCapacity(std.CharVector* vector)
	{
		return (uint)(*(int*)((nint)vector + 8) - *(int*)((nint)vector + 4));
	}

	internal unsafe static uint EndpointAllocatorMaxSize(std.EndpointAllocator* allocator, std._Nil nil)
	{
		return 153391689u;
	}

	/// <summary>
	/// Frees endpoint storage with the 28-byte element size, so the aligned path is taken when
	/// _Count * 28 reaches 4096, which is 147 elements or more.
	/// </summary>
	internal unsafe static void DeallocateEndpoints(std.EndpointAllocator* allocator, ContactEndpointData* _Ptr, uint _Count)
	{
		DeallocateElements(_Ptr, _Count, 28u);
	}

	/// <summary>
	/// Endpoint storage, 28 bytes per element, with aligned allocation requested; zero elements
	/// return null.
	/// </summary>
	internal unsafe static ContactEndpointData* AllocateEndpoints(std.EndpointAllocator* allocator, uint _Count)
	{
		return (ContactEndpointData*)AllocateElements(_Count, 28u, true);
	}

	internal unsafe static ContactEndpointData** EndpointVectorEnd(std.EndpointVectorPair* pair)
	{
		return (ContactEndpointData**)((nint)pair + 8);
	}

	internal unsafe static ContactEndpointData** EndpointVectorEndConst(std.EndpointVectorPair* pair)
	{
		return (ContactEndpointData**)((nint)pair + 8);
	}

	internal unsafe static ContactEndpointData** EndpointVectorLastConst(std.EndpointVectorPair* pair)
	{
		return (ContactEndpointData**)((nint)pair + 4);
	}

	internal unsafe static std.EndpointVectorVal* EndpointVectorVal(std.EndpointVectorPair* pair)
	{
		return (std.EndpointVectorVal*)pair;
	}

	internal unsafe static std.EndpointVectorVal* EndpointVectorValConst(std.EndpointVectorPair* pair)
	{
		return (std.EndpointVectorVal*)pair;
	}

	internal unsafe static std.EndpointAllocator* EndpointVectorAllocator(std.EndpointVectorPair* pair)
	{
		return (std.EndpointAllocator*)pair;
	}

	internal unsafe static std.EndpointAllocator* EndpointVectorAllocatorConst(std.EndpointVectorPair* pair)
	{
		return (std.EndpointAllocator*)pair;
	}

	internal unsafe static void DestroyEndpointVectorPair(std.EndpointVectorPair* pair)
	{
	}

	/// <summary>
	/// Frees wide-character storage with the 2-byte element size; _Count must match the allocation.
	/// </summary>
	internal unsafe static void DeallocateWideChars(std.WideCharAllocator* allocator, char* _Ptr, uint _Count)
	{
		DeallocateElements(_Ptr, _Count, 2u);
	}

	/// <summary>
	/// +20 holds the capacity in characters. WideStringInside and WideStringEos use it to tell
	/// inline storage from heap storage.
	/// </summary>
	internal unsafe static uint* WideStringCapacityPtr(std.WideStringPair* pair)
	{
		return (uint*)((nint)pair + 20);
	}

	internal unsafe static uint* WideStringSizePtr(std.WideStringPair* pair)
	{
		return (uint*)((nint)pair + 16);
	}

	/// <summary>
	/// The buffer area at +0 holds either 8 inline characters (16 bytes) or the heap pointer, so
	/// the same address serves both.
	/// </summary>
	internal unsafe static std.WideStringVal._Bxty* WideStringBuffer(std.WideStringPair* pair)
	{
		return (std.WideStringVal._Bxty*)pair;
	}

	internal unsafe static std.WideStringVal* WideStringVal(std.WideStringPair* pair)
	{
		return (std.WideStringVal*)pair;
	}

	internal unsafe static std.WideCharAllocator* WideStringAllocator(std.WideStringPair* pair)
	{
		return (std.WideCharAllocator*)pair;
	}

	internal unsafe static std.CharAllocator* NarrowTraitsAllocator(std.NarrowTraitsPair* pair)
	{
		return (std.CharAllocator*)pair;
	}

	internal unsafe static std.CharAllocator* NarrowTraitsAllocatorConst(std.NarrowTraitsPair* pair)
	{
		return (std.CharAllocator*)pair;
	}

	internal unsafe static std.CharWrapAllocator* CopyCharWrapAllocator(std.CharWrapAllocator* allocator, std.CharWrapAllocator* _Al)
	{
		return allocator;
	}

	/// <summary>
	/// Frees byte storage with element size 1; _Count must equal the allocated byte count.
	/// </summary>
	internal unsafe static void DeallocateChars(std.CharAllocator* allocator, sbyte* _Ptr, uint _Count)
	{
		DeallocateElements(_Ptr, _Count, 1u);
	}

	internal unsafe static uint* NarrowStringCapacityPtr(std.NarrowStringPair* pair)
	{
		return (uint*)((nint)pair + 20);
	}

	internal unsafe static uint* NarrowStringSizePtrConst(std.NarrowStringPair* pair)
	{
		return (uint*)((nint)pair + 16);
	}

	internal unsafe static std.NarrowStringVal._Bxty* NarrowStringBuffer(std.NarrowStringPair* pair)
	{
		return (std.NarrowStringVal._Bxty*)pair;
	}

	internal unsafe static std.NarrowStringVal* NarrowStringVal(std.NarrowStringPair* pair)
	{
		return (std.NarrowStringVal*)pair;
	}

	internal unsafe static std.NarrowStringVal* NarrowStringValConst(std.NarrowStringPair* pair)
	{
		return (std.NarrowStringVal*)pair;
	}

	/// <summary>
	/// Tells whether _Ptr points into the string's current characters. With capacity 8 or more the
	/// characters are on the heap at the pointer stored at +0; below 8 they are inline at +0. The
	/// range tested is start up to start + size * 2 bytes, so the terminator counts as outside. A
	/// null _Ptr returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool WideStringInside(std.WideString* text, char* _Ptr)
	{
		if (_Ptr != null)
		{
			char* buffer;
			char* start;
			uint capacity = (uint)(*(int*)((nint)text + 20));
			if (8u <= capacity)
			{
				start = *(char**)text;
			}
			else
			{
				start = (char*)text;
			}
			if ((nuint)_Ptr >= (nuint)start)
			{
				if (8u <= capacity)
				{
					buffer = *(char**)text;
				}
				else
				{
					buffer = (char*)text;
				}
				if ((nuint)(*(int*)((nint)text + 16) * 2 + (nint)buffer) > (nuint)_Ptr)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Sets the size, then writes the terminating zero at index _Newsize of the active buffer; for
	/// _Newsize 3 the zero goes 6 bytes past the start. The capacity must already be at least
	/// _Newsize.
	/// </summary>
	internal unsafe static void WideStringEos(std.WideString* text, uint _Newsize)
	{
		*(int*)((nint)text + 16) = (int)_Newsize;
		char* buffer;
		if (8u <= (uint)(*(int*)((nint)text + 20)))
		{
			buffer = *(char**)text;
		}
		else
		{
			buffer = (char*)text;
		}
		*(short*)((int)(_Newsize * 2u) + (nint)buffer) = 0;
	}

	/// <summary>
	/// Moves _Right into text. Short strings are copied inline, including the terminator, which is
	/// size + 1 characters. Long strings hand over the heap pointer and clear it in _Right, so only
	/// one side owns it. TidyWideString then leaves _Right as a valid empty string.
	/// </summary>
	internal unsafe static void WideStringTakeContents(std.WideString* text, std.WideString* _Right)
	{
		if ((uint)(*(int*)((nint)_Right + 20)) < 8u)
		{
			// size + 1 characters includes the terminator; for size 5 this copies 6 characters, 12
			// bytes.
			uint count = (uint)(*(int*)((nint)_Right + 16) + 1);
			if (count != 0u)
			{
				memmove(text, _Right, count << 1);
			}
		}
		else
		{
			if (text != null)
			{
				*(int*)text = *(int*)_Right;
			}
			*(int*)_Right = 0;
		}
		*(int*)((nint)text + 16) = *(int*)((nint)_Right + 16);
		*(int*)((nint)text + 20) = *(int*)((nint)_Right + 20);
		TidyWideString(_Right, false, 0u);
	}

	/// <summary>
	/// Limits a requested length to what remains after _Off: size 10, _Off 7 and _Size 5 give 3.
	/// _Off must not exceed the size, because the subtraction is unsigned.
	/// </summary>
	internal unsafe static uint NarrowStringClampSuffix(std.NarrowString* text, uint _Off, uint _Size)
	{
		uint num = (uint)(*(int*)((nint)text + 16)) - _Off;
		uint result;
		if (_Size > num)
		{
			result = num;
		}
		else
		{
			result = _Size;
		}
		return result;
	}

	/// <summary>
	/// Retargets the fatal-error handle in place, the same way as the other Set accessors.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static FatalErrorRoot* SetFatalErrorHandler(FatalErrorRoot* root, LyncPlugin.Core.LyncInstance.LyncFatalError value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	internal unsafe static std.CharVectorVal* CharVectorStorageVal(std.CharVectorStorage* storage)
	{
		return (std.CharVectorVal*)storage;
	}

	internal unsafe static std.CharVectorVal* CharVectorStorageValConst(std.CharVectorStorage* storage)
	{
		return (std.CharVectorVal*)storage;
	}

	internal unsafe static sbyte** CharVectorEndConst(std.CharVectorPair* pair)
	{
		return (sbyte**)((nint)pair + 8);
	}

	internal unsafe static std.CharAllocator* CharVectorAllocatorConst(std.CharVectorPair* pair)
	{
		return (std.CharAllocator*)pair;
	}

	/// <summary>
	/// Capacity in bytes: end minus first.
	/// </summary>
	internal unsafe static uint CharVectorCapacity(std.CharVector* vector)
	{
		return (uint)(*(int*)((nint)vector + 8) - *(int*)vector);
	}

	internal unsafe static std.EndpointVectorVal* EndpointStorageVal(std.EndpointVectorStorage* storage)
	{
		return (std.EndpointVectorVal*)storage;
	}

	internal unsafe static std.EndpointVectorVal* EndpointStorageValConst(std.EndpointVectorStorage* storage)
	{
		return (std.EndpointVectorVal*)storage;
	}

	internal unsafe static std.EndpointAllocator* EndpointStorageAllocator(std.EndpointVectorStorage* storage)
	{
		return (std.EndpointAllocator*)storage;
	}

	internal unsafe static std.EndpointAllocator* EndpointStorageAllocatorConst(std.EndpointVectorStorage* storage)
	{
		return (std.EndpointAllocator*)storage;
	}

	/// <summary>
	/// Same 28-byte limit of 153391689 elements as EndpointVectorMaxSize.
	/// </summary>
	internal unsafe static uint EndpointWrapMaxSizeOf(std.EndpointWrapAllocator* _Al)
	{
		return 153391689u;
	}

	/// <summary>
	/// Same allocation as AllocateEndpoints, reached through the wrapping allocator.
	/// </summary>
	internal unsafe static ContactEndpointData* AllocateEndpointsWrap(std.EndpointWrapAllocator* allocator, uint _Count)
	{
		return (ContactEndpointData*)AllocateElements(_Count, 28u, true);
	}

	internal unsafe static void DeallocateEndpointsWrap(std.EndpointWrapAllocator* allocator, ContactEndpointData* _Ptr, uint _Count)
	{
		DeallocateElements(_Ptr, _Count, 28u);
	}

	internal unsafe static std.WideStringVal* WideTraitsVal(std.WideTraitsPair* pair)
	{
		return (std.WideStringVal*)pair;
	}

	internal unsafe static std.WideCharAllocator* WideTraitsAllocator(std.WideTraitsPair* pair)
	{
		return (std.WideCharAllocator*)pair;
	}

	internal unsafe static uint* WideStringSizePtrConst(std.WideStringPair* pair)
	{
		return (uint*)((nint)pair + 16);
	}

	internal unsafe static std.WideStringVal* WideStringValConst(std.WideStringPair* pair)
	{
		return (std.WideStringVal*)pair;
	}

	internal unsafe static std.WideCharAllocator* WideStringAllocatorConst(std.WideStringPair* pair)
	{
		return (std.WideCharAllocator*)pair;
	}

	internal unsafe static std.NarrowStringVal* NarrowTraitsVal(std.NarrowTraitsPair* pair)
	{
		return (std.NarrowStringVal*)pair;
	}

	internal unsafe static std.NarrowStringVal* NarrowTraitsValConst(std.NarrowTraitsPair* pair)
	{
		return (std.NarrowStringVal*)pair;
	}

	internal unsafe static uint CharAllocatorMaxSize(std.CharAllocator* allocator, std._Nil nil)
	{
		return uint.MaxValue;
	}

	/// <summary>
	/// Byte storage with aligned allocation requested, so blocks of 4096 bytes or more are 32-byte
	/// aligned.
	/// </summary>
	internal unsafe static sbyte* AllocateChars(std.CharAllocator* allocator, uint _Count)
	{
		return (sbyte*)AllocateElements(_Count, 1u, true);
	}

	/// <summary>
	/// Wide version of NarrowStringClampSuffix: size 10, _Off 4 and _Size 20 give 6. _Off must not
	/// exceed the size.
	/// </summary>
	internal unsafe static uint WideStringClampSuffix(std.WideString* text, uint _Off, uint _Size)
	{
		uint num = (uint)(*(int*)((nint)text + 16)) - _Off;
		uint result;
		if (_Size > num)
		{
			result = num;
		}
		else
		{
			result = _Size;
		}
		return result;
	}

	/// <summary>
	/// One less than the 2147483647 characters the wide allocator can return.
	/// </summary>
	internal unsafe static uint WideStringMaxSize(std.WideString* text)
	{
		return 2147483646u;
	}

	/// <summary>
	/// One less than the narrow allocator's limit of uint.MaxValue.
	/// </summary>
	internal unsafe static uint NarrowStringMaxSize(std.NarrowString* text)
	{
		return 4294967294u;
	}

	internal unsafe static void DeallocateWideCharsWrap(std.WideCharWrapAllocator* allocator, char* _Ptr, uint _Count)
	{
		DeallocateElements(_Ptr, _Count, 2u);
	}

	[SpecialName]
	internal unsafe static std.WideCharWrapAllocator* AssignWideCharWrapAllocator(std.WideCharWrapAllocator* allocator, std.WideCharWrapAllocator* other)
	{
		return allocator;
	}

	internal unsafe static void DeallocateCharsWrap(std.CharWrapAllocator* allocator, sbyte* _Ptr, uint _Count)
	{
		DeallocateElements(_Ptr, _Count, 1u);
	}

	[SpecialName]
	internal unsafe static std.CharWrapAllocator* AssignCharWrapAllocator(std.CharWrapAllocator* allocator, std.CharWrapAllocator* other)
	{
		return allocator;
	}

	internal unsafe static std.CharAllocator* CharVectorStorageAllocatorConst(std.CharVectorStorage* storage)
	{
		return (std.CharAllocator*)storage;
	}

	internal unsafe static uint EndpointWrapMaxSize(std.EndpointWrapAllocator* allocator)
	{
		return 153391689u;
	}

	internal unsafe static std.WideStringVal* WideTraitsValConst(std.WideTraitsPair* pair)
	{
		return (std.WideStringVal*)pair;
	}

	internal unsafe static std.WideCharAllocator* WideTraitsAllocatorConst(std.WideTraitsPair* pair)
	{
		return (std.WideCharAllocator*)pair;
	}

	/// <summary>
	/// 2147483647 is uint.MaxValue / 2 rounded down, the most 2-byte characters whose byte count
	/// fits in 32 bits.
	/// </summary>
	internal unsafe static uint WideCharAllocatorMaxSize(std.WideCharAllocator* allocator, std._Nil nil)
	{
		return 2147483647u;
	}

	internal unsafe static char* AllocateWideChars(std.WideCharAllocator* allocator, uint _Count)
	{
		return (char*)AllocateElements(_Count, 2u, true);
	}

	internal unsafe static uint CharWrapMaxSizeOf(std.CharWrapAllocator* _Al)
	{
		return uint.MaxValue;
	}

	internal unsafe static sbyte* AllocateCharsWrap(std.CharWrapAllocator* allocator, uint _Count)
	{
		return (sbyte*)AllocateElements(_Count, 1u, true);
	}

	internal unsafe static uint WideCharWrapMaxSizeOf(std.WideCharWrapAllocator* _Al)
	{
		return 2147483647u;
	}

	internal unsafe static char* AllocateWideCharsWrap(std.WideCharWrapAllocator* allocator, uint _Count)
	{
		return (char*)AllocateElements(_Count, 2u, true);
	}

	internal unsafe static uint CharWrapMaxSize(std.CharWrapAllocator* allocator)
	{
		return uint.MaxValue;
	}

	internal unsafe static uint WideCharWrapMaxSize(std.WideCharWrapAllocator* allocator)
	{
		return 2147483647u;
	}

	/// <summary>
	/// Copies the pointer value from _Val1 and the integer from _Val2 into the pair's two 4-byte
	/// fields.
	/// </summary>
	internal unsafe static std.WidePointerPair* ConstructPointerPair(std.WidePointerPair* pair, char** _Val1, int* _Val2)
	{
		*(int*)pair = *(int*)_Val1;
		*(int*)((nint)pair + 4) = *_Val2;
		return pair;
	}

	internal unsafe static ContactEndpointData* ForwardEndpoint(ContactEndpointData* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Grows by at least one element when last equals end, then copy-constructs the new endpoint at
	/// last with CopyConstructEndpoint and advances last by one 28-byte element. The null check
	/// covers a vector that has no storage.
	/// </summary>
	internal unsafe static void PushEndpoint(std.EndpointVector* vector, ContactEndpointData* endpoint)
	{
		// last equal to end means there is no free slot. That also holds for an empty vector,
		// where both are null, so the first push always reserves room through ReserveEndpoints.
		if (*(int*)((nint)vector + 4) == *(int*)((nint)vector + 8))
		{
			ReserveEndpoints(vector, 1u);
		}
		ContactEndpointData* last = *(ContactEndpointData**)((nint)vector + 4);
		if (last != null)
		{
			CopyConstructEndpoint(last, endpoint);
		}
		*(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 28;
	}

	internal unsafe static sbyte* ForwardNarrowPointer(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.CharAllocator* ForwardCharAllocator(std.CharAllocator* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.CharVectorStorage* ConstructCharVectorStorage(std.CharVectorStorage* storage, std._Zero_then_variadic_args_t tag)
	{
		*(int*)storage = 0;
		*(int*)((nint)storage + 4) = 0;
		*(int*)((nint)storage + 8) = 0;
		return storage;
	}

	internal unsafe static std.EndpointVectorStorage* ConstructEndpointVectorStorage(std.EndpointVectorStorage* storage, std._Zero_then_variadic_args_t tag)
	{
		*(int*)storage = 0;
		*(int*)((nint)storage + 4) = 0;
		*(int*)((nint)storage + 8) = 0;
		return storage;
	}

	/// <summary>
	/// The vector's address also serves as its allocator's address, so the vector is passed where
	/// an allocator is expected.
	/// </summary>
	internal unsafe static ContactEndpointData* UninitializedMoveEndpoints(std.EndpointVector* vector, ContactEndpointData* _First, ContactEndpointData* _Last, ContactEndpointData* _Ptr)
	{
		return UninitializedMoveEndpointRange(_First, _Last, _Ptr, (std.EndpointAllocator*)vector);
	}

	internal unsafe static std.CharAllocator* ConvertCharAllocator(std.CharAllocator* allocator, std.CharWrapAllocator* _Right)
	{
		return allocator;
	}

	internal unsafe static char** ForwardWidePointerRef(char** _Val)
	{
		return _Val;
	}

	internal unsafe static void DestroyWidePointer(std.WideCharAllocator* allocator, char** _Ptr)
	{
	}

	internal unsafe static char* ForwardWidePointer(char* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.WideString* ForwardWideString(std.WideString* _Arg)
	{
		return _Arg;
	}

	internal unsafe static sbyte** ForwardNarrowPointerRef(sbyte** _Val)
	{
		return _Val;
	}

	internal unsafe static void DestroyNarrowPointer(std.CharAllocator* allocator, sbyte** _Ptr)
	{
	}

	/// <summary>
	/// Copies the pointer value into the slot; a null slot is skipped.
	/// </summary>
	internal unsafe static void ConstructNarrowPointer(std.CharAllocator* allocator, sbyte** _Ptr, sbyte** source)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)source;
		}
	}

	/// <summary>
	/// Copies the bytes from _First up to _Last to _Ptr and returns one past the last byte written;
	/// copying 5 bytes to address A returns A + 5.
	/// </summary>
	internal unsafe static sbyte* CopyCharRange(std.CharVector* vector, sbyte* _First, sbyte* _Last, sbyte* _Ptr)
	{
		uint count = (uint)(int)((nint)_Last - (nint)_First);
		memmove(_Ptr, _First, count);
		return (sbyte*)((int)count + (nint)_Ptr);
	}

	internal unsafe static void DestroyCharRange(sbyte* _First, sbyte* _Last, std.CharAllocator* _Al)
	{
	}

	internal unsafe static void ConstructWidePointer(std.WideCharAllocator* allocator, char** _Ptr, char** source)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)source;
		}
	}

	internal unsafe static std.WideCharAllocator* ForwardWideCharAllocator(std.WideCharAllocator* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.CharVectorVal* ConstructCharVectorVal(std.CharVectorVal* value)
	{
		*(int*)value = 0;
		*(int*)((nint)value + 4) = 0;
		*(int*)((nint)value + 8) = 0;
		return value;
	}

	internal unsafe static std.EndpointVectorVal* ConstructEndpointVectorVal(std.EndpointVectorVal* value)
	{
		*(int*)value = 0;
		*(int*)((nint)value + 4) = 0;
		*(int*)((nint)value + 8) = 0;
		return value;
	}

	internal unsafe static std.EndpointAllocator* ConstructEndpointAllocator(std.EndpointAllocator* allocator)
	{
		return allocator;
	}

	internal unsafe static void OrphanEndpointRange(std.EndpointVector* vector, ContactEndpointData* first, ContactEndpointData* last)
	{
	}

	internal unsafe static std.WideCharAllocator* ConstructWideCharAllocator(std.WideCharAllocator* allocator)
	{
		return allocator;
	}

	internal unsafe static std.CharAllocator* ConstructCharAllocator(std.CharAllocator* allocator)
	{
		return allocator;
	}

	internal unsafe static std.WideCharWrapAllocator* ConstructWideCharWrapAllocator(std.WideCharWrapAllocator* allocator)
	{
		return allocator;
	}

	internal unsafe static std.CharWrapAllocator* ConstructCharWrapAllocator(std.CharWrapAllocator* allocator)
	{
		return allocator;
	}

	/// <summary>
	/// Capacity in elements is (end - first) / 28, and growth is by half: capacity 4 gives 6 unless
	/// _Count asks for more. If the 1.5 times value would pass 153391689 elements, it becomes 0 and
	/// _Count is used.
	/// </summary>
	internal unsafe static uint EndpointVectorGrowTo(std.EndpointVector* vector, uint _Count)
	{
		uint capacity = (uint)((*(int*)((nint)vector + 8) - *(int*)vector) / 28);
		uint half = capacity >> 1;
		uint geometric;
		if (153391689u - half < capacity)
		{
			geometric = 0u;
		}
		else
		{
			geometric = half + capacity;
		}
		uint result;
		if (geometric >= _Count)
		{
			result = geometric;
		}
		else
		{
			result = _Count;
		}
		return result;
	}

	/// <summary>
	/// Free room in elements: (end - last) / 28.
	/// </summary>
	internal unsafe static uint EndpointVectorUnusedCapacity(std.EndpointVector* vector)
	{
		return (uint)((*(int*)((nint)vector + 8) - *(int*)((nint)vector + 4)) / 28);
	}

	internal unsafe static std.EndpointWrapAllocator* ConstructEndpointWrapAllocator(std.EndpointWrapAllocator* allocator)
	{
		return allocator;
	}

	internal unsafe static std.WideStringVal._Bxty* ConstructWideBuffer(std.WideStringVal._Bxty* buffer)
	{
		return buffer;
	}

	internal unsafe static std.NarrowStringVal._Bxty* ConstructNarrowBuffer(std.NarrowStringVal._Bxty* buffer)
	{
		return buffer;
	}

	internal unsafe static char** ForwardWidePointerArg(char** _Arg)
	{
		return _Arg;
	}

	internal unsafe static int* ForwardIntPointer(int* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same field copy as ConstructPointerPair.
	/// </summary>
	internal unsafe static std.WidePointerPair* ConstructPointerPairFromArgs(std.WidePointerPair* pair, char** _Val1, int* _Val2)
	{
		*(int*)pair = *(int*)_Val1;
		*(int*)((nint)pair + 4) = *_Val2;
		return pair;
	}

	internal unsafe static ContactEndpointData* AddressOfEndpoint(ContactEndpointData* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static ContactEndpointData* ForwardEndpointArg(ContactEndpointData* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Copy-constructs source into _Ptr through CopyConstructEndpoint; a null _Ptr is skipped.
	/// </summary>
	internal unsafe static void ConstructEndpoint(std.EndpointAllocator* allocator, ContactEndpointData* _Ptr, ContactEndpointData* source)
	{
		if (_Ptr != null)
		{
			CopyConstructEndpoint(_Ptr, source);
		}
	}

	internal unsafe static std.CharAllocator* ForwardCharAllocatorArg(std.CharAllocator* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.CharWrapAllocator* ForwardCharWrapAllocator(std.CharWrapAllocator* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void DestroyWidePointerWrapOf(std.WideCharWrapAllocator* _Al, char** _Ptr)
	{
	}

	internal unsafe static void DestroyNarrowPointerWrapOf(std.CharWrapAllocator* _Al, sbyte** _Ptr)
	{
	}

	internal unsafe static sbyte** ForwardNarrowPointerArg(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void ConstructNarrowPointerWrapOf(std.CharWrapAllocator* _Al, sbyte** _Ptr, sbyte** source)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)source;
		}
	}

	/// <summary>
	/// Same byte copy and end-pointer result as CopyCharRange.
	/// </summary>
	internal unsafe static sbyte* UninitializedCopyChars(sbyte* _First, sbyte* _Last, sbyte* _Dest, std.CharAllocator* _Al)
	{
		uint count = (uint)(int)((nint)_Last - (nint)_First);
		memmove(_Dest, _First, count);
		return (sbyte*)((int)count + (nint)_Dest);
	}

	internal unsafe static void DestroyRangeTagged(sbyte* first, sbyte* last, std.CharAllocator* allocator, std.GeneralPtrIteratorTag tag)
	{
	}

	internal unsafe static char** ForwardWidePointerRefArg(char** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void ConstructWidePointerWrapOf(std.WideCharWrapAllocator* _Al, char** _Ptr, char** source)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)source;
		}
	}

	internal unsafe static std.WideCharAllocator* ForwardWideCharAllocatorArg(std.WideCharAllocator* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.WideCharAllocator* ConstructWideCharAllocator(std.WideCharAllocator* allocator, std.WideCharAllocator* _Right)
	{
		return allocator;
	}

	internal unsafe static std.CharAllocator* ConstructCharAllocator(std.CharAllocator* allocator, std.CharAllocator* _Right)
	{
		return allocator;
	}

	internal unsafe static sbyte* UnfancyNarrow(sbyte* _Src)
	{
		return _Src;
	}

	internal unsafe static void ConstructEndpointWrapOf(std.EndpointWrapAllocator* _Al, ContactEndpointData* _Ptr, ContactEndpointData* source)
	{
		if (_Ptr != null)
		{
			CopyConstructEndpoint(_Ptr, source);
		}
	}

	internal unsafe static ContactEndpointData* UnfancyEndpoint(ContactEndpointData* _Src)
	{
		return _Src;
	}

	/// <summary>
	/// Stores _Src through _Dest and returns _Dest so calls can chain.
	/// </summary>
	internal unsafe static ContactEndpointData** StoreEndpointPointer(ContactEndpointData** _Dest, ContactEndpointData* _Src)
	{
		*_Dest = _Src;
		return _Dest;
	}

	internal unsafe static void DestroyWidePointerWrap(std.WideCharWrapAllocator* allocator, char** _Ptr)
	{
	}

	internal unsafe static void DestroyNarrowPointerWrap(std.CharWrapAllocator* allocator, sbyte** _Ptr)
	{
	}

	internal unsafe static void ConstructNarrowPointerWrap(std.CharWrapAllocator* allocator, sbyte** _Ptr, sbyte** source)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)source;
		}
	}

	/// <summary>
	/// Same byte copy as CopyCharRange: the count is _Last - _First, and the return value is one
	/// past the last byte written.
	/// </summary>
	internal unsafe static sbyte* CopyCharsToUninitialized(sbyte* _First, sbyte* _Last, sbyte* _Dest, std.CharAllocator* _Al)
	{
		uint count = (uint)(int)((nint)_Last - (nint)_First);
		memmove(_Dest, _First, count);
		return (sbyte*)((int)count + (nint)_Dest);
	}

	internal unsafe static sbyte** StoreNarrowPointer(sbyte** _Dest, sbyte* _Src)
	{
		*_Dest = _Src;
		return _Dest;
	}

	internal unsafe static void ConstructWidePointerWrap(std.WideCharWrapAllocator* allocator, char** _Ptr, char** source)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)source;
		}
	}

	internal unsafe static void ConstructEndpointWrap(std.EndpointWrapAllocator* allocator, ContactEndpointData* _Ptr, ContactEndpointData* source)
	{
		if (_Ptr != null)
		{
			CopyConstructEndpoint(_Ptr, source);
		}
	}

	internal unsafe static std._Any_tag* ConstructAnyTag(std._Any_tag* tag, std.GeneralPtrIteratorTag* other)
	{
		return tag;
	}

	internal unsafe static std._Really_trivial_ptr_iterator_tag* ConstructTrivialPtrTag(std._Really_trivial_ptr_iterator_tag* tag, sbyte** first, sbyte** last)
	{
		return tag;
	}

	/// <summary>
	/// Same byte copy; the tag arguments only select this overload.
	/// </summary>
	internal unsafe static sbyte* CopyCharsTagged(sbyte* _First, sbyte* _Last, sbyte* _Dest, std.CharAllocator* __unnamed003, std._Really_trivial_ptr_iterator_tag __unnamed004, std.GeneralPtrIteratorTag __unnamed005)
	{
		uint count = (uint)(int)((nint)_Last - (nint)_First);
		memmove(_Dest, _First, count);
		return (sbyte*)((int)count + (nint)_Dest);
	}

	/// <summary>
	/// Same byte copy as CopyCharRange, without allocator or tag arguments.
	/// </summary>
	internal unsafe static sbyte* CopyCharsMemmove(sbyte* _First, sbyte* _Last, sbyte* _Dest)
	{
		uint count = (uint)(int)((nint)_Last - (nint)_First);
		memmove(_Dest, _First, count);
		return (sbyte*)((int)count + (nint)_Dest);
	}

	/// <summary>
	/// Thrown when cleanup after a failed load fails as well; it carries both the original
	/// exception and the cleanup exception.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	/// <summary>
	/// Wraps a load failure message in ModuleLoadException.
	/// </summary>
	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds handler to the module uninitializer's list; InitializeUninitializer registers
	/// DomainUnload through this.
	/// </summary>
	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Reads a native GUID field by field: a 32-bit value at 0, 16-bit values at 4 and 6, then
	/// single bytes from 8 to 15, passed in the order the System.Guid constructor takes them.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Guid ToGuid(_GUID* guid)
	{
		return new Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
	}

	/// <summary>
	/// True only when the recorded native DllMain reason is greater than 1; reasons 0 and 1 report
	/// false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		return __scrt_native_dllmain_reason > 1u;
	}

	/// <summary>
	/// Does no work beyond the GC.KeepAlive call, and returns 0.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static int DefaultDomainCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when native startup still has to be done here: either HasPerProcess() holds while
	/// s_defaultDomainInitializedPerProcess is clear, or HasNative() holds while
	/// s_defaultDomainInitializedNative is clear and native startup has not begun.
	/// </summary>
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsNativeInitialization()
	{
		return HasPerProcess() && !s_defaultDomainInitializedPerProcess || HasNative() && !s_defaultDomainInitializedNative && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_state_uninitialized;
	}

	/// <summary>
	/// Reports the flag as stored; nothing is computed.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeInitializedFromDll()
	{
		return s_defaultDomainInitializedNativeFromDll;
	}

	/// <summary>
	/// These Reset helpers put each load-state flag back to its starting value: 0, false or
	/// Progress.START.
	/// </summary>
	internal static void ResetInitialized()
	{
		s_initialized = 0;
	}

	internal static void ResetUninitialized()
	{
		s_uninitialized = 0;
	}

	internal static void ResetIsDefaultDomain()
	{
		s_isDefaultDomain = false;
	}

	internal static void ResetInitializedPerAppDomain()
	{
		s_initializedPerAppDomain = Progress.START;
	}

	internal static void ResetInitializedPerProcess()
	{
		s_initializedPerProcess = Progress.START;
	}

	internal static void ResetInitializedVtables()
	{
		s_initializedVtables = Progress.START;
	}

	internal static void ResetInitializedNative()
	{
		s_initializedNative = Progress.START;
	}

	/// <summary>
	/// Sets the failure message for this stage before running it, so a throw from
	/// InitializePerProcess() reports this stage.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* languageSupport)
	{
		SetStringRoot((StringRoot*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializePerProcess();
	}

	/// <summary>
	/// Sets the failure message before registering, so a failure here reports this stage, then
	/// registers DomainUnload for the unload event.
	/// </summary>
	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(LanguageSupport* languageSupport)
	{
		SetStringRoot((StringRoot*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(new EventHandler(DomainUnload));
	}

	/// <summary>
	/// Runs the appdomain exit callbacks; DomainUnload and Cleanup call this before any
	/// default-domain teardown.
	/// </summary>
	[SecurityCritical]
	internal static void InvokeAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callbacks, then clears the native startup state. _cexit runs only when
	/// s_defaultDomainRanNativeStartup is set, and the startup state is reset to uninitialized
	/// afterwards so that a later load can initialize again.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int UninitializeDefaultDomain(void* cookie)
	{
		_exit_callback();
		s_defaultDomainInitializedPerProcess = false;
		if (s_defaultDomainRanNativeStartup)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_state_uninitialized;
			s_defaultDomainRanNativeStartup = false;
		}
		s_defaultDomainInitializedNative = false;
		return 0;
	}

	/// <summary>
	/// Runs when the domain unloads. The exchange on s_uninitialized makes this body run at most
	/// once, even if the event fires more than once. The appdomain exit callbacks always run; the
	/// step after them runs only for the last reference to s_domainCount.
	/// </summary>
	[SecurityCritical, PrePrepareMethod, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void DomainUnload(object sender, EventArgs e)
	{
		if (s_initialized != 0 && Interlocked.Exchange(ref s_uninitialized, 1) == 0)
		{
			// The decrement is taken before the callbacks run, so a failing callback cannot leave
			// s_domainCount undecremented.
			bool lastReference = Interlocked.Decrement(ref s_domainCount) == 0;
			InvokeAppExitCallback();
			if (lastReference)
			{
				UninitializeInDefaultDomain();
			}
		}
	}

	/// <summary>
	/// Undoes the s_domainCount increment from InitializeLanguageSupport after a failed load. Any
	/// exception raised during cleanup is wrapped with the original load failure, so neither cause
	/// is lost.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical, DebuggerStepThrough]
	internal unsafe static void Cleanup(LanguageSupport* languageSupport, System.Exception innerException)
	{
		try
		{
			bool lastReference = Interlocked.Decrement(ref s_domainCount) == 0;
			InvokeAppExitCallback();
			if (lastReference)
			{
				UninitializeInDefaultDomain();
			}
		}
		catch (System.Exception nestedException)
		{
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// The first word of LanguageSupport is a string handle slot. It starts as a handle to null and
	/// is retargeted with each stage's failure message.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* languageSupport)
	{
		AllocStringRoot((StringRoot*)languageSupport);
		return languageSupport;
	}

	/// <summary>
	/// Frees the message handle and zeroes the slot.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void DestroyLanguageSupport(LanguageSupport* languageSupport)
	{
		FreeStringRoot((StringRoot*)languageSupport);
	}

	/// <summary>
	/// Runs every load stage inside one try. On failure it runs Cleanup if the domain count was
	/// already taken, then throws ModuleLoadException with the message of the stage that was
	/// running, read back from the string slot.
	/// </summary>
	[DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
	internal unsafe static void InitializeLanguageSupport(LanguageSupport* languageSupport)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetStringRoot((StringRoot*)languageSupport, "The C++ module failed to load.\n");
			// The increment sits in a constrained finally block, so it cannot be interrupted
			// between the increment and setting flag. Cleanup then decrements s_domainCount exactly
			// when it was incremented.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref s_domainCount);
				flag = true;
			}
			RunInitializationStages(languageSupport);
		}
		catch (System.Exception ex)
		{
			// Cleanup is only valid after s_domainCount was incremented. If the failure came before
			// that, decrementing would unbalance the count.
			if (flag)
			{
				Cleanup(languageSupport, ex);
			}
			ThrowModuleLoadException(GetStringRoot((StringRoot*)languageSupport), ex);
		}
		catch
		{
			if (flag)
			{
				Cleanup(languageSupport, null);
			}
			ThrowModuleLoadException(GetStringRoot((StringRoot*)languageSupport), null);
		}
	}

	/// <summary>
	/// Reads the current stage message; the slot must already hold a handle from AllocStringRoot.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GetStringRoot(StringRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		return (string)gcHandle.Target;
	}

	/// <summary>
	/// Retargets the message handle in place; each stage calls this before it runs.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static StringRoot* SetStringRoot(StringRoot* root, string value)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Target = value;
		return root;
	}

	/// <summary>
	/// Frees the message handle and zeroes the slot.
	/// </summary>
	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeStringRoot(StringRoot* root)
	{
		IntPtr handle = new IntPtr(*(int*)root);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(int*)root = 0;
	}

	[DebuggerStepThrough, SecuritySafeCritical]
	internal unsafe static StringRoot* AllocStringRoot(StringRoot* root)
	{
		// Allocates a handle whose target is null; SetStringRoot fills it in later.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)root = handle.ToInt32();
		return root;
	}

	/// <summary>
	/// Forwards to the unsigned-count overload with count reinterpreted as uint, so count must not
	/// be negative.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
	internal unsafe static void __ehvec_dtor(void* ptr, uint size, int count, delegate*<void*, void> destructor)
	{
		__ehvec_dtor(ptr, size, (uint)count, destructor);
	}

	/// <summary>
	/// Forwards to the unsigned-count overload with count reinterpreted as uint; count must not be
	/// negative.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void __ehvec_ctor(void* ptr, uint size, int count, delegate*<void*, void> constructor, delegate*<void*, void> destructor)
	{
		__ehvec_ctor(ptr, size, (uint)count, constructor, destructor);
	}

	/// <summary>
	/// Returns the boxed GCHandle for the lock object, or null when no handle is stored.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static ValueType GetExitLockHandle()
	{
		if (s_exitLockHandle != null)
		{
			IntPtr handle = new IntPtr(s_exitLockHandle);
			return (ValueType)GCHandle.FromIntPtr(handle);
		}
		return null;
	}

	/// <summary>
	/// Clears the stored handle before StoreExitLockHandle() records the new lock object, so a
	/// stale handle is never read back.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void CreateExitLock(object value)
	{
		s_exitLockHandle = null;
		StoreExitLockHandle(value);
	}

	/// <summary>
	/// True when GetExitLock returns an object.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsExitLockInitialized()
	{
		return GetExitLock() != null;
	}

	/// <summary>
	/// Creates the lock object on first use and resets the count to 0, then counts this reference,
	/// so the first call leaves the count at 1.
	/// </summary>
	[SecurityCritical, DebuggerStepThrough]
	internal static void AddExitLockReference()
	{
		if (!IsExitLockInitialized())
		{
			CreateExitLock(new object());
			s_exitLockRefCount = 0;
		}
		s_exitLockRefCount = s_exitLockRefCount + 1;
	}

	/// <summary>
	/// When the count drops to zero, FreeExitLockHandle() is called. A count that reaches zero
	/// before a matching add is never revisited.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	internal static void RemoveExitLockReference()
	{
		s_exitLockRefCount = s_exitLockRefCount - 1;
		if (s_exitLockRefCount == 0)
		{
			FreeExitLockHandle();
		}
	}

	/// <summary>
	/// Enters the monitor on the lock object, which must already exist; TryEnterExitLock checks
	/// that first.
	/// </summary>
	[SecurityCritical, DebuggerStepThrough]
	internal static void EnterExitLock()
	{
		Monitor.Enter(GetExitLock());
	}

	[DebuggerStepThrough, SecurityCritical]
	internal static void LeaveExitLock()
	{
		Monitor.Exit(GetExitLock());
	}

	/// <summary>
	/// When no lock object exists, it skips locking and returns false, so callers can leave only a
	/// lock they entered.
	/// </summary>
	[SecurityCritical, DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterExitLock()
	{
		bool result = false;
		if (IsExitLockInitialized())
		{
			EnterExitLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Leaves the monitor only when a lock object exists, and reports whether it did.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryLeaveExitLock()
	{
		bool result = false;
		if (IsExitLockInitialized())
		{
			LeaveExitLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Adds a reference, then reports whether the lock now exists. Both table initializers check
	/// this before allocating.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeExitLock()
	{
		AddExitLockReference();
		return IsExitLockInitialized();
	}

	/// <summary>
	/// Drops one reference; the lock handle is freed when the count reaches 0.
	/// </summary>
	[SecurityCritical, DebuggerStepThrough]
	internal static void UninitializeExitLock()
	{
		RemoveExitLockReference();
	}

	/// <summary>
	/// Appends func to an exit-callback table given as encoded begin and end pointers plus a
	/// capacity in slots. A null func returns -1 at once. Under the exit lock it decodes the
	/// pointers, grows the table when it is full, stores func at end, and writes both pointers back
	/// encoded. It returns 0 when func was stored and -1 otherwise, including when no lock exists.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
	{
		int result = -1;
		delegate*<void> added = null;
		if (func == null)
		{
			return result;
		}
		if (TryEnterExitLock())
		{
			try
			{
				try
				{
					delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
					delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
					// usedBytes is the used size. Each slot is 4 bytes, so usedBytes >> 2 is the
					// number of stored callbacks.
					int usedBytes = (int)((nint)end - (nint)begin);
					// The table is full when the stored count reaches capacity. With capacity 32
					// and 32 callbacks stored (128 bytes), 31 < 32 and the table grows.
					if (*__pexit_list_size - 1u < (uint)usedBytes >> 2)
					{
						try
						{
							// Growth doubles a table of up to 2048 bytes and adds 2048 bytes to a
							// larger one. A 32-slot, 128-byte table becomes 256 bytes and 64
							// slots.
							uint tableBytes = *__pexit_list_size * 4u;
							uint growthBytes;
							if (tableBytes < 2048u)
							{
								growthBytes = tableBytes;
							}
							else
							{
								growthBytes = 2048u;
							}
							IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(tableBytes + growthBytes)));
							// end is rebuilt from the new base plus the old used byte count,
							// because ReAllocHGlobal may move the block.
							end = (delegate*<void>*)((nint)grown.ToPointer() + usedBytes);
							begin = (delegate*<void>*)grown.ToPointer();
							uint capacity = *__pexit_list_size;
							uint growthSlots;
							if (512u < capacity)
							{
								growthSlots = 512u;
							}
							else
							{
								growthSlots = capacity;
							}
							*__pexit_list_size = capacity + growthSlots;
						}
						catch (OutOfMemoryException)
						{
							// Fallback when the larger request fails: grow by just 4 slots, which
							// are 16 bytes.
							IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4u) + 16));
							// end keeps its old byte offset from begin inside the moved block.
							end = (delegate*<void>*)((nint)grown.ToPointer() - (nint)begin + (nint)end);
							begin = (delegate*<void>*)grown.ToPointer();
							*__pexit_list_size = *__pexit_list_size + 4u;
						}
					}
					*end = func;
					end = (delegate*<void>*)((nint)end + 4);
					// A non-null added marks success. If an OutOfMemoryException escapes both
					// growth attempts, it stays null and the method returns -1 with the table
					// unchanged.
					added = func;
					*__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
					*__ponexitend_e = (delegate*<void>*)EncodePointer(end);
				}
				catch (OutOfMemoryException)
				{
				}
			}
			finally
			{
				TryLeaveExitLock();
			}
		}
		if (added != null)
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Sets up the module-level table: 128 bytes from AllocHGlobal for 32 slots of 4 bytes, with
	/// begin and end both at its start, stored encoded. Returns 1 only when the exit lock exists;
	/// otherwise nothing is allocated and it returns 0.
	/// </summary>
	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeExitLock())
		{
			IntPtr ptr = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (delegate*<void>*)EncodePointer(ptr.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup for the appdomain table, but it returns 1 even when the lock is missing and no
	/// table was allocated.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeExitLock())
		{
			IntPtr ptr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(ptr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// Handle of the module that contains ThisModule, used to resolve metadata tokens in this
	/// assembly.
	/// </summary>
	[DebuggerStepThrough]
	internal static System.ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the pointer value as a metadata method token, resolves it in this module, and returns
	/// the method's callable entry point.
	/// </summary>
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		System.ModuleHandle moduleHandle = GetThisModuleHandle();
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
		IntPtr functionPointer = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
