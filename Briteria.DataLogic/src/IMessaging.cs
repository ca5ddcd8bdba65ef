using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using rides.protocol;

namespace Briteria.DataLogic
{
    /// <summary>
    /// Messaging calls to the server. Lists and counters come back null, and actions false, when no
    /// usable reply arrives.
    /// </summary>
    public interface IMessaging
    {
        Task<List<Discussion>> GetDiscussionsList(DiscussionType Type, DateTime? fromDate, DateTime? toDate, int discussionPerPage, int pageNumber);
        Task<Discussion> GetDiscussionsInfo(int DiscussionId, bool UnreadOnly);
        Task<bool> SetMessageRead(int MessageId);
        Task<int?> GetDiscussionsCounter(DiscussionType type, Boolean unread = false);
        Task<int?> GetMessageCounter(DiscussionType type, Boolean unread = false);
        Task<bool> CreateMessage(int DiscussionId, string Text);
        Task<int?> CreateDiscussion(string DiscussionObject, string MessageText, List<int> ReceiversId, List<int> GroupsId);
    }
}
