/*
 * Models one contact: its id, names, display name, optional photo stream and an ordered list of
 * typed phone endpoints. The first endpoint serves as the primary number, and ToString renders the
 * whole contact on one line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LyncPlugin.Contacts.Model
{
    public class LyncContact
    {

        public enum PhoneNumberType
        {
            Other, Fixed, Mobile
        }

        public class Endpoint
        {

            /// <summary>
            /// Pairs a number with its type; the setters are internal, so only this assembly can
            /// change them later.
            /// </summary>
            public Endpoint(string number, PhoneNumberType type)
            {
                Number = number;
                Type = type;
            }

            public String Number { internal set; get; }
            public PhoneNumberType Type { internal set; get; }

            public override string ToString()
            {
                return "{" + Type + ": '" + Number + "'}";
            }
        }

        /// <summary>
        /// Zero marks a contact that has no cache-assigned id; the parameterless constructor uses
        /// it.
        /// </summary>
        public const uint INVALID_ID = 0;

        public uint Id { set; get; }
        public String FirstName { set; get; }
        public String LastName { set; get; }
        public String DisplayName { set; get; }
        public Stream PhotoStream { set; get; }

        public string PhoneNumber
        {
            // Reads the first endpoint, so an empty list throws ArgumentOutOfRangeException.
            get { return Endpoints[0].Number; }
            // Inserts rather than replaces: setting "111" then "222" leaves two endpoints, with
            // "222" first.
            set { Endpoints.Insert(0, new Endpoint(value, PhoneNumberType.Other)); }
        }
        public List<Endpoint> Endpoints { private set; get; }

        public LyncContact() : this(INVALID_ID)
        { }

        public LyncContact(uint id)
        {
            Id = id;
            Endpoints = new List<Endpoint>(4);
        }

        /// <summary>
        /// Shallow copy: the new list holds the same Endpoint objects, and the same PhotoStream
        /// reference is reused.
        /// </summary>
        public LyncContact(LyncContact other) : this(other.Id)
        {
            FirstName = other.FirstName;
            LastName = other.LastName;
            DisplayName = other.DisplayName;
            PhotoStream = other.PhotoStream;
            Endpoints.AddRange(other.Endpoints);
        }

        public override string ToString()
        {
            // Endpoints are joined with their own ToString, e.g. [3] "Ann" <{Mobile:
            // '123'}>;hasPhoto=False (Ann Lee).
            return String.Format("[{0}] \"{1}\" <{2}>;hasPhoto={3} ({4} {5})",
                Id,
                DisplayName,
                String.Join(",", Endpoints),
                PhotoStream != null,
                FirstName, LastName
                );
        }
    }
}
