/*
 * Serializable RSS feed item: title, link, publication date, creator, category, description and
 * content, plus a Contraction string.
 */
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class RSSFeedItemForUI
    {
        public string Contraction { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
        public DateTime PubDate { get; set; }
        public string Creator { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string Content { get; set; }
    }
}
