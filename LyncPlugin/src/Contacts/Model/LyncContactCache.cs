/*
 * Keeps contacts keyed by numeric ids that are derived from contact URIs. IdsCache hands out one
 * id per URI from a shared counter, and the outer cache stores contacts under that id. Save, find
 * and delete all work on the contact map; the URI-to-id map only grows, so a URI keeps its id
 * across deletes and Reset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace LyncPlugin.Contacts.Model
{
    class LyncContactCache
    {

        internal class IdsCache
        {

            /// <summary>
            /// Holds the last id handed out; increments start from it, so the first id is 1 and
            /// INVALID_ID is never produced.
            /// </summary>
            private long sequenceId = 0;

            private readonly ConcurrentDictionary<String, uint> contactIds = new ConcurrentDictionary<String, uint>();

            public uint GetPersistentId(string contactUri)
            {
                // Under contention GetOrAdd may run the factory more than once, so the sequence
                // can skip numbers, but each URI still ends up with one id.
                return contactIds.GetOrAdd(
                    contactUri,
                    s => (uint)Interlocked.Increment(ref sequenceId)
                );
            }

            public void Clear()
            {
                // Resetting the counter lets ids restart from 1 once the map is emptied.
                sequenceId = 0;
                contactIds.Clear();
            }
        }

        private readonly Dictionary<uint, LyncContact> contacts;
        private readonly IdsCache m_idsCache;


        internal LyncContactCache() : this(new IdsCache())
        {}
        internal LyncContactCache(IdsCache idsCache)
        {
            contacts = new Dictionary<uint, LyncContact>();
            m_idsCache = idsCache;
        }

        internal void Reset()
        {
            // Only the contacts are dropped; URI ids survive, so re-saved contacts get their
            // former ids.
            contacts.Clear();
        }

        internal LyncContact GetContact(uint id)
        {
            LyncContact lyncContact;
            if (!contacts.TryGetValue(id, out lyncContact))
                return null;
            return lyncContact;
        }

        internal uint FindContactId(string contactUri)
        {
            // Looking up an unknown URI still assigns and records an id for it.
            var contactId = m_idsCache.GetPersistentId(contactUri);
            if (!contacts.ContainsKey(contactId))
                return LyncContact.INVALID_ID;
            return contactId;
        }

        internal uint SaveContact(LyncContact contact, string contactUri)
        {
            var contactId = m_idsCache.GetPersistentId(contactUri);
            // Overwrites whatever Id the caller set, and replaces any contact already stored under
            // that id.
            contact.Id = contactId;
            contacts[contactId] = contact;
            return contactId;
        }

        internal bool DeleteContact(uint id, string contactUri)
        {
            // The URI is not used; its id mapping is kept.
            return contacts.Remove(id);
        }

        internal int Count()
        {
            return contacts.Count;
        }

        internal List<LyncContact> ListContacts()
        {
            // Returns a copy, so callers can change the list without touching the cache.
            return new List<LyncContact>(contacts.Values);
        }
    }
}
