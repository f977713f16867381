/*
 * Adds an IUmbracoBuilder extension that returns the builder's search parser collection builder,
 * creating and registering it on first use.
 */
using Solroren.Search.Builder;
using Umbraco.Cms.Core.DependencyInjection;

namespace Solroren.Search;

public static class SearchParserCompositionExtensions
{
    public static SearchParserCollectionBuilder SearchParsers(this IUmbracoBuilder builder)
        => builder.WithCollectionBuilder<SearchParserCollectionBuilder>();
}
