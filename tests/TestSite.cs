/*
 * Test harness that composes the plug-in on a real UmbracoBuilder and completes the container with
 * in-memory configuration and mocked Umbraco services. Tests build pages, properties and elements
 * with the mock helpers, place pages in a Context, and pass that context and an index from
 * ExternalIndex to Build, whose container then resolves the services under test. Item gives the
 * raw value sets a Lucene index in memory, shaped like Umbraco's external index, is fed.
 */
using Examine;
using Examine.Lucene;
using Examine.Lucene.Directories;
using Examine.Lucene.Providers;
using Lucene.Net.Store;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Moq;
using Solroren.Search.Models;
using Solroren.Search.SearchParsers;
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.PublishedCache;
using Umbraco.Cms.Core.Web;
using Umbraco.Cms.Infrastructure.Examine;

namespace Solroren.Search.Tests;

/// <summary>A site's own parser for plain text boxes, added through the extension point.</summary>
public class TextParser : ISearchParser
{
    /// <summary>
    /// The alias of Umbraco's text box editor, so appending this parser makes text box properties
    /// searchable.
    /// </summary>
    public string EditorAlias => "Umbraco.TextBox";

    public List<SearchParserResult> Parse(object value, Dictionary<string, object>? options = null)
        => [new SearchParserResult { EditorAlias = EditorAlias, Keywords = value.ToString()! }];
}

/// <summary>
/// The plug-in as a site joins it: its composer (and any other) runs on a real UmbracoBuilder, and
/// the services come from the container. Umbraco's published content and context are mocked.
/// </summary>
public static class TestSite
{
    /// <summary>Without <paramref name="compose"/>, a second composer appends <see cref="TextParser"/>.</summary>
    public static IServiceProvider Build(Action<IUmbracoBuilder>? compose = null, bool enabled = true,
        IIndex? externalIndex = null, IUmbracoContext? context = null)
    {
        var services = new ServiceCollection();
        // The only setting is Solroren:Search:Enabled, inside the Solroren section that
        // SolrorenSettingsService reads.
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Solroren:Search:Enabled"] = enabled.ToString() })
            .Build();
        var builder = new UmbracoBuilder(services, config,
            new TypeLoader(Mock.Of<ITypeFinder>(), NullLogger<TypeLoader>.Instance, []));
        // The Solroren composer runs first, then the caller's composer or, by default, one that
        // appends TextParser, so later calls can change what it registered.
        new SolrorenSearchComposer().Compose(builder);
        (compose ?? (b => b.SearchParsers().Append<TextParser>()))(builder);
        // Runs before BuildServiceProvider so the builder's registrations end up in the container.
        builder.Build();

        services.AddSingleton<IConfiguration>(config);
        // The open-generic registration gives any ILogger of T a no-op logger.
        services.AddSingleton(typeof(Microsoft.Extensions.Logging.ILogger<>), typeof(NullLogger<>));
        services.AddSingleton(Mock.Of<IPublishedValueFallback>());
        var examine = new Mock<IExamineManager>();
        // TryGetIndex for ExternalIndex hands out the given index and returns false when none was
        // passed, so the index is reported missing.
        examine.Setup(x => x.TryGetIndex("ExternalIndex", out externalIndex)).Returns(externalIndex is not null);
        services.AddSingleton(examine.Object);
        var contextFactory = new Mock<IUmbracoContextFactory>();
        contextFactory.Setup(x => x.EnsureUmbracoContext())
            .Returns(() => new UmbracoContextReference(context ?? Context(), false, Mock.Of<IUmbracoContextAccessor>()));
        services.AddSingleton(contextFactory.Object);
        services.AddSingleton(Mock.Of<Umbraco.Cms.Infrastructure.Scoping.IScopeProvider>());
        return services.BuildServiceProvider();
    }

    /// <summary>An Umbraco context whose published cache holds the given pages, optionally on a domain.</summary>
    public static IUmbracoContext Context(IEnumerable<IPublishedContent>? pages = null, int? domainRootId = null)
    {
        var cache = new Mock<IPublishedContentCache>();
        // Each page is returned by GetById for its own id; other ids get Moq's default, null.
        foreach (var page in pages ?? [])
        {
            cache.Setup(x => x.GetById(page.Id)).Returns(page);
        }

        var context = new Mock<IUmbracoContext>();
        context.Setup(x => x.Content).Returns(cache.Object);
        // Only with a root id does the request carry a domain whose content root is that id;
        // otherwise PublishedRequest stays at Moq's default.
        if (domainRootId is { } rootId)
        {
            var request = new Mock<Umbraco.Cms.Core.Routing.IPublishedRequest>();
            request.Setup(x => x.Domain).Returns(new Umbraco.Cms.Core.Routing.DomainAndUri(
                new Umbraco.Cms.Core.Routing.Domain(1, "example.org", rootId, "en-US", false, 0), new Uri("http://example.org/")));
            context.Setup(x => x.PublishedRequest).Returns(request.Object);
        }

        return context.Object;
    }

    public static IPublishedProperty Property(string alias, string editorAlias, object? value)
    {
        var type = new Mock<IPublishedPropertyType>();
        type.Setup(x => x.EditorAlias).Returns(editorAlias);
        var property = new Mock<IPublishedProperty>();
        property.Setup(x => x.Alias).Returns(alias);
        property.Setup(x => x.PropertyType).Returns(type.Object);
        // HasValue is true exactly when a value was given, whatever culture and segment are asked
        // for, and GetValue returns that value as is.
        property.Setup(x => x.HasValue(It.IsAny<string?>(), It.IsAny<string?>())).Returns(value is not null);
        property.Setup(x => x.GetValue(It.IsAny<string?>(), It.IsAny<string?>())).Returns(value);
        return property.Object;
    }

    /// <summary>
    /// Returns the mock rather than its object so tests can set Properties later, as the content
    /// picker cycle does.
    /// </summary>
    public static Mock<IPublishedContent> Page(int id, string name, string path, params IPublishedProperty[] properties)
    {
        var page = new Mock<IPublishedContent>();
        page.Setup(x => x.Id).Returns(id);
        page.Setup(x => x.Name).Returns(name);
        page.Setup(x => x.Path).Returns(path);
        page.Setup(x => x.Properties).Returns(properties);
        page.Setup(x => x.ContentType).Returns(Mock.Of<IPublishedContentType>());
        return page;
    }

    public static IPublishedElement Element(params IPublishedProperty[] properties)
        => Mock.Of<IPublishedElement>(x => x.Properties == properties);

    /// <summary>A real Examine Lucene index in memory, named as Umbraco's, with Umbraco's field definitions.</summary>
    public static LuceneIndex ExternalIndex()
    {
        // RAMDirectory keeps the index in memory, so each call gets a fresh empty index.
        var options = new LuceneDirectoryIndexOptions
        {
            FieldDefinitions = new UmbracoFieldDefinitionCollection(),
            DirectoryFactory = new GenericDirectoryFactory(_ => new RAMDirectory()),
        };
        // The mocked options monitor returns these options for the external index name, which the
        // index is given as its own name.
        var index = new LuceneIndex(NullLoggerFactory.Instance, Constants.UmbracoIndexes.ExternalIndexName,
            Mock.Of<IOptionsMonitor<LuceneDirectoryIndexOptions>>(x => x.Get(Constants.UmbracoIndexes.ExternalIndexName) == options));
        // Creates the empty index in the directory before tests write to or search it.
        index.CreateIndex();
        return index;
    }

    public static ValueSet Item(int id, string nodeName, string path, string? keywords = null)
    {
        // The raw fields a content value set starts with; the id is stored as text.
        var values = new Dictionary<string, object> { ["id"] = id.ToString(), ["nodeName"] = nodeName, ["path"] = path };
        if (keywords is not null)
        {
            // searchableKeywords is added only when keywords are given, so tests can check that
            // the field is absent.
            values["searchableKeywords"] = keywords;
        }

        return new ValueSet(id.ToString(), "content", values);
    }
}
