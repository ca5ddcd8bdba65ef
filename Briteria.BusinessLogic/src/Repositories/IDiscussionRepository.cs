/*
 * Declares IMessageRepository, an async contract for mail and topic discussions: paged listing
 * between optional dates, read or unread counts, one discussion's details, marking a message read,
 * replying and creating a discussion. The counts and the creation result are nullable ints, so an
 * implementation can return no value.
 */
using rides.protocol;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IMessageRepository
    {
        Task<List<Discussion>> GetMailList(DateTime? fromDate, DateTime? toDate, int discussPerPage, int pageNumber);

        Task<Discussion> GetMessageDetails(int DiscussionId, bool unreadOnly);
        Task<List<Discussion>> GetTopicList(DateTime? fromDate, DateTime? toDate, int discussPerPage, int pageNumber);

        Task<int?> GetMailCount(bool unreadOnly);
        Task<int?> GetTopicCount(bool unreadOnly);
        Task<bool> SetMessageRead(int messageId);

        Task<bool> AddMessage(int DiscussionId, string MessageText);

        Task<int?> CreateDiscussion(string DiscussionObject, string MessageText,
            List<int> ReceiversId, List<int> GroupsId);
    }
}
