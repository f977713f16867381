/*
 * Indexes five pages into a real in-memory external index and checks keyword search: hits limited
 * to a starting node's path, best match first, paging, case and spacing of keywords, blank input,
 * and the domain root used when no node is given.
 */
using Examine.Lucene.Providers;
using Microsoft.Extensions.DependencyInjection;
using Solroren.Search.Models;
using Solroren.Search.Services;
using Umbraco.Cms.Core.Models.PublishedContent;
using static Solroren.Search.Tests.TestSite;

namespace Solroren.Search.Tests;

public sealed class SearchServiceTests : IDisposable
{
    private readonly LuceneIndex _index = ExternalIndex();
    private readonly IPublishedContent _home = Page(1, "Home", "-1,1").Object;
    private readonly List<IPublishedContent> _pages;

    public SearchServiceTests()
    {
        // Pages 2 to 4 sit under Home (id 1) by path; page 9 lies outside it, directly under -1.
        _pages = [_home, Page(2, "Apple page", "-1,1,2").Object, Page(3, "C", "-1,1,3").Object,
            Page(4, "D", "-1,1,4").Object, Page(9, "Other apple", "-1,9").Object];
        using (_index.WithThreadingMode(IndexThreadingMode.Synchronous))
        {
            _index.IndexItems(
            [
                Item(1, "Home", "-1,1"),
                Item(2, "Apple page", "-1,1,2", "apple banana"),
                Item(3, "C", "-1,1,3", "charlie apple"),
                Item(4, "D", "-1,1,4", "delta durian"),
                Item(9, "Other apple", "-1,9", "apple"),
            ]);
        }
    }

    public void Dispose() => _index.Dispose();

    private ISolrorenSearchService Service(int? domainRootId = null)
        => Build(externalIndex: _index, context: Context(_pages, domainRootId)).GetRequiredService<ISolrorenSearchService>();

    private static string Names(SearchPage page) => string.Join(",", page.Results.Select(x => x.Name));

    [Fact]
    public void Search_below_a_node_finds_name_and_keyword_hits_best_first_and_pages_them()
    {
        var service = Service();

        // Page 2 matches both apple and banana, page 3 only apple; page 9 also has apple but lies
        // outside Home, so two hits with page 2 first.
        var all = service.SearchContent(_home, "apple banana", 1, 10);
        // Page 2 with size 1 skips the first hit and returns C, while TotalResults still counts
        // both.
        var second = service.SearchContent(_home, "apple banana", 2, 1);

        Assert.Equal(("Apple page,C", 2), (Names(all), all.TotalResults));
        Assert.Equal(("C", 2, 1, 2), (Names(second), second.Page, second.PageSize, second.TotalResults));
        Assert.Equal("D", Names(service.SearchContent(_home, "DURIAN")));
        // Case, extra spaces and a term with no hit do not stop durian from matching page 4.
        Assert.Equal("D", Names(service.SearchContent(_home, " durian  zzz ")));
        // Starting from page 9 keeps only hits within its own path.
        Assert.Equal("Other apple", Names(service.SearchContent(_pages[4], "apple")));
    }

    [Fact]
    public void Blank_keywords_give_an_empty_page_that_keeps_paging()
    {
        // Blank keywords give no hits but the requested page 3 and size 7 are still reported.
        var page = Service().SearchContent(_home, " ", 3, 7);

        Assert.Equal((3, 7, 0, 0), (page.Page, page.PageSize, page.TotalResults, page.Results.Count));
    }

    [Fact]
    public void Search_by_keywords_starts_at_the_root_of_the_requests_domain()
    {
        // Domain root id 1 makes Home the start node for the overload without one.
        var service = Service(domainRootId: 1);

        Assert.Same(_home, service.GetHome());
        Assert.Equal("Apple page,C", Names(service.SearchContent("apple")));
        Assert.Null(Service().GetHome());
        // Without a domain GetHome is null and the search reaches page 9 as well; names are sorted
        // because this check is not about ranking.
        Assert.Equal("Apple page,C,Other apple", string.Join(",", Service().SearchContent("apple").Results.Select(x => x.Name).Order()));
    }
}
