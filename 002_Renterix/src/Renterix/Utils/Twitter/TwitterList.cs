namespace Renterix.Utils.Twitter
{
    /// <summary>
    /// A Twitter list of the signed-in user.
    /// </summary>
    public class TwitterList
    {
        public TwitterList(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; private set; }

        public string Id { get; private set; }
    }
}
