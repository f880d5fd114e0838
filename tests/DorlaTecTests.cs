using System;
using System.Collections.Generic;
using System.Linq;
using DorlaTec;
using Xunit;

namespace Tests
{
    [Collection("stand-in")]
    public class DorlaTecTests
    {
        private readonly TwitterClient _client = new TwitterClient();

        public DorlaTecTests()
        {
            // xUnit makes a new instance for each fact, so this reset runs before every test;
            // without it the follow changes made by AddAndRemoveFriendChangeTheFollows would alter
            // the friend order that other facts assert.
            StandIn.Reset();
        }

        [Fact]
        public void TimelineIsNewestFirstWithEachStatusDate()
        {
            List<TwitterStatus> timeline = _client.UserTimeline("alice", "alice-pw", 0, 0);
            Assert.Equal(new ulong[] { 9003, 9001 }, timeline.Select(s => s.Id));
            Assert.Equal("Sunny in Boston & warm", timeline[1].Text);
            // CreatedAt is turned back into UTC before the comparison, so the assertion holds
            // whatever the machine's time zone is.
            Assert.Equal(new DateTime(2026, 12, 3, 12, 30, 0), timeline[0].CreatedAt.ToUniversalTime());
            Assert.Equal(1001UL, timeline[0].User.Id);
            Assert.Equal("alice", timeline[0].User.ScreenName);
        }

        [Fact]
        public void FollowersAndFriendsAreReadOverAllPages()
        {
            List<TwitterStatus> followers = _client.Followers("alice", "alice-pw");
            Assert.Equal(new ulong[] { 1002, 1003, 1004, 1005 }, followers.Select(s => s.User.Id));
            Assert.Equal("Hello from Bob", followers[0].Text);
            Assert.Equal(9002UL, followers[0].Id);
            Assert.Equal(new[] { "bob", "frank", "grace", "heidi", "carol" }, _client.Friends("alice", "alice-pw").Select(s => s.User.ScreenName));
        }

        [Fact]
        public void AnEmptyReplyGivesAnEmptyList()
        {
            Assert.Empty(_client.Followers("dave", "dave-pw"));
        }

        [Fact]
        public void AWrongPasswordGivesNull()
        {
            Assert.Null(_client.UserTimeline("alice", "wrong", 5, 0));
        }

        [Fact]
        public void AddAndRemoveFriendChangeTheFollows()
        {
            _client.AddFriend("heidi", "heidi-pw", "alice");
            _client.RemoveFriend("alice", "alice-pw", "bob");
            // The raw state holds each follow as a pretty-printed pair, follower first, so this
            // substring shows that 1008 now follows 1001. The match depends on the server's exact
            // newline and indent format.
            Assert.Contains("\"1008\",\n    \"1001\"", StandIn.State());
            Assert.Equal(new[] { "frank", "grace", "heidi", "carol" }, _client.Friends("alice", "alice-pw").Select(s => s.User.ScreenName));
        }
    }
}
