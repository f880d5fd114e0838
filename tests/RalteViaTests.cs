/*
 * Drives RalteVia's FollowEngine end to end against the StandIn server and judges its decisions by
 * the log lines it raises and by the server state it leaves behind. The engine takes no account as
 * an argument; it works from the static UserSettings singleton. Each fact therefore builds one
 * account there, and the constructor clears the dictionary and switches Klout off so nothing leaks
 * from an earlier fact. Run subscribes to LogLineAvailable before RunEngine, so every line is
 * captured. The last fact round-trips the settings file through Save and Load.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RalteVia;
using Xunit;

namespace Tests
{
    [Collection("stand-in")]
    public class RalteViaTests
    {
        private readonly List<string> _log = new List<string>();

        public RalteViaTests()
        {
            StandIn.Reset();
            // UserSettings.Settings is static and is shared by every fact in the process, so
            // leftover accounts would be run as well.
            UserSettings.Settings.AccountDictionary.Clear();
            UserSettings.Settings.EnableKlout = false;
        }

        /// <summary>alice follows bob, frank, grace, heidi and carol; bob, carol, dave and erin follow her.</summary>
        private static UserAccount Alice()
        {
            // The save-and-load fact shows what the first eight arguments are: the name, the token
            // pair, the auto-follow and auto-remove switches, a seven-day removal delay, a follow
            // limit of 1 and a remove limit of 50. The follow limit of 1 is why the first fact
            // stops after one follow.
            var alice = new UserAccount("alice", "1001-alicetoken", "alicesecret", true, true, 7, 1, 50, false, false, false, 10.0, 10.0);
            UserSettings.Settings.AccountDictionary["alice"] = alice;
            return alice;
        }

        private string Run(bool testMode)
        {
            var engine = new FollowEngine(testMode, null);
            engine.LogLineAvailable += (sender, e) => _log.Add(e.LogLine);
            engine.RunEngine();
            return StandIn.State();
        }

        private static string Twitter(string state)
        {
            // Keeps only the part of the state before the "klout" key. If that key were missing,
            // IndexOf would return -1 and Substring would throw.
            return state.Substring(0, state.IndexOf("\"klout\"", StringComparison.Ordinal));
        }

        private bool LogHas(string text)
        {
            // A substring match is used so that any prefix the engine adds to a log line does not
            // break the check.
            return _log.Any(l => l.Contains(text));
        }

        [Fact]
        public void ARunFollowsBackQueuesAndRemovesWithExceptionsAndLists()
        {
            UserAccount alice = Alice();
            alice.AutoRemoveExceptions.Add(new AccountInfo("frank", null));
            alice.Lists.Add(new ListInfo("family", "501", true));
            // Both candidates were added eight days ago, past the seven-day delay, and are
            // authorized, so both are due in this run.
            alice.RemoveCandidates.Add(new RemoveCandidate(null, DateTime.Now.AddDays(-8), true, "1008"));
            alice.RemoveCandidates.Add(new RemoveCandidate(null, DateTime.Now.AddDays(-8), true, "1006"));

            string state = Run(false);

            // Followers 1004 and 1005 are not yet followed, but the limit of 1 lets only 1004
            // through before the limit message appears.
            Assert.True(LogHas("Following 1004"));
            Assert.True(LogHas("Reached per-run follow limit"));
            Assert.False(LogHas("Following 1005"));
            // 1008 is a friend who does not follow back and was already a due candidate, so it is
            // both queued and removed. 1006 and 1007 are spared by the exceptions set up above.
            Assert.True(LogHas("1008 is pending removal (Not following back)"));
            Assert.True(LogHas("Removing 1008"));
            Assert.False(LogHas("1006 is pending"));
            Assert.False(LogHas("1007 is pending"));
            // Follow pairs in the state: 1001 now follows 1004, no longer follows 1008, and still
            // follows 1006, because the remove exception outweighs its due candidate.
            Assert.Contains("[\n    \"1001\",\n    \"1004\"\n   ]", state);
            Assert.DoesNotContain("[\n    \"1001\",\n    \"1008\"\n   ]", state);
            Assert.Contains("[\n    \"1001\",\n    \"1006\"\n   ]", state);
            // Both due candidates are used up: 1008 by being removed and 1006 by being dropped as
            // an exception.
            Assert.Empty(alice.RemoveCandidates);
            // The exception added by name alone now carries the looked-up id.
            Assert.Equal("1006", alice.AutoRemoveExceptions[0].Id);
            Assert.True(alice.IdsUpgraded);
        }

        [Fact]
        public void TestModeLogsTheSameDecisionsAndChangesNothing()
        {
            UserAccount alice = Alice();
            alice.RemoveCandidates.Add(new RemoveCandidate(null, DateTime.Now.AddDays(-8), true, "1008"));
            string before = StandIn.State();

            string after = Run(true);

            Assert.True(LogHas("Test mode - no changes will be made"));
            Assert.True(LogHas("Following 1004"));
            // Unlike the live run, test mode logs 1005 as well, so the per-run limit is not
            // reached when no follow is actually made.
            Assert.True(LogHas("Following 1005"));
            Assert.True(LogHas("Removing 1008"));
            // Only the part before the klout section is compared; the Twitter follows must be
            // exactly as they were.
            Assert.Equal(Twitter(before), Twitter(after));
        }

        [Fact]
        public void UnauthorizedOrNotYetDueCandidatesStay()
        {
            UserAccount alice = Alice();
            // Three cases against the seven-day delay: unauthorized but overdue (1008), authorized
            // but only two days old (1007), and authorized and nine days old (1006), which is the
            // only one due.
            alice.RemoveCandidates.Add(new RemoveCandidate("heidi", DateTime.Now.AddDays(-8), false, "1008"));
            alice.RemoveCandidates.Add(new RemoveCandidate("grace", DateTime.Now.AddDays(-2), true, "1007"));
            alice.RemoveCandidates.Add(new RemoveCandidate("frank", DateTime.Now.AddDays(-9), true, "1006"));

            int pending;
            StringCollection due = alice.GetRemoveList(out pending);
            Assert.Equal(new[] { "1006" }, due.Cast<string>());
            // Only the unauthorized overdue candidate is counted as pending; 1007 is not counted
            // because it is not yet due.
            Assert.Equal(1, pending);
            Assert.Equal("alice (1 unfollows require authorization)", alice.ToString());

            Run(false);
            Assert.True(LogHas("1 remove candiates require authorization"));
            // 1006 is removed and the other two stay. The ids are sorted because the order in the
            // list is not fixed.
            Assert.Equal(new[] { "1007", "1008" }, alice.RemoveCandidates.Select(c => c.Id).OrderBy(i => i));
        }

        [Fact]
        public void FollowExceptionsAreNotFollowedAndAreQueuedForRemoval()
        {
            UserAccount alice = Alice();
            // A limit of 10 lets every follower who is not followed back be considered.
            alice.FollowLimit = 10;
            // Each name is resolved to an id: 1004 must not be followed, and 1002, who is already
            // a mutual follow, is queued for removal because of the exception.
            alice.AutoFollowExceptions.Add(new AccountInfo("dave", null));
            alice.AutoFollowExceptions.Add(new AccountInfo("bob", null));

            Run(false);

            Assert.True(LogHas("Not Following 1004 (Follow Exception)"));
            Assert.True(LogHas("Following 1005"));
            Assert.True(LogHas("1002 is pending removal (On follow exception list)"));
        }

        [Fact]
        public void KloutScoresBelowTheThresholdBlockFollowsAndQueueRemovals()
        {
            UserSettings.Settings.EnableKlout = true;
            UserAccount alice = Alice();
            alice.FollowLimit = 10;
            alice.UseKloutForFollow = alice.UseKloutForRemove = true;

            Run(false);

            Assert.True(LogHas("Not Following 1004 (Klout too low)"));
            Assert.True(LogHas("Following 1005"));
            // The server's scores must keep the mutual follows 1002 and 1003 at or above the
            // removal threshold, while 1004 falls below the follow threshold.
            Assert.False(LogHas("1002 is pending"));
            Assert.False(LogHas("1003 is pending"));
        }

        [Fact]
        public void ALookupThatFindsNoneDropsOnlyThoseNames()
        {
            UserAccount alice = Alice();
            // Each list holds one name. A lookup that matches nothing comes back from the server
            // as a 404 (see the RenterixUtils lookup fact); the run must drop that name, still
            // resolve the other list, and reach "Completed alice".
            alice.AutoRemoveExceptions.Add(new AccountInfo("nobody", null));
            alice.AutoFollowExceptions.Add(new AccountInfo("erin", null));

            Run(false);

            Assert.True(LogHas("Removing 1 auto remove exceptions without IDs"));
            Assert.Empty(alice.AutoRemoveExceptions);
            Assert.Equal("1005", alice.AutoFollowExceptions.Single().Id);
            Assert.True(LogHas("Completed alice"));
        }

        [Fact]
        public void ACancelledRunStopsAndStillSaves()
        {
            Alice();
            var worker = new System.ComponentModel.BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += (s, e) => System.Threading.Thread.Sleep(3000);
            worker.RunWorkerAsync();
            // CancelAsync is called straight after RunWorkerAsync, so CancellationPending is
            // already set when the engine starts and it aborts at its first check.
            worker.CancelAsync();
            var engine = new FollowEngine(false, worker);
            engine.LogLineAvailable += (sender, e) => _log.Add(e.LogLine);
            // The file is deleted so that finding it afterwards proves the engine saved even
            // though the run was aborted.
            System.IO.File.Delete(System.IO.Path.Combine(UserSettings.Settings.SettingsFolder, "Settings.xml"));

            engine.RunEngine();

            Assert.True(LogHas("Cancel requested, aborting"));
            Assert.False(LogHas("Completed alice"));
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(UserSettings.Settings.SettingsFolder, "Settings.xml")));
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            UserAccount alice = Alice();
            alice.KloutFollowThreshold = 12.5;
            alice.IdsUpgraded = true;
            alice.AutoFollowExceptions.Add(new AccountInfo("dave", "1004"));
            alice.AutoRemoveExceptions.Add(new AccountInfo("frank", null));
            alice.Lists.Add(new ListInfo("family", "501", true));
            DateTime added = new DateTime(2026, 12, 1, 10, 30, 0);
            alice.RemoveCandidates.Add(new RemoveCandidate("heidi", added, true, "1008"));
            UserSettings.Settings.EnableKlout = true;
            UserSettings.Settings.Save();

            UserSettings.Settings.Load();

            UserAccount loaded = UserSettings.Settings.AccountDictionary["alice"];
            Assert.NotSame(alice, loaded);
            Assert.True(UserSettings.Settings.EnableKlout);
            Assert.Equal(new object[] { "alice", "1001-alicetoken", "alicesecret", true, true, 7, 1, 50, true, 12.5 },
                new object[] { loaded.Username, loaded.AccessToken, loaded.AccessTokenSecret, loaded.AutoFollow, loaded.AutoRemove, loaded.RemoveAfterDays, loaded.FollowLimit, loaded.RemoveLimit, loaded.IdsUpgraded, loaded.KloutFollowThreshold });
            Assert.Equal("1004", loaded.AutoFollowExceptions.Single().Id);
            // A name-only exception must come back with a null id, not an empty one.
            Assert.Null(loaded.AutoRemoveExceptions.Single().Id);
            Assert.True(loaded.Lists.Single().ListIsRemoveException);
            RemoveCandidate candidate = loaded.RemoveCandidates.Single();
            // DateTime equality compares ticks only, so a change of Kind on load would pass, but
            // any shift in the time would not.
            Assert.Equal(new object[] { "heidi", "1008", added, true }, new object[] { candidate.Username, candidate.Id, candidate.Added, candidate.UserAuthorized });
        }
    }
}
