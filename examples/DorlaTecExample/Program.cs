/*
 * A console walk through DorlaTec's TwitterClient, where every call takes the username and
 * password. It prints a timeline and a since-id count, lists followers and friends, follows one
 * account and unfollows another, then checks what a wrong password gives.
 */
using System;
using System.Collections.Generic;
using DorlaTec;

// Example of DorlaTec's TwitterClient (basic authentication): timeline, followers and friends
// over several pages, follow and unfollow, and the null a wrong password gives.
// Usage: DorlaTecExample.exe [username] [password]
class Program
{
    static void Main(string[] args)
    {
        // Without arguments, a built-in sample account and password are used.
        string user = args.Length > 0 ? args[0] : "alice";
        string password = args.Length > 1 ? args[1] : "alice-pw";
        var client = new TwitterClient();

        List<TwitterStatus> timeline = client.UserTimeline(user, password, 5, 0);
        foreach (TwitterStatus status in timeline)
            Console.WriteLine("Timeline {0} {1:yyyy-MM-dd HH:mm} {2}", status.Id, status.CreatedAt, status.Text);
        // The guard keeps an empty timeline from indexing at -1; the last status's Id goes in as
        // the fourth argument, with 0 as the third.
        if (timeline.Count > 0)
            Console.WriteLine("Since {0}: {1} newer", timeline[timeline.Count - 1].Id, client.UserTimeline(user, password, 0, (long)timeline[timeline.Count - 1].Id).Count);

        foreach (TwitterStatus status in client.Followers(user, password))
            Console.WriteLine("Follower @{0} ({1})", status.User.ScreenName, status.User.Id);
        foreach (TwitterStatus status in client.Friends(user, password))
            Console.WriteLine("Friend   @{0} ({1})", status.User.ScreenName, status.User.Id);

        client.AddFriend(user, password, "erin");
        client.RemoveFriend(user, password, "heidi");
        Console.WriteLine("Followed @erin, unfollowed @heidi: {0} friends now", client.Friends(user, password).Count);

        Console.WriteLine("Wrong password gives {0}", client.UserTimeline(user, "wrong", 5, 0) == null ? "null" : "a list");
    }
}
