namespace raltelin.lp
{
	/// <summary>
	/// The wrapper the native program holds (20 bytes): +0 LyncLogger*, +4 LyncStateListener*,
	/// +8 LyncCallInterceptor*, +12 LyncContactListener*, +16 LyncWrapperPrivate*.
	/// </summary>
	internal unsafe struct LyncWrapper
	{
		private fixed byte data[20];
	}

	/// <summary>
	/// The wrapper's managed state (52 bytes), one 4-byte GCHandle holder each: +0 Logger.Log,
	/// +4 LyncListenerRef, +8 LyncInstance, +12 LyncInstance.LyncRegistrationStateChange,
	/// +16 LyncInstance.LyncFatalError, +20 CallModule, +24 CallModule.LyncCallStart,
	/// +28 ContactsModule, +32 ContactListReset, +36 ContactAdd, +40 ContactUpdate,
	/// +44 ContactDelete, +48 PresenceModule.
	/// </summary>
	internal unsafe struct LyncWrapperPrivate
	{
		private fixed byte data[52];
	}

	/// <summary>A contact handed to the native program (4 bytes): a pointer to its TranslatedContactData.</summary>
	internal unsafe struct TranslatedContact
	{
		private fixed byte data[4];
	}

	/// <summary>
	/// A contact's data (100 bytes): +0 uint id, +4 display name, +28 first name, +52 last name
	/// (each a 24-byte wide string), +76 endpoint vector, +88 photo bytes (char vector).
	/// </summary>
	internal unsafe struct TranslatedContactData
	{
		private fixed byte data[100];
	}

	namespace Detail
	{
		/// <summary>An endpoint (28 bytes): +0 number (wide string), +24 type (LyncContact.PhoneNumberType).</summary>
		internal unsafe struct ContactEndpointData
		{
			private fixed byte data[28];
		}
	}

	// The native program's listener objects: their first 4 bytes point to a table of managed
	// function pointers, one a method in the order below, each taking the object first.

	/// <summary>log(self, int level, char* tag, char* message).</summary>
	internal unsafe struct LyncLogger
	{
		private fixed byte data[4];
	}

	/// <summary>onLyncRegistrationStateChange(self, bool registered), onLyncFatalError(self).</summary>
	internal unsafe struct LyncStateListener
	{
		private fixed byte data[4];
	}

	/// <summary>
	/// onLyncContactListReset(self), onLyncContactAdded(self, uint id),
	/// onLyncContactUpdated(self, uint id), onLyncContactDeleted(self, uint id).
	/// </summary>
	internal unsafe struct LyncContactListener
	{
		private fixed byte data[4];
	}

	/// <summary>onLyncCallStart(self, char* number).</summary>
	internal unsafe struct LyncCallInterceptor
	{
		private fixed byte data[4];
	}

	/// <summary>
	/// Passes LyncPlugin's events on to the native listener objects that the wrapper holds. Each
	/// method reads the listener at its wrapper offset when it is called, and does nothing while
	/// that listener is null. Strings are passed as 0-terminated UTF-16, valid during the call.
	/// </summary>
	internal unsafe class LyncListenerRef
	{
		private readonly LyncWrapper* wrapper;

		internal LyncListenerRef(LyncWrapper* wrapper)
		{
			this.wrapper = wrapper;
		}

		/// <summary>The method at index of the listener's table.</summary>
		private static void* Method(void* listener, int index)
		{
			return *(void**)((nint)(*(void**)listener) + index * 4);
		}

		public void onLog(int level, string tag, string message)
		{
			LyncLogger* logger = *(LyncLogger**)wrapper;
			if (logger != null)
			{
				fixed (char* tagChars = tag)
				fixed (char* messageChars = message)
				{
					((delegate*<LyncLogger*, int, char*, char*, void>)Method(logger, 0))(logger, level, tagChars, messageChars);
				}
			}
		}

		public void onLyncRegistrationStateChange(bool registered)
		{
			LyncStateListener* listener = *(LyncStateListener**)((nint)wrapper + 4);
			if (listener != null)
			{
				((delegate*<LyncStateListener*, bool, void>)Method(listener, 0))(listener, registered);
			}
		}

		public void onLyncFatalError()
		{
			LyncStateListener* listener = *(LyncStateListener**)((nint)wrapper + 4);
			if (listener != null)
			{
				((delegate*<LyncStateListener*, void>)Method(listener, 1))(listener);
			}
		}

		public void onLyncCallStart(string number)
		{
			LyncCallInterceptor* interceptor = *(LyncCallInterceptor**)((nint)wrapper + 8);
			if (interceptor != null)
			{
				fixed (char* numberChars = number)
				{
					((delegate*<LyncCallInterceptor*, char*, void>)Method(interceptor, 0))(interceptor, numberChars);
				}
			}
		}

		public void onLyncContactListReset()
		{
			LyncContactListener* listener = *(LyncContactListener**)((nint)wrapper + 12);
			if (listener != null)
			{
				((delegate*<LyncContactListener*, void>)Method(listener, 0))(listener);
			}
		}

		public void onLyncContactAdded(uint id)
		{
			LyncContactListener* listener = *(LyncContactListener**)((nint)wrapper + 12);
			if (listener != null)
			{
				((delegate*<LyncContactListener*, uint, void>)Method(listener, 1))(listener, id);
			}
		}

		public void onLyncContactUpdated(uint id)
		{
			LyncContactListener* listener = *(LyncContactListener**)((nint)wrapper + 12);
			if (listener != null)
			{
				((delegate*<LyncContactListener*, uint, void>)Method(listener, 2))(listener, id);
			}
		}

		public void onLyncContactDeleted(uint id)
		{
			LyncContactListener* listener = *(LyncContactListener**)((nint)wrapper + 12);
			if (listener != null)
			{
				((delegate*<LyncContactListener*, uint, void>)Method(listener, 3))(listener, id);
			}
		}
	}
}
