// Stand-in for the park server (DeviceService.asmx): the discussions list the messages screen (MessagesInOut) opens
// with, computed from the seed's discussions.
using rides.protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteria.DeviceService
{
    public partial class Park
    {
        void RegisterMessages()
        {
            On<CmdGetDiscussionsList>(DiscussionsList);
        }

        /// <summary>Discussions of the type the user takes part in (sender, receiver or member of a group), filtered by
        /// From/To on the last message, newest first, page PageNumber (0-based) of NumberOfDiscussions.</summary>
        ResBase DiscussionsList(CmdGetDiscussionsList c, Session s)
        {
            int user = s.User.UserId;
            bool InGroup(Discussion d) => (d.Groups ?? new List<Group>()).Any(g => Data.Groups.Any(x => x.GroupId == g.GroupId && (x.User ?? new List<User>()).Any(u => u.UserId == user)));
            bool ToUser(Discussion d, Message m) => m.Sender?.UserId != user && ((m.Receivers ?? new List<User>()).Any(u => u.UserId == user) || InGroup(d));
            var page = Data.Discussions.Where(d => d.DiscussionType == c.DiscussionType && (InGroup(d) || d.Messages.Any(m => m.Sender?.UserId == user || ToUser(d, m))))
                .Where(d => (d.LastUpdate ?? d.StartDate) >= (c.From ?? DateTime.MinValue) && (d.LastUpdate ?? d.StartDate) <= (c.To ?? DateTime.MaxValue))
                .OrderByDescending(d => d.LastUpdate ?? d.StartDate).Skip(c.PageNumber * c.NumberOfDiscussions).Take(c.NumberOfDiscussions);
            return new ResGetDiscussionsList
            {
                Discussions = page.Select(d =>
                {
                    var x = Copy(d);
                    x.DiscussionCreator = Data.Users.Where(u => u.UserId == d.DiscussionCreator?.UserId)
                        .Select(u => new User { UserId = u.UserId, Username = u.Username, FirstName = u.FirstName, LastName = u.LastName, UserProfile = u.UserProfile, PhotoAttachmentId = u.PhotoAttachmentId }).FirstOrDefault();
                    x.Category = Data.Categories.Where(k => k.CategoryId == d.Category?.CategoryId).Select(Copy).FirstOrDefault();
                    x.AreThereAnyMessageNotRead = d.Messages.Any(m => ToUser(d, m) && !Data.MessagesRead.Any(r => r.MessageId == m.MessageId && r.UserId == user));
                    return x;
                }).ToList()
            };
        }
    }
}
