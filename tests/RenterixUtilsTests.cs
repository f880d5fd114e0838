/*
 * Tests the shared Renterix.Utils parts directly: the OAuth header builder, then the Twitter
 * client's id paging, lookups, lists and follow writes against the StandIn server, its refusal
 * cases, the update check and the string encryption helper. Alice builds a client with the
 * account's token pair. The other facts change one constructor argument or attach a cancelled
 * worker to show which failures come back as WebException with an HTTP status and which as
 * TwitterClientException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using Renterix.Utils;
using Renterix.Utils.OAuth;
using Renterix.Utils.Twitter;
using Xunit;

namespace Tests
{
    [Collection("stand-in")]
    public class RenterixUtilsTests
    {
        private const string UserAgent = "Tests/1.00";

        public RenterixUtilsTests()
        {
            StandIn.Reset();
        }

        private static TwitterClient Alice()
        {
            return new TwitterClient(UserAgent, "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET", "1001-alicetoken", "alicesecret");
        }

        [Fact]
        public void OAuthSignatureMatchesTheRfc5849Example()
        {
            var builder = new OAuthBuilder("http://photos.example.net/photos", "GET");
            builder.AddParameter("file", "vacation.jpg");
            builder.AddParameter("size", "original");

            // A fixed nonce and timestamp are passed in place of generated ones, so the signature
            // is the same on every run and can be compared exactly.
            string header = builder.GetSignedHeader("dpf43f3p2l4k3l03", "kd94hf93k423kf44", "nnch734d00sl2jdk", "pfkkdhi9sl3r4s00", "Photos", "chapoH", "137131202");

            // The signature is percent-encoded inside the header, so '/' and '=' appear as %2F and
            // %3D.
            Assert.Contains("oauth_signature=\"MdpQcU8iPSUjWoN%2FUDMsK2sui9I%3D\"", header);
            Assert.StartsWith("OAuth realm=\"Photos\", ", header);
            // Only the two ordinary parameters are encoded here; none of the oauth_ fields are
            // included.
            Assert.Equal("file=vacation.jpg&size=original", builder.EncodeNonOAuthParameters());
        }

        [Fact]
        public void FriendAndFollowerIdsArePagedByCursor()
        {
            TwitterClient client = Alice();
            // The friend ids arrive in the server's order, which matches the screen-name order
            // checked in the DorlaTec friend fact.
            Assert.Equal(new[] { "1002", "1006", "1007", "1008", "1003" }, client.FriendsById("alice"));
            Assert.Equal(new[] { "1002", "1003", "1004", "1005" }, client.FollowersById("alice"));
        }

        [Fact]
        public void LookupGivesIdsAndNamesAndA404WhenNoneIsFound()
        {
            TwitterClient client = Alice();
            // The lookup is case-insensitive and its keys are lower-case ("Bob" gives the key
            // "bob"). A name that is not found is simply left out, which gives a count of 2.
            Dictionary<string, string> ids = client.GetIdsForScreenNames(new List<string> { "Bob", "nobody", "carol" });
            Assert.Equal("1002", ids["bob"]);
            Assert.Equal("1003", ids["carol"]);
            Assert.Equal(2, ids.Count);
            Assert.Equal("dave", client.GetScreenNamesForIds(new List<string> { "1004" })["1004"]);

            // If not one name resolves, the server's 404 reaches the caller as a WebException
            // instead of an empty dictionary.
            WebException ex = Assert.Throws<WebException>(() => client.GetIdsForScreenNames(new List<string> { "nobody" }));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
        }

        [Fact]
        public void ListsAndTheirMembers()
        {
            TwitterClient client = Alice();
            List<TwitterList> lists = client.Lists("alice");
            Assert.Equal(new[] { "family", "work" }, lists.ConvertAll(l => l.Name));
            Assert.Equal(new[] { "1002", "1004" }, client.ListMemberIds(lists[1].Id));
        }

        [Fact]
        public void FollowAndRemoveChangeTheFollows()
        {
            TwitterClient client = Alice();
            // Each write is checked by reading the friend ids again from the server.
            client.Follow("1004");
            Assert.Contains("1004", client.FriendsById("alice"));
            client.Remove("1002");
            Assert.DoesNotContain("1002", client.FriendsById("alice"));
        }

        [Fact]
        public void AWrongSecretIsRejected()
        {
            // A wrong consumer secret makes the signature fail on the server, which comes back as
            // a 401 WebException.
            var client = new TwitterClient(UserAgent, "YOUR_CONSUMER_KEY", "WRONG_SECRET", "1001-alicetoken", "alicesecret");
            WebException ex = Assert.Throws<WebException>(() => client.FriendsById("alice"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)ex.Response).StatusCode);
        }

        [Fact]
        public void ACancelledWorkerStopsTheCall()
        {
            var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += (s, e) => System.Threading.Thread.Sleep(2000);
            worker.RunWorkerAsync();
            // The cancel request is already pending when FollowersById starts, and the client
            // reports it as a TwitterClientException.
            worker.CancelAsync();
            TwitterClient client = Alice();
            client.Worker = worker;
            Assert.Throws<TwitterClientException>(() => client.FollowersById("alice"));
        }

        [Fact]
        public void CallsWithoutTokensAreRefused()
        {
            // This constructor takes no access token or secret, so a call that needs them is
            // refused with TwitterClientException.
            var client = new TwitterClient(UserAgent, "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET");
            Assert.Throws<TwitterClientException>(() => client.Follow("1002"));
        }

        [Fact]
        public void UpdateCheckReportsOnlyANewerVersion()
        {
            // With 0 as the third argument a download address comes back; with 1 the answer is
            // null, meaning no update.
            Assert.Equal("http://www.renterix.example/download/?product=Follower&version=1.00", RenterixWebServiceProxy.CheckForUpdates("Follower", "id", 0, 90));
            Assert.Null(RenterixWebServiceProxy.CheckForUpdates("Follower", "id", 1, 0));
        }

        [Fact]
        public void CryptoRoundTripNeedsTheSameProductName()
        {
            // A space and a non-ASCII letter are used to check that the text encoding survives the
            // round trip.
            string secret = RenterixCrypto.EncryptString("p@ss wörd", "Renterix Weather");
            Assert.Equal("p@ss wörd", RenterixCrypto.DecryptString(secret, "Renterix Weather"));
            // Decrypting under a different product name must fail rather than give back the text.
            Assert.ThrowsAny<Exception>(() => RenterixCrypto.DecryptString(secret, "RalteVia"));
            // A null input gives null instead of an exception.
            Assert.Null(RenterixCrypto.EncryptString(null, "x"));
        }
    }
}
