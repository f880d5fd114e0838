using System;
using Renterix.Utils.Twitter;

// Example of Renterix.Utils' TwitterClient: signs in with xAuth, posts with and without a
// location, and lists friends and followers with their latest status.
// Usage: TwitterClientExample.exe [username] [password]
class Program
{
    static void Main(string[] args)
    {
        string username = args.Length > 0 ? args[0] : "alice";
        string password = args.Length > 1 ? args[1] : "alice-pw";
        var client = new TwitterClient("TwitterClientExample/1.00", "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET");

        string token, secret, screenName;
        client.GetXAuthToken(username, password, out token, out secret, out screenName);
        Console.WriteLine("Signed in as @{0} (token {1})", screenName, token);

        client.Post("Posted by the TwitterClient example");
        client.Post("Posted with a location", -71.13, 42.35);
        Console.WriteLine("Posted two statuses");

        foreach (TwitterStatus status in client.Friends())
            Console.WriteLine("Friend   @{0,-8} {1}", status.User.ScreenName, status.Text);
        foreach (TwitterStatus status in client.Followers())
            Console.WriteLine("Follower @{0,-8} {1}", status.User.ScreenName, status.Text);
    }
}
