/*
 * Wraps the messaging requests to the remote service. Each method builds a command holding
 * AppSettings.SessionToken and its arguments, awaits RRWebService.RRBaseTask, and pattern-matches
 * the returned ResBase. Only the expected response type yields a payload. A ResException, or any
 * other response type, ends in null or false, so callers cannot tell a server error from an
 * unexpected reply. The methods keep no state of their own, and each request carries whatever
 * token AppSettings holds at the time of the call.
 */
using System;
using System.Collections.Generic;
using Briteria.Utils;
using rides.protocol;
using System.Threading.Tasks;
using Briteria.Common;

namespace Briteria.DataLogic
{
    public class RRMessaging : IMessaging
    {
        /// <summary>
        /// The paging values and the optional date bounds are sent unchanged, and a null bound is
        /// sent as null. A null result means the request failed, which is not the same as an empty
        /// list returned by the server.
        /// </summary>
        public async Task<List<Discussion>> GetDiscussionsList(DiscussionType Type, DateTime? fromDate, DateTime? toDate, int discussionPerPage, int pageNumber)
        {
            CmdGetDiscussionsList cmd = new CmdGetDiscussionsList
            {
                TokenGuid = AppSettings.SessionToken,
                DiscussionType = Type,
                From = fromDate,
                To = toDate,
                NumberOfDiscussions = discussionPerPage,
                PageNumber = pageNumber
            };
            ResBase res = await RRWebService.RRBaseTask(cmd);
            switch (res)
            {
                // ResException is matched only to break out of the switch, so it reaches the same
                // null return as any response type not listed here.
                case ResException _:
                    break;
                case ResGetDiscussionsList grp:
                    return grp.Discussions;
            }
            return null;
        }



        public async Task<Discussion> GetDiscussionsInfo(int DiscussionId, bool UnreadOnly)
        {
            CmdGetDiscussionsInfo cmd = new CmdGetDiscussionsInfo { TokenGuid = AppSettings.SessionToken, DiscussionId = DiscussionId, OnlyUnread = UnreadOnly };
            ResBase res = await RRWebService.RRBaseTask(cmd);
            switch (res)
            {
                case ResException _:
                    break;
                case ResGetDiscussionsInfo grp:
                    return grp.Discussion;
            }
            return null;
        }

        public async Task<bool> SetMessageRead(int MessageId)
        {
            CmdSetMessageRead cmd = new CmdSetMessageRead { TokenGuid = AppSettings.SessionToken, MessageId = MessageId };
            ResBase res = await RRWebService.RRBaseTask(cmd);
            switch(res)
            {
                case ResException _:
                    break;
                // Success is judged only by the response type, and no field of ResSetMessageRead
                // is read.
                case ResSetMessageRead rsmr:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// This method sends the same command as GetMessageCounter but reads DiscussionCounter from
        /// the response. It returns null when the request fails.
        /// </summary>
        public async Task<int?> GetDiscussionsCounter(DiscussionType type, Boolean unread = false)
        {
            CmdGetDiscussionsCounter cmd = new CmdGetDiscussionsCounter { TokenGuid = AppSettings.SessionToken, DiscussionType = type, Unread = unread };
            ResBase res = await RRWebService.RRBaseTask(cmd);
            switch (res)
            {
                case ResException _:
                    break;
                case ResGetDiscussionsCounter grp:
                    return grp.DiscussionCounter;
            }
            return null;
        }

        /// <summary>
        /// This method reuses CmdGetDiscussionsCounter and takes MessageCounter from the same
        /// response that GetDiscussionsCounter reads.
        /// </summary>
        public async Task<int?> GetMessageCounter(DiscussionType type, Boolean unread = false)
        {
            CmdGetDiscussionsCounter cmd = new CmdGetDiscussionsCounter { TokenGuid = AppSettings.SessionToken, DiscussionType = type, Unread = unread };
            ResBase res = await RRWebService.RRBaseTask(cmd);
            switch (res)
            {
                case ResException _:
                    break;
                case ResGetDiscussionsCounter grp:
                    return grp.MessageCounter;
            }
            return null;
        }

        public async Task<bool> CreateMessage(int DiscussionId, string Text)
        {
            CmdAddMessage cmd = new CmdAddMessage
            {
                TokenGuid = AppSettings.SessionToken,
                DiscussionId = DiscussionId,
                MessageText = Text
            };
            ResBase res = await RRWebService.RRBaseTask(cmd);
            switch (res)
            {
                case ResException _:
                    break;
                case ResAddMessage cm:
                    // The server's MessageCreated flag is passed through, so false covers both a
                    // refusal and a failed call.
                    return cm.MessageCreated;
            }
            return false;
        }

        public async Task<int?> CreateDiscussion(string DiscussionObject,string MessageText,List<int> ReceiversId, List<int> GroupsId)
        {
            CmdCreateDiscussion cmd = new CmdCreateDiscussion
            {
                TokenGuid = AppSettings.SessionToken,
                DiscussionObject = DiscussionObject,
                MessageText = MessageText,
                GroupsId = GroupsId,
                ReceiversId = ReceiversId
            };
            ResBase res = await RRWebService.RRBaseTask(cmd);
            switch (res)
            {
                case ResException _:
                    break;
                case ResCreateDiscussion cm:
                    // DiscussionId is returned only when DiscussionCreated is true. Otherwise the
                    // method gives null, the same value as a failed request.
                    return cm.DiscussionCreated? cm.DiscussionId : (int?)null;
            }
            return null;
        }
    }
}
