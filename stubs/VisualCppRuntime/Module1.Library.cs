// Small working replacement for the Microsoft C++ library code that Module1 calls (std::wstring
// and std::vector members, msclr handle assignment, the array construction helpers), written in
// Module1's own manner: 32-bit layouts read and written by offset.
using System.Text;
using ContactEndpointData = raltelin.lp.Detail.ContactEndpointData;

internal partial class Module1
{
	/// <summary>
	/// wstring::assign(_Ptr, _Count). The text fits in place when _Count is within the capacity
	/// (memmove, so _Ptr may lie inside the string); otherwise a buffer of the grown capacity plus
	/// the terminator is allocated and the old heap buffer freed. Capacity grows to _Count | 7, or
	/// 1.5 times the old capacity when that is larger.
	/// </summary>
	internal unsafe static std.WideString* AssignWideChars(std.WideString* text, char* _Ptr, uint _Count)
	{
		uint capacity = (uint)(*(int*)((nint)text + 20));
		if (_Count <= capacity)
		{
			char* buffer = 8u <= capacity ? *(char**)text : (char*)text;
			WideCopy(buffer, _Ptr, _Count);
			WideStringEos(text, _Count);
			return text;
		}
		uint max = WideStringMaxSize(text);
		if (max < _Count)
		{
			fixed (byte* message = Encoding.ASCII.GetBytes("string too long\0"))
			{
				ThrowLengthError((sbyte*)message);
			}
		}
		uint newCapacity = _Count | 7u;
		if (max < newCapacity || max - (capacity >> 1) < capacity)
		{
			newCapacity = max;
		}
		else if (newCapacity < capacity + (capacity >> 1))
		{
			newCapacity = capacity + (capacity >> 1);
		}
		char* newBuffer = AllocateWideChars((std.WideCharAllocator*)text, newCapacity + 1u);
		WideCopy(newBuffer, _Ptr, _Count);
		if (8u <= capacity)
		{
			DeallocateWideChars((std.WideCharAllocator*)text, *(char**)text, capacity + 1u);
		}
		*(int*)text = (int)newBuffer;
		*(int*)((nint)text + 20) = (int)newCapacity;
		WideStringEos(text, _Count);
		return text;
	}

	/// <summary>
	/// wstring::_Tidy(_Built, _Newsize): when _Built and the text is on the heap, the first
	/// _Newsize characters move inline and the heap buffer is freed. The string is then inline
	/// (capacity 7) with size _Newsize. With _Built false it makes an empty string of raw memory.
	/// </summary>
	internal unsafe static void TidyWideString(std.WideString* text, bool _Built, uint _Newsize)
	{
		uint capacity = (uint)(*(int*)((nint)text + 20));
		if (_Built && 8u <= capacity)
		{
			char* buffer = *(char**)text;
			WideCopy((char*)text, buffer, _Newsize);
			DeallocateWideChars((std.WideCharAllocator*)text, buffer, capacity + 1u);
		}
		*(int*)((nint)text + 20) = 7;
		WideStringEos(text, _Newsize);
	}

	/// <summary>
	/// vector&lt;ContactEndpointData&gt;::_Tidy: destroys every endpoint's number, frees the
	/// storage by its capacity and zeroes the three pointers. An empty vector is left as it is.
	/// </summary>
	internal unsafe static void TidyEndpointVector(std.EndpointVector* vector)
	{
		ContactEndpointData* first = *(ContactEndpointData**)vector;
		if (first != null)
		{
			ContactEndpointData* last = *(ContactEndpointData**)((nint)vector + 4);
			for (ContactEndpointData* ptr = first; ptr != last; ptr = (ContactEndpointData*)((nint)ptr + 28))
			{
				TidyWideString((std.WideString*)ptr, true, 0u);
			}
			DeallocateEndpoints((std.EndpointAllocator*)vector, first, EndpointVectorCapacity(vector));
			*(int*)vector = 0;
			*(int*)((nint)vector + 4) = 0;
			*(int*)((nint)vector + 8) = 0;
		}
	}

	/// <summary>
	/// vector&lt;ContactEndpointData&gt;::_Reserve(_Count): makes room for _Count more endpoints.
	/// The new capacity comes from EndpointVectorGrowTo; the endpoints move into the new storage
	/// with UninitializedMoveEndpointRange and the old storage is tidied.
	/// </summary>
	internal unsafe static void ReserveEndpoints(std.EndpointVector* vector, uint _Count)
	{
		if (EndpointVectorUnusedCapacity(vector) < _Count)
		{
			uint size = EndpointVectorSize(vector);
			if (EndpointVectorMaxSize(vector) - size < _Count)
			{
				fixed (byte* message = Encoding.ASCII.GetBytes("vector<T> too long\0"))
				{
					ThrowLengthError((sbyte*)message);
				}
			}
			uint capacity = EndpointVectorGrowTo(vector, size + _Count);
			ContactEndpointData* first = AllocateEndpoints((std.EndpointAllocator*)vector, capacity);
			UninitializedMoveEndpointRange(*(ContactEndpointData**)vector, *(ContactEndpointData**)((nint)vector + 4), first, (std.EndpointAllocator*)vector);
			TidyEndpointVector(vector);
			*(int*)vector = (int)first;
			*(int*)((nint)vector + 4) = (int)first + (int)(size * 28u);
			*(int*)((nint)vector + 8) = (int)first + (int)(capacity * 28u);
		}
	}

	/// <summary>
	/// Moves the endpoints in [_First, _Last) into raw memory at _Ptr: each number's buffer is
	/// taken over (the source is left an empty string) and the type copied. Returns the position
	/// just past the last endpoint written.
	/// </summary>
	internal unsafe static ContactEndpointData* UninitializedMoveEndpointRange(ContactEndpointData* _First, ContactEndpointData* _Last, ContactEndpointData* _Ptr, std.EndpointAllocator* _Al)
	{
		for (; _First != _Last; _First = (ContactEndpointData*)((nint)_First + 28))
		{
			WideStringTakeContents((std.WideString*)_Ptr, (std.WideString*)_First);
			*(int*)((nint)_Ptr + 24) = *(int*)((nint)_First + 24);
			_Ptr = (ContactEndpointData*)((nint)_Ptr + 28);
		}
		return _Ptr;
	}

	// The delegate holders are reset as Module1 resets its module holders: the handle is
	// retargeted only when the delegate changes. A delegate owns nothing to dispose.

	internal unsafe static void ResetCallStartHandler(msclr.CallStartHolder* holder, LyncPlugin.Calls.CallModule.LyncCallStart _new_ptr)
	{
		if ((object)GetCallStartHandler((CallStartRoot*)holder) != (object)_new_ptr)
		{
			SetCallStartHandler((CallStartRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static void ResetContactListResetHandler(msclr.ContactListResetHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactListReset _new_ptr)
	{
		if ((object)GetContactListResetHandler((ContactListResetRoot*)holder) != (object)_new_ptr)
		{
			SetContactListResetHandler((ContactListResetRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static void ResetContactAddHandler(msclr.ContactAddHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactAdd _new_ptr)
	{
		if ((object)GetContactAddHandler((ContactAddRoot*)holder) != (object)_new_ptr)
		{
			SetContactAddHandler((ContactAddRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static void ResetContactUpdateHandler(msclr.ContactUpdateHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactUpdate _new_ptr)
	{
		if ((object)GetContactUpdateHandler((ContactUpdateRoot*)holder) != (object)_new_ptr)
		{
			SetContactUpdateHandler((ContactUpdateRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static void ResetContactDeleteHandler(msclr.ContactDeleteHolder* holder, LyncPlugin.Contacts.ContactsModule.ContactDelete _new_ptr)
	{
		if ((object)GetContactDeleteHandler((ContactDeleteRoot*)holder) != (object)_new_ptr)
		{
			SetContactDeleteHandler((ContactDeleteRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static void ResetFatalErrorHandler(msclr.FatalErrorHolder* holder, LyncPlugin.Core.LyncInstance.LyncFatalError _new_ptr)
	{
		if ((object)GetFatalErrorHandler((FatalErrorRoot*)holder) != (object)_new_ptr)
		{
			SetFatalErrorHandler((FatalErrorRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static void ResetRegistrationChangeHandler(msclr.RegistrationChangeHolder* holder, LyncPlugin.Core.LyncInstance.LyncRegistrationStateChange _new_ptr)
	{
		if ((object)GetRegistrationChangeHandler((RegistrationChangeRoot*)holder) != (object)_new_ptr)
		{
			SetRegistrationChangeHandler((RegistrationChangeRoot*)holder, _new_ptr);
		}
	}

	internal unsafe static void ResetLog(msclr.LogHolder* holder, LyncPlugin.Logger.Log _new_ptr)
	{
		if ((object)GetLog((LogRoot*)holder) != (object)_new_ptr)
		{
			SetLog((LogRoot*)holder, _new_ptr);
		}
	}

	/// <summary>
	/// Constructs count elements of size bytes from ptr on, in order. If a constructor throws,
	/// the elements already built are destroyed, the last one first, and the exception goes on.
	/// </summary>
	internal unsafe static void __ehvec_ctor(void* ptr, uint size, uint count, delegate*<void*, void> constructor, delegate*<void*, void> destructor)
	{
		uint built = 0u;
		try
		{
			for (; built < count; built++)
			{
				constructor((void*)((nint)ptr + (nint)(built * size)));
			}
		}
		catch
		{
			__ehvec_dtor(ptr, size, built, destructor);
			throw;
		}
	}

	/// <summary>
	/// Destroys count elements of size bytes from ptr on, the last one first.
	/// </summary>
	internal unsafe static void __ehvec_dtor(void* ptr, uint size, uint count, delegate*<void*, void> destructor)
	{
		while (count != 0u)
		{
			count--;
			destructor((void*)((nint)ptr + (nint)(count * size)));
		}
	}
}
