/*
 * Writes keywords parsed from a page's properties into an Examine indexing event's value set.
 */
using Examine;
using Umbraco.Cms.Core.Models.PublishedContent;

namespace Solroren.Search.Services;

public interface ISolrorenSearchParserService
{
    IndexingItemEventArgs Parse(IndexingItemEventArgs args, IPublishedContent content);
}
