using System;
using System.Diagnostics.CodeAnalysis;

namespace Renterix.Utils.Twitter
{
    /// <summary>
    /// Encapsulates information on a status update.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1036:OverrideMethodsOnComparableTypes")]
    public class TwitterStatus : IComparable<TwitterStatus>
    {
        /// <summary>
        /// These fields are readonly and set only in the constructor, so a sorted list stays
        /// sorted. CreatedAt is the only sort key. DateTime comparison uses ticks and ignores Kind,
        /// so mixing UTC and local times misorders statuses.
        /// </summary>
        private readonly DateTime _createdAt;
        private readonly ulong _id;
        private readonly string _text;
        private readonly string _source;
        private readonly bool _truncated;
        private readonly ulong _inReplyToStatusId;
        private readonly ulong _inReplyToUserId;
        private readonly bool _favorited;

        private readonly TwitterUser _user;

        /// <summary>
        /// Creates a new instance of the <see cref="TwitterStatus"/> class.
        /// </summary>
        /// <param name="createdAt">The created at.</param>
        /// <param name="id">The id.</param>
        /// <param name="text">The text.</param>
        /// <param name="source">The source.</param>
        /// <param name="truncated">if set to <c>true</c> [truncated].</param>
        /// <param name="inReplyToStatusId">The in reply to status id.</param>
        /// <param name="inReplyToUserId">The in reply to user id.</param>
        /// <param name="favorited">if set to <c>true</c> [favorited].</param>
        /// <param name="user">The user.</param>
        public TwitterStatus(DateTime createdAt, ulong id, string text, string source, bool truncated, ulong inReplyToStatusId, ulong inReplyToUserId, bool favorited, TwitterUser user)
        {
            // No argument is checked. A null text, source or user is stored as given.
            _createdAt = createdAt;
            _id = id;
            _text = text;
            _source = source;
            _truncated = truncated;
            _inReplyToStatusId = inReplyToStatusId;
            _inReplyToUserId = inReplyToUserId;
            _favorited = favorited;

            _user = user;
        }

        /// <summary>
        /// Gets the created at time.
        /// </summary>
        public DateTime CreatedAt { get { return _createdAt; } }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public ulong Id { get { return _id; } }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text { get { return _text; } }

        /// <summary>
        /// Gets the source.
        /// </summary>
        public string Source { get { return _source; } }

        /// <summary>
        /// Gets a value indicating whether the text is truncated.
        /// </summary>
        public bool Truncated { get { return _truncated; } }

        /// <summary>
        /// Gets the in reply to status id.
        /// </summary>
        public ulong InReplyToStatusId { get { return _inReplyToStatusId; } }

        /// <summary>
        /// Gets the in reply to user id.
        /// </summary>
        public ulong InReplyToUserId { get { return _inReplyToUserId; } }

        /// <summary>
        /// Gets a value indicating whether this instance is favourited.
        /// </summary>
        public bool Favorited { get { return _favorited; } }

        /// <summary>
        /// Gets the user.
        /// </summary>
        public TwitterUser User { get { return _user; } }

        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared.
        /// The return value has the following meanings:
        /// Less than zero - This object is less than the other parameter.
        /// Zero - This object is equal to other.
        /// Greater than zero - This object is greater than other.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public int CompareTo(TwitterStatus other)
        {
            // Negated so the order is newest first. A status from 10:05 compared with one from
            // 10:00 gives -1, so List.Sort puts the 10:05 status ahead. Equal creation times give
            // 0 whatever the Ids are. Throws NullReferenceException when other is null.
            return -(CreatedAt.CompareTo(other.CreatedAt));
        }
    }
}
