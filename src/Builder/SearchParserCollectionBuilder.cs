/*
 * Ordered Umbraco builder for the parser collection; composers append or remove parser types, and
 * the resulting order is kept.
 */
using Solroren.Search.SearchParsers;
using Umbraco.Cms.Core.Composing;

namespace Solroren.Search.Builder;

public class SearchParserCollectionBuilder : OrderedCollectionBuilderBase<SearchParserCollectionBuilder, SearchParserCollection, ISearchParser>
{
    protected override SearchParserCollectionBuilder This => this;
}
