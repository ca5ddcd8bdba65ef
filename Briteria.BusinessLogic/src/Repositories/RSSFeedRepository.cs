/*
 * Downloads an RSS document from a URL and turns each channel item into an RSSFeedItemForUI tagged
 * with the caller's contraction value. Each child element is optional and is copied only when
 * present, so a missing element leaves its property at the default.
 */
using System;
using System.Net;
using System.Xml;
using System.Collections.Generic;
using Briteria.UIEntities.Entities;

namespace Briteria.BusinessLogic.Repositories
{
    public class RSSFeedRepository : IRSSFeedRepository
    {
        public List<RSSFeedItemForUI> GetRSSFeedItems(string url, string contraction)
        {
            var items = new List<RSSFeedItemForUI>();

            try
            {
                var response = HttpWebRequest.Create(url)
                    .GetResponse()
                    .GetResponseStream();
                
                var xml = new XmlDocument();
                // Setting the resolver to null stops the loader from fetching external DTDs or
                // entities that the feed refers to.
                xml.XmlResolver = null;
                                   
                xml.Load(response);

                var dc = new XmlNamespaceManager(xml.NameTable);

                // Binds each prefix to whatever URI the feed's root declares, so the dc:creator
                // and content:encoded queries below follow the feed's own namespace declarations.
                dc.AddNamespace("dc", xml.DocumentElement.GetNamespaceOfPrefix("dc"));
                dc.AddNamespace("content", xml.DocumentElement.GetNamespaceOfPrefix("content"));

                // The path is relative to the document node, so it matches item elements under an
                // rss root's channel.
                var nodeList = xml.SelectNodes("rss/channel/item");

                for (int i = 0; i < nodeList.Count; i++)
                {
                    RSSFeedItemForUI newItem = new RSSFeedItemForUI();
                    newItem.Contraction = contraction;

                     if (nodeList[i].SelectSingleNode("title") != null)
                        newItem.Title = nodeList[i].SelectSingleNode("title").InnerText;

                    if (nodeList[i].SelectSingleNode("link") != null)
                        newItem.Link = nodeList[i].SelectSingleNode("link").InnerText;

                    if (nodeList[i].SelectSingleNode("pubDate") != null)
                        newItem.PubDate = Convert.ToDateTime(nodeList[i].SelectSingleNode("pubDate").InnerText);

                    if (nodeList[i].SelectSingleNode("dc:creator", dc) != null)
                        newItem.Creator = nodeList[i].SelectSingleNode("dc:creator", dc).InnerText;

                    if (nodeList[i].SelectSingleNode("category") != null)
                        newItem.Category = nodeList[i].SelectSingleNode("category").InnerText;

                    if (nodeList[i].SelectSingleNode("description") != null)
                        newItem.Description = nodeList[i].SelectSingleNode("description").InnerText ;                                      

                    // Items without content:encoded take their description as content, so Content
                    // is empty only when both elements are absent.
                    if (nodeList[i].SelectSingleNode("content:encoded", dc) != null)
                        newItem.Content = nodeList[i].SelectSingleNode("content:encoded", dc).InnerText;
                    else
                        newItem.Content = newItem.Description;

                    items.Add(newItem);
                }
            }
            catch (Exception)
            {                
                // Rethrows with the original stack trace, so any network, XML or date-parsing
                // failure reaches the caller and no partial list is returned.
                throw;
            }

            return items;
        }
    }
}
