/*
 * Searches published content by keywords, from a given node or from the root of the request's
 * domain, and returns one page of hits with the total.
 */
using Solroren.Search.Models;
using Umbraco.Cms.Core.Models.PublishedContent;

namespace Solroren.Search.Services
{
    public interface ISolrorenSearchService
    {
        IPublishedContent? GetHome();

        SearchPage SearchContent(string keywords, int page = 1, int pageSize = 10);

        SearchPage SearchContent(IPublishedContent? startingNode, string keywords, int page = 1, int pageSize = 10);
    }
}
