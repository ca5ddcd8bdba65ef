namespace Briteria.BusinessLogic.Repositories
{
    using Briteria.UIEntities.Entities;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// This is a thin pass-through to RepoRRManager.RRMessaging. Every call is a server request,
    /// and results, including nulls, are returned unchanged.
    /// </summary>
    public class MessageRepository : IMessageRepository
    {
        /// <summary>
        /// Returns a list of messages
        /// </summary>
        /// <param name="fromDate">From Date</param>
        /// <param name="toDate">To Date</param>
        /// <param name="discPerPage">Number of messages in the RR response to return.</param>
        /// <param name="pageNumber">Page number to return</param>
        public async Task<List<rides.protocol.Discussion>> GetMailList (DateTime? fromDate, DateTime? toDate, int discPerPage, int pageNumber)
        {
            var messageList = await RepoRRManager.RRMessaging.GetDiscussionsList(rides.protocol.DiscussionType.Mail, fromDate, toDate, discPerPage, pageNumber);

            return messageList;
        }

        /// <summary>
        /// Returns a list of topics
        /// </summary>
        /// <param name="fromDate">From Date</param>
        /// <param name="toDate">To Date</param>
        /// <param name="discPerPage">Number of messages in the RR response to return.</param>
        /// <param name="pageNumber">Page number to return</param>
        public async Task<List<rides.protocol.Discussion>> GetTopicList(DateTime? fromDate, DateTime? toDate, int discPerPage, int pageNumber)
        {
            var messageList = await RepoRRManager.RRMessaging.GetDiscussionsList(rides.protocol.DiscussionType.Topic, fromDate, toDate, discPerPage, pageNumber);

            return messageList;
        }

        /// <summary>
        /// Returns the list of messages for the message or topic
        /// </summary>
        /// <param name="DiscussionId">Discussion Id of the message</param>
        public async Task<rides.protocol.Discussion> GetMessageDetails(int DiscussionId, bool unreadOnly)
        {
            var result = await RepoRRManager.RRMessaging.GetDiscussionsInfo(DiscussionId, unreadOnly);

            return result;
        }

        /// <summary>
        /// Gets the email count
        /// </summary>
        public async Task<int?> GetMailCount(bool unreadOnly)
        {
            int? emailCount = await RepoRRManager.RRMessaging.GetDiscussionsCounter(rides.protocol.DiscussionType.Mail, unreadOnly);

            return emailCount;
        }

        /// <summary>
        /// Gets the topics count
        /// </summary>
        public async Task<int?> GetTopicCount(bool unreadOnly)
        {
            int? topicsCount = await RepoRRManager.RRMessaging.GetDiscussionsCounter(rides.protocol.DiscussionType.Topic, unreadOnly);

            return topicsCount;
        }

        /// <summary>
        /// Sets a message to read
        /// </summary>
        /// <param name="messageId">Message Id</param>
        public async Task<bool> SetMessageRead(int messageId)
        {
            var respose = await RepoRRManager.RRMessaging.SetMessageRead(messageId);

            return respose;
        }

        /// <summary>
        /// The bool is whatever CreateMessage returns.
        /// </summary>
        public async Task<bool> AddMessage(int DiscussionId, string MessageText)
        {
            var respose = await RepoRRManager.RRMessaging.CreateMessage(DiscussionId, MessageText);

            return respose;
        }

        /// <summary>
        /// Receivers and groups are forwarded as given; the int? comes straight from
        /// CreateDiscussion.
        /// </summary>
        public async Task<int?> CreateDiscussion(string DiscussionObject, string MessageText, List<int> ReceiversId, List<int> GroupsId)
        {
            var respose = await RepoRRManager.RRMessaging.CreateDiscussion(DiscussionObject, MessageText, ReceiversId, GroupsId);

            return respose;
        }
    }
}
