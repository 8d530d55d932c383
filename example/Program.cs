/*
 * Drives the wrapper from C# the way its native host would. Main builds fake native objects, each
 * a word pointing at a table of function pointers to the static handlers below, and passes them to
 * ConstructLyncWrapper and the setters. It then calls the contact and presence functions and
 * prints what comes back. Contact lists and single contacts from Module1 are read by raw byte
 * offsets and freed with DeleteContactList or DeleteTranslatedContact. Teardown runs in reverse
 * order of creation: the wrapper is destroyed before its memory and the listener objects it points
 * to are freed.
 */
using System;
using System.Runtime.InteropServices;
using raltelin.lp;

/// <summary>
/// Plays the native phone program: it makes its listener objects, builds the wrapper, reads the
/// Lync contacts from native memory, sets the user busy and back, and frees everything.
/// Usage: LyncExample.exe number query (MatchContact takes the number, SearchContacts the query).
/// </summary>
internal static unsafe class Program
{
	/// <summary>
	/// Each handler fills one slot of its object's method table and must keep the slot's parameter
	/// list; self is the native object itself and is not used.
	/// </summary>
	private static void Log(LyncLogger* self, int level, char* tag, char* message) { Console.WriteLine("log {0} {1}: {2}", level, new string(tag), new string(message)); }
	private static void RegistrationChange(LyncStateListener* self, bool registered) { Console.WriteLine("state: registered {0}", registered); }
	private static void FatalError(LyncStateListener* self) { Console.WriteLine("state: fatal error"); }
	private static void ListReset(LyncContactListener* self) { Console.WriteLine("contacts: list reset"); }
	private static void Added(LyncContactListener* self, uint id) { Console.WriteLine("contacts: added {0}", id); }
	private static void Updated(LyncContactListener* self, uint id) { Console.WriteLine("contacts: updated {0}", id); }
	private static void Deleted(LyncContactListener* self, uint id) { Console.WriteLine("contacts: deleted {0}", id); }
	private static void CallStart(LyncCallInterceptor* self, char* number) { Console.WriteLine("call: {0}", new string(number)); }

	/// <summary>A native object: its first 4 bytes point to its table of methods.</summary>
	private static void* NativeObject(params IntPtr[] methods)
	{
		// Slots and the object's own pointer are 4-byte ints, so this layout assumes a 32-bit
		// process; on 64 bits ToInt32 throws OverflowException for a pointer that does not fit.
		int* table = (int*)Marshal.AllocHGlobal(4 * methods.Length);
		for (int i = 0; i < methods.Length; i++)
		{
			// Slot order is the order of the arguments, which must follow the native method order;
			// for the contact listener ListReset is slot 0, Added 1, Updated 2 and Deleted 3.
			table[i] = methods[i].ToInt32();
		}
		int* self = (int*)Marshal.AllocHGlobal(4);
		*self = (int)table;
		return self;
	}

	private static void FreeNativeObject(void* self)
	{
		// The table pointer is read out of the object, so the table must be freed before the
		// object that holds its address.
		Marshal.FreeHGlobal(new IntPtr(*(void**)self));
		Marshal.FreeHGlobal(new IntPtr(self));
	}

	/// <summary>A 24-byte wide string: inline below capacity 8, else at the pointer in its first 4 bytes.</summary>
	private static string WideString(byte* text)
	{
		// The length sits at offset 16 and the capacity at 20; for "abc" with capacity 7 the
		// characters are read from the 24 bytes themselves, while from capacity 8 upward the first
		// 4 bytes point to them.
		char* buffer = *(int*)(text + 20) >= 8 ? *(char**)text : (char*)text;
		return new string(buffer, 0, *(int*)(text + 16));
	}

	private static void Print(TranslatedContact* contact)
	{
		byte* data = (byte*)Module1.GetContactData(contact);
		// Contact data holds the id as uint at 0, three 24-byte wide strings at 4, 28 and 52, and
		// at 76 a pointer to the endpoint array.
		Console.WriteLine("  [{0}] \"{1}\" ({2} / {3}), photo {4} bytes", *(uint*)data, WideString(data + 4), WideString(data + 28), WideString(data + 52), Module1.GetRawDataLength(contact));
		byte* endpoint = *(byte**)(data + 76);
		// Each endpoint is 28 bytes: a 24-byte wide string followed by an int at 24, printed as a
		// PhoneNumberType.
		for (uint i = 0; i < Module1.GetEndpointCount(contact); i++, endpoint += 28)
		{
			Console.WriteLine("      {0}: {1}", (LyncPlugin.Contacts.Model.LyncContact.PhoneNumberType)(*(int*)(endpoint + 24)), WideString(endpoint));
		}
	}

	/// <summary>Prints a list from Load, Match or Search and frees it; returns its first id, or 0.</summary>
	private static uint PrintList(string title, bool done, TranslatedContact* list, int length)
	{
		// When the call returned false, list and length are never read and nothing is freed.
		Console.WriteLine("{0}: {1}", title, done ? length + " contact(s)" : "refused");
		if (!done)
		{
			return 0u;
		}
		for (int i = 0; i < length; i++)
		{
			// Pointer arithmetic on TranslatedContact* steps by the size of one entry, so list + i
			// is the i-th contact.
			Print(list + i);
		}
		// The first id is read before DeleteContactList frees the memory; an empty list gives 0,
		// which Main then still passes to GetContact.
		uint first = length > 0 ? *(uint*)Module1.GetContactData(list) : 0u;
		Module1.DeleteContactList(list);
		return first;
	}

	private static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: LyncExample.exe number query");
			// Exit code 2 marks a wrong argument count; a normal run returns 0.
			return 2;
		}
		var logger = (LyncLogger*)NativeObject((IntPtr)(delegate*<LyncLogger*, int, char*, char*, void>)&Log);
		var stateListener = (LyncStateListener*)NativeObject(
			(IntPtr)(delegate*<LyncStateListener*, bool, void>)&RegistrationChange,
			(IntPtr)(delegate*<LyncStateListener*, void>)&FatalError);
		var contactListener = (LyncContactListener*)NativeObject(
			(IntPtr)(delegate*<LyncContactListener*, void>)&ListReset,
			(IntPtr)(delegate*<LyncContactListener*, uint, void>)&Added,
			(IntPtr)(delegate*<LyncContactListener*, uint, void>)&Updated,
			(IntPtr)(delegate*<LyncContactListener*, uint, void>)&Deleted);
		var interceptor = (LyncCallInterceptor*)NativeObject((IntPtr)(delegate*<LyncCallInterceptor*, char*, void>)&CallStart);

		// The wrapper is built in place by ConstructLyncWrapper inside these 20 unmanaged bytes,
		// so the size has to match the native object.
		var wrapper = (LyncWrapper*)Marshal.AllocHGlobal(20);
		Module1.ConstructLyncWrapper(wrapper, stateListener, logger);
		Module1.SetContactListener(wrapper, contactListener);
		Module1.SetCallInterceptor(wrapper, interceptor);

		Console.WriteLine("signed in: {0}", Module1.IsSignedIn(wrapper));
		TranslatedContact* list;
		int length;
		// list and length are reused as out-parameters for Load, Match and Search; each result is
		// printed and freed before the next call.
		uint firstId = PrintList("LoadContacts", Module1.LoadContacts(wrapper, &list, &length), list, length);
		TranslatedContact* contact = Module1.GetContact(wrapper, firstId);
		Console.WriteLine("GetContact({0}): {1}", firstId, contact != null ? "found" : "not found");
		if (contact != null)
		{
			Print(contact);
			Module1.DeleteTranslatedContact(contact);
		}
		// fixed pins the argument string, so the native call gets a stable pointer to its
		// characters, valid only inside this block.
		fixed (char* number = args[0])
		{
			PrintList("MatchContact(" + args[0] + ")", Module1.MatchContact(wrapper, number, &list, &length), list, length);
		}
		fixed (char* query = args[1])
		{
			PrintList("SearchContacts(" + args[1] + ")", Module1.SearchContacts(wrapper, query, &list, &length), list, length);
		}
		Console.WriteLine("SetBusy(true)");
		Module1.SetBusy(wrapper, true);
		Console.WriteLine("SetBusy(false)");
		Module1.SetBusy(wrapper, false);

		// The interceptor is detached, then the wrapper is destroyed while the listener objects it
		// was given still exist; only then are they freed.
		Module1.SetCallInterceptor(wrapper, null);
		Module1.DestroyLyncWrapper(wrapper);
		Marshal.FreeHGlobal(new IntPtr(wrapper));
		FreeNativeObject(interceptor);
		FreeNativeObject(contactListener);
		FreeNativeObject(stateListener);
		FreeNativeObject(logger);
		return 0;
	}
}
