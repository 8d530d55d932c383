/*
 * Checks the SIP helpers. PhoneNumber pulls a number out of a tel or SIP URI and tests whether
 * text is dialable. SipUriParser, once registered with System.Uri, splits, prints, compares and
 * parses SIP URIs. xUnit builds a new instance for every test, so the constructor registers the
 * parser before each test and RegisterSipUri must allow repeated calls.
 */
using System;
using System.Collections.Generic;
using LyncPlugin.Sip;
using Xunit;

namespace LyncPlugin.Tests
{
    public class SipTests
    {
        public SipTests()
        {
            SipUriParser.RegisterSipUri();
        }

        [Fact]
        public void GetPhoneNumberDecodesTheUserPart()
        {
            // A tel URI gives the text after the scheme. A SIP URI gives its decoded user part
            // with the parameters dropped, whether or not it looks like a number. Any other scheme
            // gives an empty string.
            Assert.Equal("+15551234", PhoneNumber.GetPhoneNumber("tel:+15551234"));
            Assert.Equal("+4412345", PhoneNumber.GetPhoneNumber("sip:%2B4412345@example.com;user=phone"));
            Assert.Equal("alice", PhoneNumber.GetPhoneNumber("sip:alice@example.com"));
            Assert.Equal("(555)1234", PhoneNumber.GetPhoneNumber("sip:(555)1234@example.com;transport=tcp"));
            Assert.Equal("", PhoneNumber.GetPhoneNumber("http://example.com/"));
        }

        [Fact]
        public void TheParserSplitsUserHostAndPortAndJoinsThemAgain()
        {
            var hostOnly = new Uri("sip:example.com:5070");
            Assert.Equal("", hostOnly.UserInfo);
            Assert.Equal("example.com", hostOnly.Host);
            Assert.Equal(5070, hostOnly.Port);
            Assert.Equal("+15551234", new Uri("tel:+15551234").UserInfo);

            // Printing the URI adds the default port 5060 after the host and keeps the parameters.
            Assert.Equal("sip:alice@example.com:5060;user=phone", new Uri("sip:alice@example.com;user=phone").ToString());
        }

        [Fact]
        public void IsValidPhoneNumberAcceptsDialableNumbersOnly()
        {
            // Digits with +, spaces, brackets, dashes, * and # pass; any letter, text of only
            // spaces, or null fails.
            Assert.True(PhoneNumber.IsValidPhoneNumber("+1 (555) 123-4567"));
            Assert.True(PhoneNumber.IsValidPhoneNumber("*123#"));
            Assert.False(PhoneNumber.IsValidPhoneNumber("alice"));
            Assert.False(PhoneNumber.IsValidPhoneNumber("555 alice"));
            Assert.False(PhoneNumber.IsValidPhoneNumber(" "));
            Assert.False(PhoneNumber.IsValidPhoneNumber(null));
        }

        [Fact]
        public void EqualsComparesDecodedUsersHostsHeadersAndParameters()
        {
            // Keys and user parts are compared after percent-decoding, including a doubly escaped
            // key. The user part is case-sensitive but the host is not, and sips differs from sip.
            // A parameter on only one side is ignored unless it is user, and differing headers
            // make the URIs unequal.
            Assert.True(SipUriParser.Equals(new Uri("sip:a@b.c;%75ser=phone"), new Uri("sip:a@b.c;user=phone")));
            Assert.True(SipUriParser.Equals(new Uri("sip:a@b.c;%2575ser=phone"), new Uri("sip:a@b.c;%75ser=phone")));
            Assert.True(SipUriParser.Equals(new Uri("sip:%61@B.C"), new Uri("sip:a@b.c")));
            Assert.True(SipUriParser.Equals(new Uri("sip:a@b.c;foo=1"), new Uri("sip:a@b.c")));
            Assert.False(SipUriParser.Equals(new Uri("sip:A@b.c"), new Uri("sip:a@b.c")));
            Assert.False(SipUriParser.Equals(new Uri("sips:a@b.c"), new Uri("sip:a@b.c")));
            Assert.False(SipUriParser.Equals(new Uri("sip:a@b.c;user=phone"), new Uri("sip:a@b.c")));
            Assert.False(SipUriParser.Equals(new Uri("sip:a@b.c;user=ip"), new Uri("sip:a@b.c;user=phone")));
            Assert.False(SipUriParser.Equals(new Uri("sip:a@b.c?subject=x"), new Uri("sip:a@b.c?subject=y")));
        }

        [Fact]
        public void ParseHeadersAndParametersSplitPairsWithDecodedKeys()
        {
            // Headers skip the leading '?' and split on '&', and lookups decode the key. Parameter
            // keys also ignore case, and an empty segment between semicolons is skipped.
            Dictionary<string, string> headers = SipUriParser.ParseHeaders("?subject=hi&priority=urgent");
            Assert.Equal("hi", headers["subject"]);
            Assert.Equal("urgent", headers["%70riority"]);
            Assert.Empty(SipUriParser.ParseHeaders(""));

            Dictionary<string, string> parameters = SipUriParser.ParseParameters(";user=phone;;transport=tcp");
            Assert.Equal(2, parameters.Count);
            Assert.Equal("phone", parameters["USER"]);
            Assert.Equal("tcp", parameters["transport"]);
            Assert.Throws<IndexOutOfRangeException>(() => SipUriParser.ParseParameters("lr"));
        }
    }
}
