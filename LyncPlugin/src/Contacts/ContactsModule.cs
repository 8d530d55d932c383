/*
 * Keeps a cache of the signed-in user's Lync contacts that have phone numbers, keeps it current
 * from client events, and runs directory searches into a second cache. LoadContacts fills the list
 * cache from every group and, in its finally block, attaches the group and contact-manager
 * handlers. Those handlers pass single contacts to ProcessLyncContact with ADD, DELETE or UPDATE,
 * and it raises ContactAdded, ContactUpdated or ContactDeleted. Searches query each provider in
 * turn and process the results with SEARCH into a separate cache that is emptied before every
 * search. Both caches share one IdsCache, so a URI has one id in both; sign-out and dispose clear
 * those ids and raise ContactListReseted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Group;
using LyncPlugin.Contacts.Model;
using LyncPlugin.Core;
using LyncPlugin.Sip;

namespace LyncPlugin.Contacts
{
    /// <summary>
    /// Exposes the signed-in user's contact list with ids that stay stable per contact URI, and
    /// raises events as contacts are added, changed or removed.
    /// </summary>
    public class ContactsModule : Module
    {
        /// <summary>
        /// Tag passed to every Logger call in this class.
        /// </summary>
        private static readonly string LOGGER_TAG;

        /// <summary>
        /// Set to true in LoadContacts' finally block once the group handlers are attached.
        /// Sign-out and dispose clear it, and it gates both the reset event and Unsubscribe, so a
        /// later load attaches the handlers again.
        /// </summary>
        private bool subscriptionEnabled;
        /// <summary>
        /// Null until the first search; LoadSearchProviders fills it, and it is reused until
        /// sign-out sets it back to null.
        /// </summary>
        private IList<SearchProviders> activeSearchProviders;

        /// <summary>
        /// Shared by both caches, so a contact found by search and the same contact in the list get
        /// the same id.
        /// </summary>
        private readonly LyncContactCache.IdsCache m_contactsIdsCache;
        /// <summary>
        /// Holds the contact list as loaded and then kept up by events; GetContact reads only from
        /// this cache.
        /// </summary>
        private readonly LyncContactCache globalCache;
        /// <summary>
        /// Holds only the results of the latest search; each search and each load empties it.
        /// </summary>
        private readonly LyncContactCache searchCache;
        
        static ContactsModule()
        {
            LOGGER_TAG = "Lync.Contacts";
            // The same set is requested in GetContactInformation and used to filter change
            // notifications, so an entry added here is both fetched and watched.
            ContactInformationTypes = new List<ContactInformationType>
            {
                ContactInformationType.DisplayName,
                ContactInformationType.FirstName,
                ContactInformationType.LastName,
                ContactInformationType.Photo,
                ContactInformationType.ContactEndpoints
            };
            // Endpoint types missing from this map are skipped, so a contact whose only numbers
            // are of other types is not reported.
            AcceptableEndpointsMap = new Dictionary<ContactEndpointType, LyncContact.PhoneNumberType>
            {
                {
                    ContactEndpointType.HomePhone,
                    LyncContact.PhoneNumberType.Fixed
                },
                {
                    ContactEndpointType.MobilePhone,
                    LyncContact.PhoneNumberType.Mobile
                },
                {
                    ContactEndpointType.WorkPhone,
                    LyncContact.PhoneNumberType.Fixed
                },
                {
                    ContactEndpointType.OtherPhone,
                    LyncContact.PhoneNumberType.Other
                }
            };
        }

        /// <summary>
        /// One IdsCache is created here and given to both caches, so ids match between list and
        /// search results.
        /// </summary>
        public ContactsModule(LyncInstance core)
            : base(core)
        {
            m_contactsIdsCache = new LyncContactCache.IdsCache();
            globalCache = new LyncContactCache(m_contactsIdsCache);
            searchCache = new LyncContactCache(m_contactsIdsCache);
            SipUriParser.RegisterSipUri();
        }

        /// <summary>
        /// Picks the cache and the work done in ProcessLyncContact: SEARCH uses searchCache and the
        /// others use globalCache; DELETE returns before any endpoint is read.
        /// </summary>
        private enum ContactOp
        {
            LOAD,
            ADD,
            UPDATE,
            DELETE,
            SEARCH
        }

        public delegate void ContactListReset();

        /// <summary>
        /// Raised on sign-out, on dispose while subscribed, and on every group removal; listeners
        /// should drop ids they hold and reload.
        /// </summary>
        public event ContactListReset ContactListReseted;

        public delegate void ContactAdd(uint contactId);

        /// <summary>
        /// Raised for an ADD of a contact not yet in globalCache and for an UPDATE of an unknown
        /// contact, never during LOAD.
        /// </summary>
        public event ContactAdd ContactAdded;

        public delegate void ContactUpdate(uint contactId);

        /// <summary>
        /// Raised only by UPDATE when the contact already had an entry in globalCache.
        /// </summary>
        public event ContactUpdate ContactUpdated;

        public delegate void ContactDelete(uint contactId);

        /// <summary>
        /// Raised only when a DELETE actually removes an entry from globalCache.
        /// </summary>
        public event ContactDelete ContactDeleted;

        /// <summary>
        /// Also read by ContactChanged, which turns into a no-op once this is set.
        /// </summary>
        private bool disposedValue = false;

        protected override void Dispose(bool disposing)
        {
            // Subscribers get ContactListReseted before handlers are detached, and only when a
            // subscription was made.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (subscriptionEnabled)
                    {
                        subscriptionEnabled = false;
                        globalCache.Reset();
                        searchCache.Reset();
                        m_contactsIdsCache.Clear();
                        if (ContactListReseted != null)
                            ContactListReseted();
                        Unsubscribe();
                    }
                }
                disposedValue = true;
            }
            // The base class is disposed on every call, including repeated ones, while the block
            // above runs only once.
            base.Dispose(disposing);
        }

        protected override void LyncRegistrationChanged(bool registered)
        {
            // After sign-out the ids restart from 1, so listeners must drop ids they hold; the
            // reset event tells them to.
            if (!registered && subscriptionEnabled)
            {
                subscriptionEnabled = false;
                // Cleared so the next search reloads providers for the new sign-in, which may
                // differ between intranet and outside.
                activeSearchProviders = null;
                m_contactsIdsCache.Clear();
                globalCache.Reset();
                searchCache.Reset();
                if (ContactListReseted != null)
                    ContactListReseted();
                Unsubscribe();
            }
        }

        /// <summary>
        /// Detaches only the group-level and manager-level handlers, and only from groups present
        /// now; each contact keeps its ContactChanged handler. With no client running, it logs and
        /// detaches nothing.
        /// </summary>
        private void Unsubscribe()
        {
            Logger.Debug(LOGGER_TAG, "Unsubscribing");
            var lyncClient = GetLyncClient();
            if (lyncClient == null)
            {
                Logger.Debug(LOGGER_TAG, "Client not running");
                return;
            }
            foreach (var @group in lyncClient.ContactManager.Groups)
            {
                @group.ContactAdded -= GroupContactAdded;
                @group.ContactRemoved -= GroupContactRemoved;
            }
            lyncClient.ContactManager.GroupAdded -= GroupAdded;
            lyncClient.ContactManager.GroupRemoved -= GroupRemoved;
        }

        /// <summary>
        /// Returns null for any id not in globalCache, including ids of search-only results and ids
        /// handed out before a reset.
        /// </summary>
        public LyncContact GetContact(uint id)
        {
            return globalCache.GetContact(id);
        }

        /// <summary>
        /// Returns an empty list when the client is missing, not signed in, or has no contact
        /// manager. Otherwise it rebuilds globalCache from all groups and returns a copy. The
        /// finally block also runs on the early returns inside the try, so group events can be
        /// subscribed while the client is not signed in.
        /// </summary>
        public List<LyncContact> LoadContacts()
        {
            Logger.Info(LOGGER_TAG, "Loading contact list");
            var lyncClient = GetLyncClient();
            if (lyncClient == null)
            {
                Logger.Error(LOGGER_TAG, "Cannot load contacts since client not running");
                return new List<LyncContact>();
            }
            try
            {
                if (lyncClient.State != ClientState.SignedIn)
                {
                    Logger.Error(LOGGER_TAG, "Cannot load contacts since client not registered");
                    return new List<LyncContact>();
                }
                var contactManager = lyncClient.ContactManager;
                if (contactManager == null)
                {
                    Logger.Error(LOGGER_TAG, "Cannot load contacts since contact manager is not available");
                    return new List<LyncContact>();
                }
                // Both caches are emptied but the ids are kept, so a contact that is loaded again
                // keeps its id.
                globalCache.Reset();
                searchCache.Reset();
                var loadedContacts = new List<Contact>();
                // The same contact can appear in several groups, so loadedContacts may hold
                // duplicates; LOAD stores only the first copy, because later copies find an
                // existing id.
                foreach (var grp in contactManager.Groups)
                {
                    var grpType = grp.Type;
                    if (grpType == GroupType.DistributionGroup)
                    {
                        var distributionGroup = (DistributionGroup)grp;
                        // The callback is empty because EndGetAllMembers is called at once and
                        // blocks until the members arrive.
                        var membersResult = distributionGroup.BeginGetAllMembers(delegate
                        {
                        }, null);
                        try
                        {
                            foreach (Contact contact in distributionGroup.EndGetAllMembers(membersResult))
                            {
                                loadedContacts.Add(contact);
                                // Removing before adding keeps one ContactChanged handler per
                                // contact when it appears in several groups or is loaded again.
                                contact.ContactInformationChanged -= ContactChanged;
                                contact.ContactInformationChanged += ContactChanged;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(LOGGER_TAG, "Lync client exception on EndGetAllMembers " + ex.Message);
                        }
                        // A distribution group is not read as a ContactCollection; its members
                        // come only from the branch above.
                        continue;
                    }
                    // A failing group is logged and skipped, so one bad group does not stop the
                    // others from loading.
                    try
                    {
                        // The cast is inside the try, so a group that cannot be read as a
                        // ContactCollection is logged and skipped.
                        foreach (Contact contact2 in (ContactCollection)grp)
                        {
                            loadedContacts.Add(contact2);
                            contact2.ContactInformationChanged -= ContactChanged;
                            contact2.ContactInformationChanged += ContactChanged;
                        }
                    }
                    catch (Exception ex2)
                    {
                        Logger.Error(LOGGER_TAG, "Error: " + ex2.Message);
                    }
                }
                Logger.Debug(LOGGER_TAG, "Loaded " + loadedContacts.Count + " contacts");
                // LOAD raises no events; callers get the contacts from the returned list.
                ProcessLyncContacts(loadedContacts, ContactOp.LOAD);
                Logger.Debug(LOGGER_TAG, "Processed " + globalCache.Count() + " contacts");
                return globalCache.ListContacts();
            }
            finally
            {
                // Without a contact manager there is nothing to subscribe to yet; the next load does it.
                if (!subscriptionEnabled && lyncClient.ContactManager != null)
                {
                    Logger.Debug(LOGGER_TAG, "Subscribing contact events...");
                    // Only groups that exist now get handlers here; groups created later get them
                    // in GroupAdded.
                    foreach (var group in lyncClient.ContactManager.Groups)
                    {
                        Logger.Debug(LOGGER_TAG, "Subscribing events for group: '" + group.Name + "' (" + group.Type + ")");
                        group.ContactAdded += GroupContactAdded;
                        group.ContactRemoved += GroupContactRemoved;
                    }
                    Logger.Debug(LOGGER_TAG, "Subscribing GroupAdded/GroupRemoved events...");
                    lyncClient.ContactManager.GroupAdded += GroupAdded;
                    lyncClient.ContactManager.GroupRemoved += GroupRemoved;
                    subscriptionEnabled = true;
                }
            }
        }

        /// <summary>
        /// Passes the same numberMatch to every contact, so each one is judged on its own against
        /// the same term.
        /// </summary>
        private void ProcessLyncContacts(IEnumerable<Contact> contacts, ContactOp op, string numberMatch = null)
        {
            foreach (var contact in contacts)
            {
                ProcessLyncContact(contact, op, numberMatch);
            }
        }

        /// <summary>
        /// Reads the contact's details and looks up its id in the cache chosen by op. For DELETE it
        /// removes the entry; otherwise it builds a LyncContact from the accepted phone endpoints,
        /// applies the number match for SEARCH, and saves or skips it according to op.
        /// </summary>
        private void ProcessLyncContact(Contact contact, ContactOp op, string numberMatch = null)
        {
            var cache = op == ContactOp.SEARCH ? searchCache : globalCache;
            IDictionary<ContactInformationType, object> contactInfo;
            try
            {
                // If the details cannot be read, the contact is skipped with no event, so an
                // UPDATE that fails leaves the old cached entry in place.
                contactInfo = contact.GetContactInformation(ContactInformationTypes);
            }
            catch (Exception ex)
            {
                Logger.Error(LOGGER_TAG, "Ignoring contact due to " + ex.Message);
                return;
            }
            if (contactInfo == null)
            {
                Logger.Error(LOGGER_TAG, "Ignoring contact due to missing details");
                return;
            }
            Logger.Debug(LOGGER_TAG, "Processing: \"" + contactInfo[ContactInformationType.DisplayName] + "\" <" + contact.Uri + ">");
            // Returns 0 when this cache has no entry, even though an id is now reserved for the
            // URI in the shared ids cache.
            var contactId = cache.FindContactId(contact.Uri);
            if (op == ContactOp.DELETE)
            {
                if (contactId != LyncContact.INVALID_ID)
                {
                    Logger.Debug(LOGGER_TAG, "Unreferencing: " + contactId);
                    var deleted = cache.DeleteContact(contactId, contact.Uri);
                    if (deleted)
                    {
                        Logger.Debug(LOGGER_TAG, "Deleting: " + contactId);
                        if (ContactDeleted != null)
                            ContactDeleted(contactId);
                        return;
                    }
                    // Deleting failed, so the change handler removed by GroupContactRemoved is
                    // added back to keep the contact up to date.
                    contact.ContactInformationChanged += ContactChanged;
                }
                return;
            }
            // The new object carries the found id, or 0 when the cache has no entry; SaveContact
            // later sets the real id.
            var processedContact = new LyncContact(contactId);
            // True when there is no number to match, so every contact with a usable endpoint
            // passes.
            var findNumberMatch = string.IsNullOrEmpty(numberMatch);
            // The endpoints value is cast to List<object>, and each element is cast to
            // ContactEndpoint by the foreach.
            foreach (ContactEndpoint item in (List<object>)contactInfo[ContactInformationType.ContactEndpoints])
            {
                LyncContact.PhoneNumberType type;
                if (!AcceptableEndpointsMap.TryGetValue(item.Type, out type))
                {
                    Logger.Trace(LOGGER_TAG, "Skipping '" + item.Type + "' endpoint: " + item.Uri + " (type not acceptable)");
                    continue;
                }
                var phoneNumber = PhoneNumber.GetPhoneNumber(item.Uri);
                if (!PhoneNumber.IsValidPhoneNumber(phoneNumber))
                {
                    Logger.Trace(LOGGER_TAG, "Skipping '" + item.Type + "' endpoint: " + item.Uri + " (not a phone number)");
                    continue;
                }
                Logger.Trace(LOGGER_TAG, "Processing '" + op + "' over endpoint: " + item.Uri + " ('" + item.Type + "')");
                processedContact.Endpoints.Add(new LyncContact.Endpoint(phoneNumber, type));
                // Once a match is found, or when there is no term, the remaining endpoints are
                // still collected but no longer compared.
                if (findNumberMatch)
                {
                    continue;
                }
                // A term under 5 digits must equal the number exactly; a longer one matches on the
                // suffix either way, e.g. "5551234" matches "+15555551234".
                if (numberMatch.Length < 5)
                {
                    // Ordinal equality, so the term "123" matches only the number "123" and not
                    // "5123".
                    if (string.Compare(numberMatch, phoneNumber, StringComparison.Ordinal) == 0)
                    {
                        findNumberMatch = true;
                    }
                }
                else if (phoneNumber.Length >= numberMatch.Length)
                {
                    // This EndsWith overload compares by the current culture, unlike the ordinal
                    // compare used for short terms.
                    if (phoneNumber.EndsWith(numberMatch))
                    {
                        findNumberMatch = true;
                    }
                }
                else if (numberMatch.EndsWith(phoneNumber))
                {
                    // The reverse case, where the stored number is shorter: for example, the term
                    // "+15555551234" matches the stored number "5551234".
                    findNumberMatch = true;
                }
            }
            // A forced match that found no number drops the contact even if it has endpoints.
            if (!findNumberMatch && op == ContactOp.SEARCH)
            {
                Logger.Debug(LOGGER_TAG, "No endpoints matched search term");
            }
            else if (!processedContact.Endpoints.Any())
            {
                // Such a contact is not stored. For UPDATE, an entry saved earlier keeps its old
                // data and no event is raised, even if the contact no longer has any usable
                // number.
                Logger.Debug(LOGGER_TAG, "Processed contact has no supported endpoints");
            }
            else
            {
                processedContact.DisplayName = contactInfo[ContactInformationType.DisplayName] as string;
                processedContact.FirstName = contactInfo[ContactInformationType.FirstName] as string;
                processedContact.LastName = contactInfo[ContactInformationType.LastName] as string;
                Stream stream = null;
                try
                {
                    // The client's stream object itself is kept on the contact.
                    stream = contactInfo[ContactInformationType.Photo] as Stream;
                    if (stream == null)
                    {
                        Logger.Trace(LOGGER_TAG, "Contact Photo stream is Null.");
                    }
                }
                catch (Exception ex2)
                {
                    Logger.Warn(LOGGER_TAG, "Contact Photo not available: " + ex2.Message);
                }
                if (stream != null)
                {
                    processedContact.PhotoStream = stream;
                }
                // LOAD and ADD keep an existing entry as it is; UPDATE always overwrites it and
                // raises ContactAdded when it was not known.
                switch (op)
                {
                    case ContactOp.LOAD:
                        if (contactId == LyncContact.INVALID_ID)
                        {
                            // A nonzero id here means an earlier group in the same load already
                            // stored this contact, so the first copy is kept.
                            contactId = cache.SaveContact(processedContact, contact.Uri);
                            Logger.Debug(LOGGER_TAG, "Loading: " + processedContact);
                        }
                        break;
                    case ContactOp.ADD:
                        if (contactId == LyncContact.INVALID_ID)
                        {
                            contactId = cache.SaveContact(processedContact, contact.Uri);
                            Logger.Debug(LOGGER_TAG, "Adding: " + processedContact);
                            if (ContactAdded != null)
                                ContactAdded(contactId);
                        }
                        else
                        {
                            Logger.Debug(LOGGER_TAG, "Referencing: " + processedContact);
                        }
                        break;
                    case ContactOp.UPDATE:
                        bool isNewContact = contactId == LyncContact.INVALID_ID;
                        // SaveContact replaces the whole entry, so fields that became empty
                        // replace the old values.
                        contactId = cache.SaveContact(processedContact, contact.Uri);
                        if (isNewContact)
                        {
                            Logger.Debug(LOGGER_TAG, "Adding unknown contact: " + processedContact);
                            if (ContactAdded != null)
                                ContactAdded(contactId);
                        }
                        else
                        {
                            Logger.Debug(LOGGER_TAG, "Updating: " + processedContact);
                            if (ContactUpdated != null)
                                ContactUpdated(contactId);
                        }
                        break;
                    case ContactOp.SEARCH:
                        // Search results are cached apart from the list but get the same ids
                        // through the shared ids cache.
                        processedContact.Id = cache.SaveContact(processedContact, contact.Uri);
                        Logger.Debug(LOGGER_TAG, "Found: " + processedContact);
                        break;
                    default:
                        // Thrown only for a value outside the five enum members.
                        throw new ArgumentOutOfRangeException("op", op, null);
                    // Never reached, because DELETE returns earlier.
                    case ContactOp.DELETE:
                        break;
                }
            }
        }

        /// <summary>
        /// Only attaches the group handlers; the group's current members are neither loaded nor
        /// given ContactChanged here, and they reach the cache only through GroupContactAdded or a
        /// later load.
        /// </summary>
        private void GroupAdded(object sender, GroupCollectionChangedEventArgs e)
        {
            if (e.Group == null)
            {
                return;
            }
            e.Group.ContactAdded += GroupContactAdded;
            e.Group.ContactRemoved += GroupContactRemoved;
        }

        /// <summary>
        /// Listeners are told to reset before the group is inspected, even when the event has no
        /// group.
        /// </summary>
        private void GroupRemoved(object sender, GroupCollectionChangedEventArgs e)
        {
            if (ContactListReseted != null)
                ContactListReseted();
            if (e.Group == null)
            {
                return;
            }
            // No contact is removed from globalCache here; the reset event leaves reloading to the
            // listeners.
            e.Group.ContactAdded -= GroupContactAdded;
            e.Group.ContactRemoved -= GroupContactRemoved;
        }

        /// <summary>
        /// ADD raises ContactAdded only when the contact is not already in globalCache, so a
        /// contact added to a second group raises nothing.
        /// </summary>
        private void GroupContactAdded(object sender, GroupMemberChangedEventArgs e)
        {
            if (e.Contact == null)
            {
                return;
            }
            Logger.Debug(LOGGER_TAG, "Contact added: " + e.Contact.Uri);
            e.Contact.ContactInformationChanged -= ContactChanged;
            e.Contact.ContactInformationChanged += ContactChanged;
            ProcessLyncContact(e.Contact, ContactOp.ADD);
        }

        /// <summary>
        /// DELETE removes the contact from globalCache and raises ContactDeleted, even if the
        /// contact is still a member of another group.
        /// </summary>
        private void GroupContactRemoved(object sender, GroupMemberChangedEventArgs e)
        {
            if (e.Contact == null)
            {
                return;
            }
            Logger.Debug(LOGGER_TAG, "Contact deleted: " + e.Contact.Uri);
            e.Contact.ContactInformationChanged -= ContactChanged;
            ProcessLyncContact(e.Contact, ContactOp.DELETE);
        }

        /// <summary>
        /// Uses UPDATE, so a change to a contact missing from globalCache adds it and raises
        /// ContactAdded. The sender is cast to Contact.
        /// </summary>
        private void ContactChanged(object sender, ContactInformationChangedEventArgs e)
        {
            // The contacts' handlers stay attached after dispose; a disposed module ignores them.
            if (disposedValue)
            {
                return;
            }
            // Only changes to the requested information types cause work; presence and other
            // changes are ignored.
            var result = e.ChangedContactInformation.Intersect(ContactInformationTypes).ToList();
            if (result.Any())
            {
                Contact contact = (Contact)sender;
                Logger.Trace(LOGGER_TAG, "Contact updated: <" + contact.Uri + "> (" + string.Join(",", result) + ")");
                ProcessLyncContact(contact, ContactOp.UPDATE);
            }
        }

        public List<LyncContact> MatchContact(string number)
        {
            // A phone match asks for at most 2 results per provider and requires an endpoint to
            // match the number.
            return SearchContacts(number, 2u, SearchOptions.ContactsOnly, forceMatch: true);
        }

        /// <summary>
        /// Up to 50 results per provider with the default options, and no number match required, so
        /// any result with an accepted phone endpoint is kept.
        /// </summary>
        public List<LyncContact> SearchContacts(string query)
        {
            return SearchContacts(query, 50u, SearchOptions.Default);
        }

        /// <summary>
        /// Queries every active provider in turn, collects all results, processes them with SEARCH,
        /// and returns a copy of searchCache. If one provider fails, it is logged and the rest are
        /// still queried.
        /// </summary>
        private List<LyncContact> SearchContacts(string query, uint numResults, SearchOptions options, bool forceMatch = false)
        {
            // Results from an earlier search are dropped even when this search returns early.
            searchCache.Reset();
            var results = new List<Contact>();
            Logger.Debug(LOGGER_TAG, "Searching");
            var lyncClient = GetLyncClient();
            if (lyncClient == null)
            {
                Logger.Error(LOGGER_TAG, "Cannot search contacts since client not running");
                return new List<LyncContact>();
            }
            if (lyncClient.State != ClientState.SignedIn)
            {
                Logger.Error(LOGGER_TAG, "Cannot search contacts since client not registered");
                return new List<LyncContact>();
            }
            var contactManager = lyncClient.ContactManager;
            if (contactManager == null)
            {
                Logger.Error(LOGGER_TAG, "Cannot search contacts since contact manager is not available");
                return new List<LyncContact>();
            }
            // Providers are worked out once per sign-in, because the list is kept until sign-out
            // clears it.
            if (activeSearchProviders == null)
            {
                activeSearchProviders = LoadSearchProviders(lyncClient);
                Logger.Debug(LOGGER_TAG, "Loaded " + activeSearchProviders.Count + " search provider(s)...");
            }
            // Handed to BeginSearch as async state; the empty callback never reads it.
            object[] state = new object[] { contactManager, query };
            foreach (var provider in activeSearchProviders)
            {
                Logger.Trace(LOGGER_TAG, "Searching on: " + provider);
                try
                {
                    // AllFields sets all bits, so every field is searched. EndSearch blocks,
                    // so providers are queried one after another.
                    var res = contactManager.BeginSearch(query, provider, SearchFields.AllFields, options, numResults, delegate
                    {
                    }, state);
                    var search = contactManager.EndSearch(res);
                    Logger.Debug(LOGGER_TAG, "Results found on " + provider + ": " + search.Contacts.Count);
                    // Several providers can return the same contact. SEARCH saves by id, which
                    // comes from the URI, so the result list holds one entry per URI, and the copy
                    // processed last replaces the earlier ones.
                    results.AddRange(search.Contacts);
                }
                catch (Exception ex)
                {
                    Logger.Error(LOGGER_TAG, "Error: " + ex.Message);
                }
            }
            Logger.Debug(LOGGER_TAG, "Search return: " + results.Count);
            // With forceMatch the query becomes the number to match. For example,
            // MatchContact("5551234") keeps only contacts that have an endpoint ending in 5551234;
            // without it, null lets every contact with an accepted endpoint through.
            ProcessLyncContacts(results, ContactOp.SEARCH, forceMatch ? query : null);
            Logger.Debug(LOGGER_TAG, "Processed " + searchCache.Count() + " contacts");
            return searchCache.ListContacts();
        }

        /// <summary>
        /// The first three providers are added only when their status matches the expected value
        /// for the sign-in location; the last four are always added.
        /// </summary>
        private static List<SearchProviders> LoadSearchProviders(LyncClient lyncClient)
        {
            // The sign-in location decides which status counts as usable: SyncSucceeded on the
            // intranet, SyncSucceededForExternalOnly outside it.
            if (lyncClient.SignInConfiguration.SignedInFromIntranet)
            {
                var res = new List<SearchProviders>();
                if (lyncClient.ContactManager.GetSearchProviderStatus(SearchProviders.ExchangeService) == SearchProviderStatusType.SyncSucceeded)
                {
                    res.Add(SearchProviders.ExchangeService);
                }
                if (lyncClient.ContactManager.GetSearchProviderStatus(SearchProviders.Expert) == SearchProviderStatusType.SyncSucceeded)
                {
                    res.Add(SearchProviders.Expert);
                }
                if (lyncClient.ContactManager.GetSearchProviderStatus(SearchProviders.GlobalAddressList) == SearchProviderStatusType.SyncSucceeded)
                {
                    res.Add(SearchProviders.GlobalAddressList);
                }
                // These four are added whatever their status, so the list has between four and
                // seven providers, searched in the order added.
                res.Add(SearchProviders.Default);
                res.Add(SearchProviders.OtherContacts);
                res.Add(SearchProviders.PersonalContacts);
                res.Add(SearchProviders.WindowsAddressBook);
                return res;
            }
            else
            {
                var res = new List<SearchProviders>();
                if (lyncClient.ContactManager.GetSearchProviderStatus(SearchProviders.ExchangeService) == SearchProviderStatusType.SyncSucceededForExternalOnly)
                {
                    res.Add(SearchProviders.ExchangeService);
                }
                if (lyncClient.ContactManager.GetSearchProviderStatus(SearchProviders.Expert) == SearchProviderStatusType.SyncSucceededForExternalOnly)
                {
                    res.Add(SearchProviders.Expert);
                }
                if (lyncClient.ContactManager.GetSearchProviderStatus(SearchProviders.GlobalAddressList) == SearchProviderStatusType.SyncSucceededForExternalOnly)
                {
                    res.Add(SearchProviders.GlobalAddressList);
                }
                res.Add(SearchProviders.Default);
                res.Add(SearchProviders.OtherContacts);
                res.Add(SearchProviders.PersonalContacts);
                res.Add(SearchProviders.WindowsAddressBook);
                return res;
            }
        }

        private static readonly IReadOnlyList<ContactInformationType> ContactInformationTypes;

        /// <summary>
        /// HomePhone and WorkPhone both map to Fixed, so the stored type alone cannot tell them
        /// apart.
        /// </summary>
        private static readonly IReadOnlyDictionary<ContactEndpointType, LyncContact.PhoneNumberType> AcceptableEndpointsMap;
    }
}
