// Stand-in for the park server (DeviceService.asmx): what the message pages (MessageView, MessageNew) send:
// a discussion's messages with the caller's read flags, marking a message read, replying, creating a discussion, and
// the users a discussion can be sent to.
using rides.protocol;
using System.Collections.Generic;
using System.Linq;
using Codes = rides.protocol.ProtocolException.ErrorCodes;

namespace Briteria.DeviceService
{
    public partial class Park
    {
        void RegisterDiscussion()
        {
            On<CmdGetDiscussionsInfo>(DiscussionInfo);
            On<CmdSetMessageRead>(SetMessageRead);
            On<CmdAddMessage>(AddMessage);
            On<CmdCreateDiscussion>(CreateDiscussion);
            // users of the caller's profile level or lower (UserProfile: 0 = highest)
            On<CmdGetUsersList>((c, s) => new ResGetUsersList
            {
                Users = Data.Users.Where(u => u.Enabled && u.UserProfile >= Profile(s.User.UserId)).Select(u => Person(u.UserId)).ToList()
            });
        }

        /// <summary>The discussion with its messages, newest first (only the caller's unread ones if asked), Read for the caller.</summary>
        ResBase DiscussionInfo(CmdGetDiscussionsInfo c, Session s)
        {
            int user = s.User.UserId;
            var d = Data.Discussions.FirstOrDefault(x => x.DiscussionId == c.DiscussionId);
            if (d == null || !TakesPart(d, user))
                return Error(Codes.invalidInput);
            var r = Copy(d);
            r.DiscussionCreator = Person(d.DiscussionCreator?.UserId);
            r.Category = Data.Categories.Where(x => x.CategoryId == d.Category?.CategoryId).Select(Copy).FirstOrDefault();
            r.Messages = r.Messages.Select(m =>
            {
                m.Sender = Person(m.Sender?.UserId);
                m.Receivers = (m.Receivers ?? new List<User>()).Select(u => Person(u.UserId)).ToList();
                m.Read = m.Sender?.UserId == user || Data.MessagesRead.Any(x => x.MessageId == m.MessageId && x.UserId == user);
                return m;
            }).Where(m => !c.OnlyUnread || m.Read == false).OrderByDescending(m => m.SendDate).ToList();
            r.AreThereAnyMessageNotRead = d.Messages.Any(m => m.Sender?.UserId != user && !Data.MessagesRead.Any(x => x.MessageId == m.MessageId && x.UserId == user));
            return new ResGetDiscussionsInfo { Discussion = r };
        }

        ResBase SetMessageRead(CmdSetMessageRead c, Session s)
        {
            int user = s.User.UserId;
            if (!Data.Discussions.Any(d => TakesPart(d, user) && d.Messages.Any(m => m.MessageId == c.MessageId)))
                return Error(Codes.invalidInput);
            if (!Data.MessagesRead.Any(x => x.MessageId == c.MessageId && x.UserId == user))
                Data.MessagesRead.Add(new MessageRead { MessageId = c.MessageId, UserId = user });
            return new ResSetMessageRead();
        }

        /// <summary>A reply from the caller to the others of the discussion (a topic's groups receive it through the discussion).</summary>
        ResBase AddMessage(CmdAddMessage c, Session s)
        {
            int user = s.User.UserId;
            if (c.DiscussionId == null || string.IsNullOrEmpty(c.MessageText))
                return Error(Codes.missingParameters);
            var d = Data.Discussions.FirstOrDefault(x => x.DiscussionId == c.DiscussionId);
            if (d == null || !TakesPart(d, user))
                return Error(Codes.invalidInput);
            var others = d.DiscussionType == DiscussionType.Topic ? new List<int>()
                : d.Messages.SelectMany(m => m.Receivers.Select(u => u.UserId).Append(m.Sender.UserId)).Append(d.DiscussionCreator.UserId).Where(u => u != user).Distinct().ToList();
            d.Messages.Add(NewMessage(user, c.MessageText, others));
            return new ResAddMessage { MessageCreated = true };
        }

        /// <summary>A new discussion with its first message: a topic when groups are given, else a mail to the receivers.</summary>
        ResBase CreateDiscussion(CmdCreateDiscussion c, Session s)
        {
            int user = s.User.UserId;
            var receivers = c.ReceiversId ?? new List<int>();
            var groups = c.GroupsId ?? new List<int>();
            if (string.IsNullOrEmpty(c.DiscussionObject) || string.IsNullOrEmpty(c.MessageText) || receivers.Count + groups.Count == 0)
                return Error(Codes.missingParameters);
            if (receivers.Any(id => !Data.Users.Any(u => u.UserId == id)) || groups.Any(id => !Data.Groups.Any(g => g.GroupId == id)))
                return Error(Codes.invalidInput);
            var members = Data.Groups.Where(g => groups.Contains(g.GroupId)).SelectMany(g => g.User ?? new List<User>()).Select(u => u.UserId);
            var d = new Discussion
            {
                DiscussionId = Data.Discussions.Select(x => x.DiscussionId).DefaultIfEmpty().Max() + 1,
                DiscussionObject = c.DiscussionObject,
                StartDate = Now,
                DiscussionType = groups.Count > 0 ? DiscussionType.Topic : DiscussionType.Mail,
                DiscussionCreator = new User { UserId = user },
                Groups = groups.Select(id => new Group { GroupId = id }).ToList()
            };
            d.Messages.Add(NewMessage(user, c.MessageText, receivers.Concat(members).Where(u => u != user).Distinct().ToList()));
            Data.Discussions.Add(d);
            return new ResCreateDiscussion { DiscussionCreated = true, DiscussionId = d.DiscussionId, StartDate = d.StartDate };
        }

        Message NewMessage(int sender, string text, List<int> receivers)
        {
            return new Message
            {
                MessageId = Data.Discussions.SelectMany(x => x.Messages).Select(m => m.MessageId).DefaultIfEmpty().Max() + 1,
                Text = text,
                SendDate = Now,
                Sender = new User { UserId = sender },
                Receivers = receivers.Select(id => new User { UserId = id }).ToList()
            };
        }

        /// <summary>Creator, sender or receiver of a message, or member of one of the discussion's groups.</summary>
        bool TakesPart(Discussion d, int user)
        {
            return d.DiscussionCreator?.UserId == user || d.Messages.Any(m => m.Sender?.UserId == user || (m.Receivers ?? new List<User>()).Any(u => u.UserId == user))
                || (d.Groups ?? new List<Group>()).Any(g => Data.Groups.Any(x => x.GroupId == g.GroupId && (x.User ?? new List<User>()).Any(u => u.UserId == user)));
        }

        UserProfile Profile(int user) => Data.Users.First(u => u.UserId == user).UserProfile;

        /// <summary>What the server tells of a user (no password); Photo always set, AttachmentId 0 = no photo.</summary>
        User Person(int? id)
        {
            return Data.Users.Where(u => u.UserId == id).Select(u => new User
            {
                UserId = u.UserId, Username = u.Username, FirstName = u.FirstName, LastName = u.LastName, UserProfile = u.UserProfile,
                PhotoAttachmentId = u.PhotoAttachmentId, Photo = new Attachment { AttachmentId = u.PhotoAttachmentId }
            }).FirstOrDefault();
        }
    }
}
