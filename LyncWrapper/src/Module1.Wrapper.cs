using System.Collections.Generic;
using System.IO;
using raltelin.lp;
using ContactEndpointData = raltelin.lp.Detail.ContactEndpointData;

internal partial class Module1
{
	/// <summary>
	/// Builds the private part in place: the 13 holders start empty, then the listener ref (for
	/// wrapper) and LyncPlugin's log hook, the Lync instance, and its two events bound to the
	/// listener ref. The log hook comes before the instance so that its first lines are heard.
	/// </summary>
	internal unsafe static LyncWrapperPrivate* ConstructLyncWrapperPrivate(LyncWrapperPrivate* _this, LyncWrapper* wrapper)
	{
		InitLogHolder((msclr.LogHolder*)_this, null);
		InitListenerRefHolder((msclr.ListenerRefHolder*)((nint)_this + 4), null);
		InitLyncInstanceHolder((msclr.LyncInstanceHolder*)((nint)_this + 8), null);
		InitRegistrationChangeHandlerHolder((msclr.RegistrationChangeHolder*)((nint)_this + 12), null);
		InitFatalErrorHandlerHolder((msclr.FatalErrorHolder*)((nint)_this + 16), null);
		InitCallModuleHolder((msclr.CallModuleHolder*)((nint)_this + 20), null);
		InitCallStartHandlerHolder((msclr.CallStartHolder*)((nint)_this + 24), null);
		InitContactsModuleHolder((msclr.ContactsModuleHolder*)((nint)_this + 28), null);
		InitContactListResetHandlerHolder((msclr.ContactListResetHolder*)((nint)_this + 32), null);
		InitContactAddHandlerHolder((msclr.ContactAddHolder*)((nint)_this + 36), null);
		InitContactUpdateHandlerHolder((msclr.ContactUpdateHolder*)((nint)_this + 40), null);
		InitContactDeleteHandlerHolder((msclr.ContactDeleteHolder*)((nint)_this + 44), null);
		InitPresenceModuleHolder((msclr.PresenceModuleHolder*)((nint)_this + 48), null);
		ResetListenerRef((msclr.ListenerRefHolder*)((nint)_this + 4), new LyncListenerRef(wrapper));
		LyncListenerRef listenerRef = GetListenerRef((ListenerRefRoot*)((nint)_this + 4));
		ResetLog((msclr.LogHolder*)_this, new LyncPlugin.Logger.Log(listenerRef.onLog));
		LyncPlugin.Logger.Logged += GetLog((LogRoot*)_this);
		ResetLyncInstance((msclr.LyncInstanceHolder*)((nint)_this + 8), new LyncPlugin.Core.LyncInstance());
		LyncPlugin.Core.LyncInstance instance = GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8));
		ResetRegistrationChangeHandler((msclr.RegistrationChangeHolder*)((nint)_this + 12), new LyncPlugin.Core.LyncInstance.LyncRegistrationStateChange(listenerRef.onLyncRegistrationStateChange));
		instance.LyncRegistrationStateChanged += GetRegistrationChangeHandler((RegistrationChangeRoot*)((nint)_this + 12));
		ResetFatalErrorHandler((msclr.FatalErrorHolder*)((nint)_this + 16), new LyncPlugin.Core.LyncInstance.LyncFatalError(listenerRef.onLyncFatalError));
		instance.LyncFatalErrorOccurred += GetFatalErrorHandler((FatalErrorRoot*)((nint)_this + 16));
		return _this;
	}

	/// <summary>
	/// Tears the private part down: the three modules are released with their handlers, the
	/// instance's events and the log hook are unhooked, the instance is disposed, and every
	/// handle is freed. No native listener hears anything afterwards.
	/// </summary>
	internal unsafe static void DestroyLyncWrapperPrivate(LyncWrapperPrivate* _this)
	{
		DisableCallInterception(_this);
		ReleaseContactsModule(_this);
		ReleasePresenceModule(_this);
		LyncPlugin.Core.LyncInstance instance = GetLyncInstance((LyncInstanceRoot*)((nint)_this + 8));
		if (instance != null)
		{
			instance.LyncRegistrationStateChanged -= GetRegistrationChangeHandler((RegistrationChangeRoot*)((nint)_this + 12));
			instance.LyncFatalErrorOccurred -= GetFatalErrorHandler((FatalErrorRoot*)((nint)_this + 16));
		}
		LyncPlugin.Logger.Logged -= GetLog((LogRoot*)_this);
		ResetRegistrationChangeHandler((msclr.RegistrationChangeHolder*)((nint)_this + 12), null);
		ResetFatalErrorHandler((msclr.FatalErrorHolder*)((nint)_this + 16), null);
		ResetLog((msclr.LogHolder*)_this, null);
		ResetLyncInstance((msclr.LyncInstanceHolder*)((nint)_this + 8), null);
		ResetListenerRef((msclr.ListenerRefHolder*)((nint)_this + 4), null);
		FreePresenceModule((PresenceModuleRoot*)((nint)_this + 48));
		FreeContactDeleteHandler((ContactDeleteRoot*)((nint)_this + 44));
		FreeContactUpdateHandler((ContactUpdateRoot*)((nint)_this + 40));
		FreeContactAddHandler((ContactAddRoot*)((nint)_this + 36));
		FreeContactListResetHandler((ContactListResetRoot*)((nint)_this + 32));
		FreeContactsModule((ContactsModuleRoot*)((nint)_this + 28));
		FreeCallStartHandler((CallStartRoot*)((nint)_this + 24));
		FreeCallModule((CallModuleRoot*)((nint)_this + 20));
		FreeFatalErrorHandler((FatalErrorRoot*)((nint)_this + 16));
		FreeRegistrationChangeHandler((RegistrationChangeRoot*)((nint)_this + 12));
		FreeLyncInstance((LyncInstanceRoot*)((nint)_this + 8));
		FreeListenerRef((ListenerRefRoot*)((nint)_this + 4));
		FreeLog((LogRoot*)_this);
	}

	/// <summary>
	/// Constructs contact data in place: id 0, three empty wide strings, empty endpoint and photo
	/// vectors.
	/// </summary>
	internal unsafe static TranslatedContactData* ConstructTranslatedContactData(TranslatedContactData* data)
	{
		*(int*)data = 0;
		TidyWideString((std.WideString*)((nint)data + 4), false, 0u);
		TidyWideString((std.WideString*)((nint)data + 28), false, 0u);
		TidyWideString((std.WideString*)((nint)data + 52), false, 0u);
		ConstructEndpointVector((std.EndpointVector*)((nint)data + 76));
		ConstructCharVector((std.CharVector*)((nint)data + 88));
		return data;
	}

	/// <summary>
	/// Destroys contact data in place, in reverse order of construction; the 100 bytes stay.
	/// </summary>
	internal unsafe static void DestroyTranslatedContactData(TranslatedContactData* data)
	{
		DestroyCharVector((std.CharVector*)((nint)data + 88));
		DestroyEndpointVector((std.EndpointVector*)((nint)data + 76));
		TidyWideString((std.WideString*)((nint)data + 52), true, 0u);
		TidyWideString((std.WideString*)((nint)data + 28), true, 0u);
		TidyWideString((std.WideString*)((nint)data + 4), true, 0u);
	}

	/// <summary>
	/// Fills a contact from LyncPlugin's: the id, the three names (a null name stays empty),
	/// every endpoint's number and type, and the photo stream's bytes, read from its start. A null
	/// contact or data pointer is left alone.
	/// </summary>
	internal unsafe static void TranslateContact(LyncPlugin.Contacts.Model.LyncContact contact, TranslatedContact* c)
	{
		if (c == null || *(TranslatedContactData**)c == null)
		{
			return;
		}
		TranslatedContactData* data = *(TranslatedContactData**)c;
		*(uint*)data = contact.Id;
		fixed (char* displayName = contact.DisplayName ?? "")
		{
			AssignWideString((std.WideString*)((nint)data + 4), displayName);
		}
		fixed (char* firstName = contact.FirstName ?? "")
		{
			AssignWideString((std.WideString*)((nint)data + 28), firstName);
		}
		fixed (char* lastName = contact.LastName ?? "")
		{
			AssignWideString((std.WideString*)((nint)data + 52), lastName);
		}
		foreach (LyncPlugin.Contacts.Model.LyncContact.Endpoint endpoint in contact.Endpoints)
		{
			// A 28-byte endpoint is built on the stack, copied into the vector by PushEndpoint,
			// then destroyed.
			ContactEndpointData item;
			ContactEndpointData* ptr = &item;
			TidyWideString((std.WideString*)ptr, false, 0u);
			try
			{
				fixed (char* number = endpoint.Number ?? "")
				{
					AssignWideString((std.WideString*)ptr, number);
				}
				*(int*)((nint)ptr + 24) = (int)endpoint.Type;
				PushEndpoint((std.EndpointVector*)((nint)data + 76), ptr);
			}
			finally
			{
				TidyWideString((std.WideString*)ptr, true, 0u);
			}
		}
		Stream photo = contact.PhotoStream;
		if (photo != null)
		{
			if (photo.CanSeek)
			{
				photo.Position = 0L;
			}
			MemoryStream bytes = new MemoryStream();
			photo.CopyTo(bytes);
			uint count = (uint)bytes.Length;
			if (count != 0u)
			{
				std.CharVector* vector = (std.CharVector*)((nint)data + 88);
				sbyte* first = AllocateChars((std.CharAllocator*)vector, count);
				fixed (byte* source = bytes.GetBuffer())
				{
					memmove((void*)first, (void*)source, count);
				}
				*(int*)vector = (int)first;
				*(int*)((nint)vector + 4) = (int)first + (int)count;
				*(int*)((nint)vector + 8) = (int)first + (int)count;
			}
		}
	}

	/// <summary>
	/// new TranslatedContact[n] for the list: a 4-byte count just before n 4-byte contacts, each
	/// constructed and filled with TranslateContact. DeleteContactList frees it with
	/// DestroyTranslatedContactVector(list, 3).
	/// </summary>
	internal unsafe static TranslatedContact* TranslateContacts(List<LyncPlugin.Contacts.Model.LyncContact> contacts)
	{
		uint count = (uint)contacts.Count;
		void* block = NewArray(count * 4u + 4u);
		if (block == null)
		{
			return null;
		}
		*(int*)block = (int)count;
		TranslatedContact* list = (TranslatedContact*)((nint)block + 4);
		__ehvec_ctor((void*)list, 4u, count, &ConstructTranslatedContactElement, &DestroyTranslatedContactElement);
		for (int i = 0; i < contacts.Count; i++)
		{
			TranslateContact(contacts[i], (TranslatedContact*)((nint)list + i * 4));
		}
		return list;
	}

	/// <summary>
	/// The contacts' deleting destructor. With bit 1 of flags, contact is an array from
	/// TranslateContacts: its count sits 4 bytes before it, every contact is destroyed, the last
	/// one first, and bit 0 frees the whole block. Without it, one contact is destroyed and bit 0
	/// frees its 4 bytes.
	/// </summary>
	internal unsafe static void* DestroyTranslatedContactVector(TranslatedContact* contact, uint flags)
	{
		if ((flags & 2) != 0)
		{
			void* block = (void*)((nint)contact - 4);
			uint count = (uint)(*(int*)block);
			__ehvec_dtor((void*)contact, 4u, count, &DestroyTranslatedContactElement);
			if ((flags & 1) != 0)
			{
				DeleteArray(block, count * 4u + 4u);
			}
			return block;
		}
		return DestroyTranslatedContactScalar(contact, flags);
	}

	/// <summary>
	/// Copy-constructs an endpoint in raw memory: its own copy of the number, and the type.
	/// </summary>
	internal unsafe static ContactEndpointData* CopyConstructEndpoint(ContactEndpointData* _this, ContactEndpointData* source)
	{
		TidyWideString((std.WideString*)_this, false, 0u);
		char* number = 8u <= (uint)(*(int*)((nint)source + 20)) ? *(char**)source : (char*)source;
		AssignWideChars((std.WideString*)_this, number, (uint)(*(int*)((nint)source + 16)));
		*(int*)((nint)_this + 24) = *(int*)((nint)source + 24);
		return _this;
	}

	internal unsafe static void ConstructTranslatedContactElement(void* contact)
	{
		ConstructTranslatedContact((TranslatedContact*)contact);
	}

	internal unsafe static void DestroyTranslatedContactElement(void* contact)
	{
		DestroyTranslatedContact((TranslatedContact*)contact);
	}
}
