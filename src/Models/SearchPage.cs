/*
 * One page of search hits, with the requested page number and size and the total hit count.
 */
using Umbraco.Cms.Core.Models.PublishedContent;

namespace Solroren.Search.Models;

public class SearchPage
{
    public int Page { get; set; }

    public int PageSize { get; set; }

    public int TotalResults { get; set; }

    public List<IPublishedContent> Results { get; set; } = new();
}
