/*
 * Checks what the search component changes in a real in-memory external index after
 * initialization: when enabled, the stored document gains parsed keywords; when disabled, it is
 * stored as given.
 */
using Microsoft.Extensions.DependencyInjection;
using Examine;
using Examine.Lucene.Providers;
using static Solroren.Search.Tests.TestSite;

namespace Solroren.Search.Tests;

public class ComponentTests
{
    private static IReadOnlyDictionary<string, string> IndexPage(bool enabled)
    {
        using var index = ExternalIndex();
        var page = Page(1, "A", "-1,1", Property("title", "Umbraco.TextBox", "Alpha Apple")).Object;
        var site = Build(enabled: enabled, externalIndex: index, context: Context([page]));
        var component = ActivatorUtilities.CreateInstance<SolrorenSearchComponent>(site);

        component.InitializeAsync(false, CancellationToken.None).GetAwaiter().GetResult();
        // Synchronous mode makes IndexItems finish before the searcher reads the document back.
        using (index.WithThreadingMode(IndexThreadingMode.Synchronous))
        {
            index.IndexItems([Item(1, "A", "-1,1")]);
        }

        return index.Searcher.CreateQuery().Id("1").Execute().Single().Values;
    }

    [Fact]
    public void Enabled_component_adds_parsed_keywords_to_the_external_index()
    {
        var values = IndexPage(enabled: true);

        // The text box value comes back lowercased, both in searchableKeywords and in a field
        // named after the editor alias.
        Assert.Equal("alpha apple", values["searchableKeywords"]);
        Assert.Equal("alpha apple", values["Umbraco.TextBox"]);
    }

    [Fact]
    public void Disabled_component_leaves_the_value_set_as_it_was()
    {
        var values = IndexPage(enabled: false);

        Assert.Equal("A", values["nodeName"]);
        // Item writes no searchableKeywords for this page, so the key is absent unless the
        // component added it.
        Assert.False(values.ContainsKey("searchableKeywords"));
    }
}
