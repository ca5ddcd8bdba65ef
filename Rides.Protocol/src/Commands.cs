using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Keep the explicit parameterless constructors in these request types if another constructor
    /// is added, since serializers that create instances need one.
    /// </summary>
    [Serializable]
    public class CmdGetDiscussionsList : CmdBase
    {
        /// <summary>
        /// Type of discussion. All, or Received or Sended.
        /// </summary>
        public DiscussionType DiscussionType { get; set; }
        /// <summary>
        /// Number of discussion.
        /// </summary>
        public int NumberOfDiscussions { get; set; }
        /// <summary>
        /// Page number. Used with NumberOfDiscussions. Default: 0, first page.
        /// </summary>
        public int PageNumber { get; set; }
        /// <summary>
        /// Data from. Optional.
        /// </summary>
        public DateTime? From { get; set; }
        /// <summary>
        /// Data to. Optional.
        /// </summary>
        public DateTime? To { get; set; }

        /// <summary>
        /// This leaves PageNumber at 0, the first page, and From and To null, with no date bound.
        /// With NumberOfDiscussions = 10, PageNumber = 2 asks for the third page of ten.
        /// </summary>
        public CmdGetDiscussionsList()
        {
        }
    }

    [Serializable]
    public class ResGetDiscussionsList : ResBase
    {
        public List<Discussion> Discussions { get; set; }
    }

    [Serializable]
    public class CmdGetDiscussionsInfo : CmdBase
    {
        public int DiscussionId { get; set; }
        /// <summary>
        /// If true get only unreaded messages. Default : false.
        /// </summary>
        public bool OnlyUnread { get; set; }
        /// <summary>
        /// OnlyUnread stays false unless set, so all messages are requested by default.
        /// </summary>
        public CmdGetDiscussionsInfo()
        {
        }
    }

    [Serializable]
    public class ResGetDiscussionsInfo : ResBase
    {
        public Discussion Discussion { get; set; }
    }

    [Serializable]
    public class CmdSetMessageRead : CmdBase
    {
        public int MessageId { get; set; }
        public CmdSetMessageRead()
        {
        }
    }

    /// <summary>
    /// This type carries no fields of its own, so the outcome is whatever ResBase holds.
    /// </summary>
    [Serializable]
    public class ResSetMessageRead : ResBase
    {
    }

    [Serializable]
    public class CmdGetDiscussionsCounter : CmdBase
    {
        /// <summary>
        /// Indicates if to count all or sended or received discussions.
        /// </summary>
        public DiscussionType DiscussionType { get; set; }
        /// <summary>
        /// Indicates if to count only unread messages and discussions. Default false.
        /// </summary>
        public bool Unread { get; set; }
        /// <summary>
        /// Unread stays false unless set, so the count covers all messages and discussions.
        /// </summary>
        public CmdGetDiscussionsCounter()
        {
        }
    }

    [Serializable]
    public class ResGetDiscussionsCounter : ResBase
    {
        /// <summary>
        /// Total messages counter
        /// </summary>
        public int MessageCounter { get; set; }
        /// <summary>
        /// Discussion counter. A message can be sended to more discussion.
        /// </summary>
        public int DiscussionCounter { get; set; }
    }

    [Serializable]
    public class CmdAddMessage : CmdBase
    {
        /// <summary>
        /// This is nullable, so a request can be built without naming a discussion.
        /// </summary>
        public int? DiscussionId { get; set; }
        public string MessageText { get; set; }
        public CmdAddMessage()
        {
        }
    }

    [Serializable]
    public class ResAddMessage : ResBase
    {
        public bool MessageCreated { get; set; }
    }

    [Serializable]
    public class CmdCreateDiscussion : CmdBase
    {
        public string DiscussionObject { get; set; }
        public string MessageText { get; set; }
        /// <summary>
        /// Receivers and groups are separate lists, and both are null until assigned.
        /// </summary>
        public List<int> ReceiversId { get; set; }
        public List<int> GroupsId { get; set; }
        public CmdCreateDiscussion()
        {
        }
    }

    [Serializable]
    public class ResCreateDiscussion : ResBase
    {
        public bool DiscussionCreated { get; set; }
        public int DiscussionId { get; set; }

        public DateTime StartDate { get; set; }
    }
}
