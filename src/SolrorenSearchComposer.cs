/*
 * Wires the search feature into Umbraco. It fills the parser collection from this assembly,
 * registers the services as singletons and appends the indexing component.
 */
using Solroren.Content.Services;
using Solroren.Search.SearchParsers;
using Solroren.Search.Services;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace Solroren.Search;

public class SolrorenSearchComposer : IComposer
{

    /// <summary>
    /// Registers every concrete ISearchParser in this assembly, the two services, the settings
    /// service and the indexing component.
    /// </summary>
    public void Compose(IUmbracoBuilder builder)
    {

        //SearchParser Builders
        var collectionBuilder = builder.SearchParsers();
        // Only this assembly is scanned. The order found here becomes the collection order, which
        // decides the winner when two parsers share an editor alias, because lookups take the
        // first match.
        foreach (var t in GetType().Assembly.GetTypes().Where(x => x.Implements<ISearchParser>() && x.IsClass))
        {
            collectionBuilder.Append(t);
        }

        // A single instance of each service serves the whole application.
        builder.Services.AddSingleton<ISolrorenSearchService, SolrorenSearchService>();
        builder.Services.AddSingleton<ISolrorenSearchParserService, SolrorenSearchParserService>();
        builder.Services.AddSingleton<ISolrorenSettingsService, SolrorenSettingsService>();

        builder.Components().Append<SolrorenSearchComponent>();
    }


}
