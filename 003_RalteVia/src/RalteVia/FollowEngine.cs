/*
 * Runs a follow and unfollow pass over every stored account and reports progress as timestamped
 * log lines. RunEngine clears the log file, checks for updates, then hands each account to
 * HandleAccount, stopping between accounts when the background worker asks to cancel, and saves
 * settings at the end. HandleAccount builds a Twitter client for the account and fills missing IDs
 * on its stored lists through PopulateIds. It then loads friends, followers and exception list
 * members, decides who goes on the remove list and who gets followed, and fills screen names back
 * through PopulateScreenNames. The _twitter field holds the current account's client and is
 * replaced for each account, and test mode makes every decision and log line but skips the remove
 * and follow calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Renterix.Utils;
using Renterix.Utils.Klout;
using Renterix.Utils.Twitter;

namespace RalteVia
{
    public class FollowEngine
    {
        /// <summary>
        /// Why a friend is put on the remove list, with NoRemove as the default and the value that
        /// keeps the friend. FollowException is checked first, NotFollowing only if that didn't
        /// match, and LowKlout only if the friend still has NoRemove.
        /// </summary>
        private enum RemoveReason
        {
            NoRemove = 0,
            NotFollowing,
            LowKlout,
            FollowException
        }

		/// <summary>
		/// Given to each new client as its RetryCount.
		/// </summary>
		private const int TwitterApiRetryCount = 24;
        /// <summary>
        /// When true, Remove and Follow calls are skipped, so remove-list entries stay in place and
        /// the per-run limits are never reached.
        /// </summary>
        private bool _testMode;
        private TwitterClient _twitter;
        /// <summary>
        /// May be null, so every cancellation check tests for null first; it is also handed to each
        /// client so the client can see cancellation too.
        /// </summary>
        private BackgroundWorker _worker;

        /// <summary>
        /// Raised by ReportLog with a timestamped line; with no subscriber, log lines are simply
        /// dropped.
        /// </summary>
        public event LogLineAvailableEventHandler LogLineAvailable;

        public FollowEngine(bool testMode, BackgroundWorker worker)
        {
            _testMode = testMode;
            _worker = worker;
        }

        /// <summary>
        /// Returns the update text from the update check, or null when none is reported. Failures
        /// inside one account are caught in HandleAccount, so the loop moves on to the next
        /// account; an exception from the update check or from Save is not caught here.
        /// </summary>
        public string RunEngine()
        {
            string updateAvailable = null;
            // Any exception from the delete is swallowed, so a locked or unreachable log path
            // doesn't stop the run.
            try
            {
                // clear log file
                System.IO.File.Delete(UserSettings.Settings.LogPath);
            }
            catch
            { }

            ReportLog("RalteVia Starting");

            // The returned text is logged with a marker and returned unchanged at the end of the
            // run.
            updateAvailable = RenterixWebServiceProxy.CheckForUpdates("Follower",UserSettings.Settings.InstanceId,
                UserSettings.Settings.VersionMajor, UserSettings.Settings.VersionMinor);
            if(updateAvailable!=null)
            {
                ReportLog("!!! Update available: " + updateAvailable);
            }

            if(_testMode)
            {
                ReportLog("Test mode - no changes will be made");
            }
            else
            {
                ReportLog("Live mode");
            }

            // Cancellation is checked after each account, so a cancel raised mid-account first
            // makes HandleAccount return early and then ends this loop; settings are saved either
            // way.
            foreach(UserAccount account in UserSettings.Settings.AccountDictionary.Values)
            {
                HandleAccount(account);

                if(_worker!=null && _worker.CancellationPending)
                {
                    ReportLog("Cancel requested, aborting");
                    break;
                }
            }

            // Saving also runs after a cancel, keeping the remove-list changes and IdsUpgraded
            // flags made so far.
            ReportLog("Saving...");
            UserSettings.Settings.Save();

            ReportLog("RalteVia Complete");

            return updateAvailable;
        }

        // this only populates IDs - it doesn't return anything
        private void PopulateIds(IEnumerable<IHasUsernameAndId> candidates, TwitterClient twitter)
        {
            // Fills Id on each candidate that has a username but no Id, asking Twitter in batches
            // of at most 100 names. Each pass copies the previous call's results onto matching
            // candidates, then gathers up to 100 names still without an Id that haven't been asked
            // for yet; the loop ends on a pass that gathers none. For 250 unresolved names that is
            // calls of 100, 100 and 50, then a fourth pass copies the last results and stops.
            if (candidates == null)
            { return; }

            if (twitter == null)
            { return; }

            // Holds only the most recent batch's results, so each batch's IDs must be copied on
            // the very next pass before the next call replaces them.
            Dictionary<string,string> idsByName = null;
            
            // Usernames already sent to Twitter; a name stays here even when no ID came back,
            // which is what stops the loop from asking for it again and again.
            StringCollection cachedNames = new StringCollection();
            List<string> gettingNames = new List<string>();

            while(true)
            {
                // build array of what we need to get
                foreach(IHasUsernameAndId candidate in candidates)
                {
                    if (!string.IsNullOrEmpty(candidate.Username))
                    {
                        String nameLower = candidate.Username.ToLowerInvariant();

                        // if we have the name already, copy it
                        if ((idsByName != null) && idsByName.ContainsKey(nameLower))
                        {
                            // The lookup uses the lowercased name, so the copy only happens when
                            // the returned dictionary has that lowercase key.
                            candidate.Id = idsByName[nameLower];
                        }

                        // try and load, unless we've already tried once
                        if ((string.IsNullOrEmpty(candidate.Id)) && (!cachedNames.Contains(candidate.Username)))
                        {
                            // Caps a batch at 100; extra names are picked up on later passes
                            // because they are neither resolved nor in cachedNames.
                            if (gettingNames.Count < 100)
                            {
                                gettingNames.Add(candidate.Username);
                            }
                        }
                    }
                }

                // nothing left to do?
                if (gettingNames.Count == 0)
                { break; }

                // A failed call that is ignored still falls through to marking the batch as tried,
                // so a 404 batch is not requested again.
                try
                {
                    // get IDs
                    idsByName = twitter.GetIdsForScreenNames(gettingNames);
                }
                catch (WebException ex)
                {
                    // take into account the users may have been deleted, suspended, etc.
                    // if that's the case twitter returns a 404 - ignore it

                    idsByName = null;

                    // A 404 for the batch is ignored and leaves those names without IDs; any other
                    // status, or an exception without an HTTP response, is rethrown with its
                    // original stack and ends HandleAccount for this account. The using block
                    // disposes the response in both cases.
                    using (HttpWebResponse webResponse = ex.Response as HttpWebResponse)
                    {
                        if (webResponse == null || webResponse.StatusCode != HttpStatusCode.NotFound)
                        { throw; }
                    }
                }

                // move names across to user list so we don't do it again
                foreach (String screenName in gettingNames)
                { cachedNames.Add(screenName); }
                
                // Emptied so the next pass starts a fresh batch; an empty batch after the scan is
                // the only exit from the loop.
                gettingNames.Clear();
            }
        }

        // this only populates screen names - it doesn't return anything
        private void PopulateScreenNames(IEnumerable<IHasUsernameAndId> candidates, TwitterClient twitter)
        {
            // Works like PopulateIds keyed the other way: fills Username on candidates that have
            // an Id but no name, in batches of at most 100 IDs, copying each batch's results on
            // the pass after the call. IDs are matched exactly, with no case folding, and an ID
            // that returns nothing is marked tried so it is asked for once only.
            if (candidates == null)
            { return; }

            if (twitter == null)
            { return; }

            // Like idsByName, only the last batch's results are kept, so copying must happen on
            // the following pass.
            Dictionary<string, string> namesById = null;

            StringCollection cachedIds = new StringCollection();
            List<string> gettingIds = new List<string>();

            while (true)
            {
                // build user string
                foreach (IHasUsernameAndId candidate in candidates)
                {
                    if (!string.IsNullOrEmpty(candidate.Id))
                    {
                        // if we have the name alreay, copy it
                        if ((namesById != null) && namesById.ContainsKey(candidate.Id))
                        {
                            candidate.Username = namesById[candidate.Id];
                        }

                        // try and load, unless we've already tried once
                        if ((string.IsNullOrEmpty(candidate.Username)) && (!cachedIds.Contains(candidate.Id)))
                        {
                            if (gettingIds.Count < 100)
                            {
                                gettingIds.Add(candidate.Id);
                            }
                        }
                    }
                }

                // nothing left to do
                if (gettingIds.Count == 0)
                { break; }

                try
                {
                    // get screen names
                    namesById = twitter.GetScreenNamesForIds(gettingIds);
                }
                catch (WebException ex)
                {
                    // users may have been deleted, suspended, etc. - ignore a 404

                    namesById = null;

                    // As in PopulateIds, only a 404 is ignored; other failures go back to the
                    // caller, which in HandleAccount catches and logs them.
                    using (HttpWebResponse webResponse = ex.Response as HttpWebResponse)
                    {
                        if (webResponse == null || webResponse.StatusCode != HttpStatusCode.NotFound)
                        { throw; }
                    }
                }

                // move IDs across so we don't do it again
                foreach (String id in gettingIds)
                { cachedIds.Add(id); }

                gettingIds.Clear();
            }
        }

        /// <summary>
        /// Runs the full pass for one account. An exception here is logged rather than passed to
        /// RunEngine; early returns on cancel or on a failed friend or follower load skip the
        /// screen-name step and leave IdsUpgraded unchanged.
        /// </summary>
        private void HandleAccount(UserAccount userAccount)
        {
            ReportLog("Processing " + userAccount.Username);

            try
            {
                // A new client for each account, built from the account's access token pair; the
                // field is replaced each time.
                _twitter = new TwitterClient(UserSettings.Settings.UserAgent,
                    "YOUR_CONSUMER_KEY",
                    "YOUR_CONSUMER_SECRET",
                    userAccount.AccessToken, 
                    userAccount.AccessTokenSecret);
                _twitter.Worker = _worker;
				_twitter.RetryCount = TwitterApiRetryCount;	
                // Relays the client's messages into this engine's log; a handler is attached to
                // each new client.
                _twitter.TwitterClientMessage += new EventHandler<TwitterClientMessageEventArgs>(_twitter_TwitterClientMessage);

                // update IDs on candidate lists and exception lists
                PopulateIds(userAccount.RemoveCandidates, _twitter);
                PopulateIds(userAccount.AutoFollowExceptions, _twitter);
                PopulateIds(userAccount.AutoRemoveExceptions, _twitter);

                // remove candidates without ids (can't remove them)
                List<RemoveCandidate> invalidCandidates = new List<RemoveCandidate>();
                // IDs must be filled first because every later match uses Id; entries still
                // without one after PopulateIds can't be matched or removed, so they are dropped.
                // They are collected first and removed after the scan rather than during it.
                foreach (RemoveCandidate candidate in userAccount.RemoveCandidates)
                {
                    if (string.IsNullOrEmpty(candidate.Id))
                    { invalidCandidates.Add(candidate); }
                }

                if (invalidCandidates.Count > 0)
                {
                    ReportLog("Removing " + invalidCandidates.Count + " remove candidates without IDs");
                    foreach (RemoveCandidate candidate in invalidCandidates)
                    {
                        userAccount.RemoveCandidates.Remove(candidate);
                    }
                }

                // remove exceptions without Ids
                List<AccountInfo> invalidExceptions = new List<AccountInfo>();
                foreach (AccountInfo exception in userAccount.AutoFollowExceptions)
                {
                    if (string.IsNullOrEmpty(exception.Id))
                    { invalidExceptions.Add(exception); }
                }

                if (invalidExceptions.Count > 0)
                {
                    ReportLog("Removing " + invalidExceptions.Count + " auto follow exceptions without IDs");
                    foreach (AccountInfo invalidException in invalidExceptions)
                    {
                        userAccount.AutoFollowExceptions.Remove(invalidException);
                    }
                }

                // remove exceptions without Ids
                invalidExceptions.Clear();
                // Reuses the same list after clearing it, this time for the auto remove
                // exceptions.
                foreach (AccountInfo exception in userAccount.AutoRemoveExceptions)
                {
                    if (string.IsNullOrEmpty(exception.Id))
                    { invalidExceptions.Add(exception); }
                }

                if (invalidExceptions.Count > 0)
                {
                    ReportLog("Removing " + invalidExceptions.Count + " auto remove exceptions without IDs");
                    foreach (AccountInfo invalidException in invalidExceptions)
                    {
                        userAccount.AutoRemoveExceptions.Remove(invalidException);
                    }
                }

                // get remove exceptions list
                StringCollection removeExceptions = new StringCollection();
                // Members of lists flagged as remove exceptions are merged, without duplicates,
                // into removeExceptions; the loading line is logged for every list, flagged or
                // not, and cancellation is checked after each list.
                foreach(ListInfo listInfo in userAccount.Lists)
                {
                    ReportLog("Loading list members for " + listInfo.ListName);
                    if (listInfo.ListIsRemoveException)
                    {
                        List<string> memberIDs = _twitter.ListMemberIds(listInfo.ListId);
                        foreach(string memberID in memberIDs)
                        {
                            if(!removeExceptions.Contains(memberID))
                            {
                                removeExceptions.Add(memberID);
                            }
                        }
                    }
                    if (_worker != null && _worker.CancellationPending)
                    {
                        ReportLog("Cancel requested, aborting");
                        return;
                    }
                }

                // get friends and followers lists
                ReportLog("Loading friends...");
                // A null list ends this account's run before the remove list is touched; both
                // lists load before any decision so every check below uses the same data.
                List<string> friends = _twitter.FriendsById(userAccount.Username);
                if (friends == null)
                {
                    ReportLog(userAccount.Username + " - failed to get friend list, aborting");
                    return;
                }

                ReportLog(userAccount.Username + " has " + friends.Count.ToString() + " friends");

                if (_worker != null && _worker.CancellationPending)
                {
                    ReportLog("Cancel requested, aborting");
                    return;
                }

                ReportLog("Loading followers...");
                List<string> followers = _twitter.FollowersById(userAccount.Username);
                if (followers == null)
                {
                    ReportLog(userAccount.Username + " - failed to get follower list, aborting");
                    return;
                }

                ReportLog(userAccount.Username + " has " + followers.Count.ToString() + " followers");

                if (_worker != null && _worker.CancellationPending)
                {
                    ReportLog("Cancel requested, aborting");
                    return;
                }

                // clean up remove list where there are any whitelist items left over
                foreach (AccountInfo exception in userAccount.AutoRemoveExceptions)
                {
                    // Drops entries left on the remove list from earlier runs for anyone now
                    // whitelisted, directly or through a flagged list, so they aren't removed
                    // below.
                    userAccount.RemoveUsernameFromRemoveList(exception.Id);
                }

                foreach (string id in removeExceptions)
                {
                    userAccount.RemoveUsernameFromRemoveList(id);
                }

                // check if we need to auto-remove
                if (userAccount.AutoRemove && (friends != null))
                {
                    // Each friend gets at most one reason; friends with no reason are taken off
                    // the remove list and the others are added to it. ID comparisons here ignore
                    // case.
                    ReportLog("Looking for friends to remove...");
                    foreach (string friendId in friends)
                    {
                        RemoveReason removeReason = RemoveReason.NoRemove;

                        if (_worker != null && _worker.CancellationPending)
                        {
                            ReportLog("Cancel requested, aborting");
                            return;
                        }

                        // see if this user is an exception
                        bool foundException = false;
                        // An ID in AutoRemoveExceptions or in removeExceptions skips the friend
                        // entirely; nothing is added to or taken from the remove list for them
                        // here.
                        foreach (AccountInfo exception in userAccount.AutoRemoveExceptions)
                        {
                            if (string.Compare(friendId, exception.Id, true) == 0)
                            {
                                foundException = true;
                                break;
                            }
                        }

                        // see if this user is a remove exception
                        foreach(string id in removeExceptions)
                        {
                            if (string.Compare(friendId, id, true) == 0)
                            {
                                foundException = true;
                                break;
                            }
                        }


                        if (!foundException)
                        {
                            // check if this user is on the follow exception list
                            foreach (AccountInfo followException in userAccount.AutoFollowExceptions)
                            {
                                if (string.Compare(friendId, followException.Id, true) == 0)
                                {
                                    removeReason = RemoveReason.FollowException;
                                    break;
                                }
                            }

                            // NotFollowing is assumed and cleared only when the friend is found
                            // among followers.
                            if (removeReason == RemoveReason.NoRemove)
                            {
                                // check if this user is in the followers list
                                removeReason = RemoveReason.NotFollowing;
                                if (followers != null)
                                {
                                    foreach (string id in followers)
                                    {
                                        if (string.Compare(friendId, id, true) == 0)
                                        {
                                            removeReason = RemoveReason.NoRemove;
                                            break;
                                        }
                                    }
                                }
                            }
                            // auto-remove based on klout threshold
                            if (removeReason == RemoveReason.NoRemove 
                                    && userAccount.UseKloutForRemove
                                    && UserSettings.Settings.EnableKlout)
                            {
                                // Klout is asked only for friends who passed every other check,
                                // with a 100 ms pause after each lookup spacing the requests.
                                KloutScore kloutScore = KloutApi.KloutForId(friendId, UserSettings.Settings.UserAgent);
                                Thread.Sleep(100);

                                // A negative score is not treated as low, so such a friend keeps
                                // NoRemove. With a threshold of 30, a score of 25 gives LowKlout,
                                // while scores of -1 or 30 do not.
                                if ((kloutScore.Klout < userAccount.KloutRemoveThreshold)
                                    && (kloutScore.Klout >= 0.0))
                                {
                                    removeReason = RemoveReason.LowKlout;
                                }
                            }

                            // we're done deciding on removal reason

                            if (removeReason == RemoveReason.NoRemove)
                            {
                                // Clears a friend who had a reason on an earlier run, for example
                                // one who now follows back.
                                userAccount.RemoveUsernameFromRemoveList(friendId);
                            }
                            else
                            {
                                switch (removeReason)
                                {
                                    case RemoveReason.NotFollowing:
                                        ReportLog(friendId + " is pending removal (Not following back)");
                                        break;

                                    case RemoveReason.LowKlout:
                                        ReportLog(friendId + " is pending removal (Klout too low)");
                                        break;

                                    case RemoveReason.FollowException:
                                        ReportLog(friendId + " is pending removal (On follow exception list)");
                                        break;
                                }
                                // Adding only records the friend; the actual removal happens from
                                // GetRemoveList below.
                                userAccount.AddUserNameToRemoveList(friendId);
                            }
                        }
                    }

                    int removedCount = 0;

                    int candidateCount;
                    // The returned list holds the IDs to remove now; candidateCount is only
                    // reported here, with a prompt to deal with those candidates in settings.
                    StringCollection removeList = userAccount.GetRemoveList(out candidateCount);

                    if(candidateCount>0)
                    {
                        ReportLog(String.Format("!!! {0:n0} remove candiates require authorization - run RalteVia Settings", candidateCount));
                    }

                    // now remove everyone who's in the final remove list
                    foreach (string idToRemove in removeList)
                    {
                        if (_worker != null && _worker.CancellationPending)
                        {
                            ReportLog("Cancel requested, aborting");
                            return;
                        }

                        ReportLog("Removing " + idToRemove);
                        // In test mode the loop only logs, so every listed ID is printed and none
                        // leaves the list.
                        if (!_testMode)
                        {
                            try
                            {
                                _twitter.Remove(idToRemove);
                            }
                            catch (Exception ex)
                            {
                                ReportLog(String.Format("Remove failed: {0}", ex));
                            }
                            // The entry is dropped and counted even when Remove threw, so a failed
                            // removal isn't retried next run unless the friend is listed again.
                            userAccount.RemoveUsernameFromRemoveList(idToRemove);
                            // The limit check follows the increment, so a RemoveLimit of 0 or 1
                            // both stop after one removal; with a limit of 5 the sixth ID waits
                            // for the next run.
                            ++removedCount;

                            // stop once we've removed the limit
                            if (removedCount >= userAccount.RemoveLimit)
                            {
                                ReportLog("Reached per-run remove limit for this account");
                                break;
                            }
                        }
                    }
                }

                // Counts follow calls attempted this run, failed ones included; it is never
                // incremented in test mode.
                int followedCount = 0;
                // check if we need to auto-follow
                if (userAccount.AutoFollow && (followers != null))
                {
                    // A follower is followed unless they are a follow exception, already a friend,
                    // or below the Klout follow threshold; the checks run in that order and Klout
                    // is looked up only when the first two pass.
                    ReportLog("Looking for followers to add...");
                    foreach (string followerId in followers)
                    {
                        if (_worker != null && _worker.CancellationPending)
                        {
                            ReportLog("Cancel requested, aborting");
                            return;
                        }

                        bool followException = false;
                        // see if this user is an exception
                        foreach (AccountInfo exception in userAccount.AutoFollowExceptions)
                        {
                            if (string.Compare(followerId, exception.Id, true) == 0)
                            {
                                ReportLog("Not Following " + followerId + " (Follow Exception)");
                                followException = true;
                                break;
                            }
                        }

                        // if we're not already following, check it
                        if (!followException && friends != null)
                        {
                            foreach (string id in friends)
                            {
                                if (string.Compare(id, followerId, true) == 0)
                                {
                                    followException = true;
                                    break;
                                }
                            }
                        }

                        // see if this user meets the klout cut-off (if enabled
                        if (!followException && userAccount.UseKloutForFollow && UserSettings.Settings.EnableKlout)
                        {
                            KloutScore kloutScore = KloutApi.KloutForId(followerId, UserSettings.Settings.UserAgent);
                            Thread.Sleep(100);

                            // Same rule as for removal: a negative score never blocks a follow;
                            // only a score from 0 up to just below the threshold does.
                            if ((kloutScore.Klout < userAccount.KloutFollowThreshold) && (kloutScore.Klout >= 0.0))
                            {
                                ReportLog("Not Following " + followerId + " (Klout too low)");
                                followException = true;
                            }
                        }

                        // no exception, so follow
                        if (!followException)
                        {
                            ReportLog("Following " + followerId);
                            if (!_testMode)
                            {
                                try
                                {
                                    _twitter.Follow(followerId);
                                }
                                catch (Exception ex)
                                {
                                    ReportLog(String.Format("Follow failed: {0}", ex));
                                }
                                // As with removals, a failed Follow still counts toward
                                // FollowLimit, and because the check follows the increment a limit
                                // of 0 still allows one follow.
                                ++followedCount;
                                // stop once we've followed the limit
                                if (followedCount >= userAccount.FollowLimit)
                                {
                                    ReportLog("Reached per-run follow limit for this account");
                                    break;
                                }
                            }
                        }
                    }

                    // check if we need to follow auto remove exceptions back
                    foreach (AccountInfo exception in userAccount.AutoRemoveExceptions)
                    {
                        // this only applies to ones who are not already following
                        bool foundFriend = false;

                        // Auto remove exceptions not found among friends are followed back; this
                        // runs only when AutoFollow is on, still runs after the follow limit was
                        // hit, and these follows don't count toward FollowLimit. friends is
                        // non-null here because a null list returned earlier.
                        foreach (string id in friends)
                        {
                            if (string.Compare(id, exception.Id, true) == 0)
                            {
                                foundFriend = true;
                                break;
                            }
                        }

                        // not a friend, so follow
                        if (!foundFriend)
                        {
                            ReportLog("Following " + exception.Id + " (Remove exception not already following)");
                            if (!_testMode)
                            {
                                try
                                {
                                    _twitter.Follow(exception.Id);
                                }
                                catch (Exception ex)
                                {
                                    ReportLog(String.Format("Follow failed: {0}", ex));
                                }
                            }
                        }
                    }
                }

                // A failure here is logged without failing the account, so IdsUpgraded is still
                // set and completion is still logged.
                try
                {
                    // update screen names on candidate lists
                    PopulateScreenNames(userAccount.RemoveCandidates, _twitter);
                }
                catch (Exception ex)
                {
                    ReportLog(String.Format("Failed to populate screen names: {0}", ex));
                }

                // mark this account as ugpraded so we don't bother doing it again
                userAccount.IdsUpgraded = true;

                ReportLog("Completed " + userAccount.Username);
            }
            catch(Exception e)
            {
                ReportLog(string.Format("Failed to process {0}: {1}", userAccount.Username, e));
            }
        }

        /// <summary>
        /// Forwards client messages to the log, where they get the same timestamp as engine
        /// messages.
        /// </summary>
        void _twitter_TwitterClientMessage(object sender, TwitterClientMessageEventArgs e)
        {
            ReportLog(e.Message);
        }

        /// <summary>
        /// Nothing is formatted unless someone has subscribed.
        /// </summary>
        private void ReportLog(string logLine)
        {
            if (LogLineAvailable != null)
            {
                // Year is padded to four digits and the other fields to two, so lines sort by time
                // as plain text; each field reads DateTime.Now separately.
                string line = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00} {6}",
                    DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                    DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second,
                    logLine);

                LogLineAvailable(this, new LogLineEventArgs(line));
            }
        }
    }
}
