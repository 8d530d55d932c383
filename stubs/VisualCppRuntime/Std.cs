// Small working replacement for the Microsoft C++ library types (std, msclr, gcroot) and CRT
// structures that Module1 uses: native blocks of the MSVC x86 sizes, read and written through
// Module1's offset arithmetic. They are compiled into the wrapper's assembly beside Module1.

namespace std
{
    // Allocators and tag types hold no data (1 byte, as in C++).
    internal struct CharAllocator { }
    internal struct CharWrapAllocator { }
    internal struct WideCharAllocator { }
    internal struct WideCharWrapAllocator { }
    internal struct EndpointAllocator { }
    internal struct EndpointWrapAllocator { }
    internal struct GeneralPtrIteratorTag { }
    internal struct _Any_tag { }
    internal struct _Really_trivial_ptr_iterator_tag { }
    internal struct _Zero_then_variadic_args_t { }
    internal struct _Nil { }
    internal struct TrivialBase { }
    internal struct _Container_base0 { }

    /// <summary>A proxy pointer.</summary>
    internal unsafe struct _Container_base12 { private fixed byte data[4]; }

    /// <summary>A proxy pointer and the next iterator.</summary>
    internal unsafe struct _Iterator_base12 { private fixed byte data[8]; }

    /// <summary>Two pointers.</summary>
    internal unsafe struct exception_ptr { private fixed byte data[8]; }

    /// <summary>A wide pointer and an int.</summary>
    internal unsafe struct WidePointerPair { private fixed byte data[8]; }

    /// <summary>vector&lt;char&gt; (12): +0 first, +4 last, +8 end.</summary>
    internal unsafe struct CharVector { private fixed byte data[12]; }
    internal unsafe struct CharVectorPair { private fixed byte data[12]; }
    internal unsafe struct CharVectorStorage { private fixed byte data[12]; }
    internal unsafe struct CharVectorVal { private fixed byte data[12]; }

    /// <summary>vector&lt;ContactEndpointData&gt; (12): +0 first, +4 last, +8 end.</summary>
    internal unsafe struct EndpointVector { private fixed byte data[12]; }
    internal unsafe struct EndpointVectorPair { private fixed byte data[12]; }
    internal unsafe struct EndpointVectorStorage { private fixed byte data[12]; }
    internal unsafe struct EndpointVectorVal { private fixed byte data[12]; }

    /// <summary>
    /// wstring (24): +0 a 16-byte buffer (up to 7 characters inline, else a pointer to the heap
    /// buffer), +16 size, +20 capacity.
    /// </summary>
    internal unsafe struct WideString { private fixed byte data[24]; }
    internal unsafe struct WideStringPair { private fixed byte data[24]; }
    internal unsafe struct WideTraitsPair { private fixed byte data[24]; }
    internal unsafe struct WideStringVal
    {
        private fixed byte data[24];

        internal unsafe struct _Bxty { private fixed byte data[16]; }
    }

    /// <summary>string (24): +0 a 16-byte buffer (up to 15 characters inline), +16 size, +20 capacity.</summary>
    internal unsafe struct NarrowString { private fixed byte data[24]; }
    internal unsafe struct NarrowStringPair { private fixed byte data[24]; }
    internal unsafe struct NarrowTraitsPair { private fixed byte data[24]; }
    internal unsafe struct NarrowStringVal
    {
        private fixed byte data[24];

        internal unsafe struct _Bxty { private fixed byte data[16]; }
    }
}

namespace msclr
{
    // auto_gcroot: a 4-byte GCHandle value; the Reset methods beside them dispose what they drop.
    internal unsafe struct CallModuleHolder { private fixed byte handle[4]; }
    internal unsafe struct CallStartHolder { private fixed byte handle[4]; }
    internal unsafe struct ContactAddHolder { private fixed byte handle[4]; }
    internal unsafe struct ContactDeleteHolder { private fixed byte handle[4]; }
    internal unsafe struct ContactListResetHolder { private fixed byte handle[4]; }
    internal unsafe struct ContactUpdateHolder { private fixed byte handle[4]; }
    internal unsafe struct ContactsModuleHolder { private fixed byte handle[4]; }
    internal unsafe struct FatalErrorHolder { private fixed byte handle[4]; }
    internal unsafe struct ListenerRefHolder { private fixed byte handle[4]; }
    internal unsafe struct LogHolder { private fixed byte handle[4]; }
    internal unsafe struct LyncInstanceHolder { private fixed byte handle[4]; }
    internal unsafe struct PresenceModuleHolder { private fixed byte handle[4]; }
    internal unsafe struct RegistrationChangeHolder { private fixed byte handle[4]; }
}

// gcroot: a 4-byte GCHandle value rooting one managed object.
internal unsafe struct CallModuleRoot { private fixed byte handle[4]; }
internal unsafe struct CallStartRoot { private fixed byte handle[4]; }
internal unsafe struct ContactAddRoot { private fixed byte handle[4]; }
internal unsafe struct ContactDeleteRoot { private fixed byte handle[4]; }
internal unsafe struct ContactListResetRoot { private fixed byte handle[4]; }
internal unsafe struct ContactUpdateRoot { private fixed byte handle[4]; }
internal unsafe struct ContactsModuleRoot { private fixed byte handle[4]; }
internal unsafe struct FatalErrorRoot { private fixed byte handle[4]; }
internal unsafe struct ListenerRefRoot { private fixed byte handle[4]; }
internal unsafe struct LogRoot { private fixed byte handle[4]; }
internal unsafe struct LyncInstanceRoot { private fixed byte handle[4]; }
internal unsafe struct PresenceModuleRoot { private fixed byte handle[4]; }
internal unsafe struct RegistrationChangeRoot { private fixed byte handle[4]; }
internal unsafe struct StringRoot { private fixed byte handle[4]; }

/// <summary>GUID (16): a 4-byte field, two 2-byte fields, 8 bytes.</summary>
internal unsafe struct _GUID { private fixed byte data[16]; }

/// <summary>EXCEPTION_POINTERS (8): the exception record and the context.</summary>
internal unsafe struct _EXCEPTION_POINTERS { private fixed byte data[8]; }

/// <summary>ThrowInfo (16): attributes, unwind function, forward-compat function, catchable types.</summary>
internal unsafe struct _s__ThrowInfo { private fixed byte data[16]; }

/// <summary>__std_exception_data (8): the message and whether to free it.</summary>
internal unsafe struct __std_exception_data { private fixed byte data[8]; }
