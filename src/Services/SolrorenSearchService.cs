/*
 * Runs keyword searches against the Examine index named ExternalIndex and returns one page of
 * published content. Each space-separated keyword becomes a contains-style wildcard term. Each
 * term is matched against nodeName or searchableKeywords, the field that the parser service fills
 * at index time. The query is limited by path to a starting node and its descendants. All hits are
 * sorted by score in memory, then the requested page is sliced and each hit's id is resolved
 * through the published content cache.
 */
using Examine;
using Examine.Lucene.Providers;
using Examine.Lucene.Search;
using Examine.Search;
using Lucene.Net.QueryParsers.Classic;
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Web;
using Umbraco.Extensions;
using Solroren.Search.Models;

namespace Solroren.Search.Services
{
    public class SolrorenSearchService : ISolrorenSearchService
    {
        private readonly IUmbracoContextFactory _umbracoContextFactory;
        private readonly IExamineManager _examineManager;

        public SolrorenSearchService(IUmbracoContextFactory umbracoContextFactory, IExamineManager examineManager)
        {
            _umbracoContextFactory = umbracoContextFactory;
            _examineManager = examineManager;
        }
        /// <summary>
        /// Returns the root content of the domain matched for the current request, or null when
        /// there is no published request or no domain.
        /// </summary>
        public IPublishedContent? GetHome()
        {
            using var reference = _umbracoContextFactory.EnsureUmbracoContext();
            if (reference.UmbracoContext?.PublishedRequest != null)
            {
                if (reference.UmbracoContext?.PublishedRequest?.Domain != null)
                {
                    return reference.UmbracoContext.Content.GetById(reference.UmbracoContext.PublishedRequest.Domain.ContentId);
                }
            }
            return null;
        }

        /// <summary>
        /// Searches below the current domain's root; with no request or no domain the starting node
        /// is null and the overload below searches the whole content tree.
        /// </summary>
        public SearchPage SearchContent(string keywords, int page = 1, int pageSize = 10)
        {
            var startingNode = GetHome();
            return SearchContent(startingNode, keywords, page, pageSize);
        }

        public SearchPage SearchContent(IPublishedContent? startingNode, string keywords, int page = 1, int pageSize = 10)
        {
            var searchResults = new SearchPage();

            // Blank keywords return an empty page without querying the index.
            if (keywords.IsNullOrWhiteSpace())
            {
                searchResults.Page = page;
                searchResults.PageSize = pageSize;
                searchResults.TotalResults = 0;
                return searchResults;
            }

            // Without the index, the page comes back empty, with Page, PageSize and TotalResults
            // left at their defaults.
            if (_examineManager.TryGetIndex("ExternalIndex", out var index))
            {
                var searcher = index.Searcher;

                // The cast gives access to the Lucene query parser. Leading wildcards are allowed
                // because every keyword term below starts with an asterisk.
                var luceneQuery = (LuceneSearchQueryBase)searcher.CreateQuery("content");
                luceneQuery.QueryParser.AllowLeadingWildcard = true;

                // Empty entries from repeated, leading or trailing spaces are dropped, as a "**"
                // term would match every page.
                var terms = keywords.Split(" ", StringSplitOptions.RemoveEmptyEntries);
                var boostedFields = new List<string> { "nodeName", "searchableKeywords" };


                var searchTerms = new List<IExamineValue>();
                if (terms.Length > 0)
                {
                    foreach (var searchTerm in terms)
                    {
                        // Example: "sun" becomes "*sun*", which matches any value containing sun.
                        searchTerms.Add(new ExamineValue(Examineness.ComplexWildcard, $"*{searchTerm}*"));
                    }
                }

                var pathFields = new List<string> { "path" };


                // Matches the starting node itself by exact path and its descendants by the
                // "path," prefix, e.g. "-1,1050" matches "-1,1050,1102". With no starting node the
                // content root "-1" is used, which matches every page.
                var startingPath = startingNode?.Path ?? Constants.System.RootString;
                var pathTerms = new List<IExamineValue>
                {
                    new ExamineValue(Examineness.ComplexWildcard, $"{startingPath},*"),
                    new ExamineValue(Examineness.Escaped, startingPath),
                };

                // The query is the path group AND any keyword in either field. A page that matches
                // only one of several keywords still qualifies and is ranked by its score.
                var orderedResults = luceneQuery
                    .GroupedOr(pathFields, pathTerms.ToArray())
                    .And()
                    .GroupedOr(boostedFields, searchTerms.ToArray())
                    .Execute()
                    .OrderByDescending(o => o.Score).ToList();

                searchResults.Page = page;
                searchResults.PageSize = pageSize;
                // TotalResults counts every hit returned, not just those on this page.
                searchResults.TotalResults = orderedResults.Count;
                using var reference = _umbracoContextFactory.EnsureUmbracoContext();
                var content = reference.UmbracoContext.Content;

                // Example: page 3 with size 10 skips 20 and takes hits 21 to 30. A page below 1
                // gives a negative skip, which Skip treats as zero.
                var skip = (page - 1) * pageSize;
                var pageResults = orderedResults.Skip(skip).Take(pageSize);
                foreach (var item in pageResults)
                {
                    // Hits whose id is not in the published cache are dropped. A page can then
                    // hold fewer items than PageSize, while TotalResults still counts them.
                    var itemContent = content.GetById(int.Parse(item.Values["id"]));
                    if (itemContent is not null)
                    {
                        searchResults.Results.Add(itemContent);
                    }

                }

            }

            return searchResults;
        }


    }
}
