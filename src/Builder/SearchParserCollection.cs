using Solroren.Search.SearchParsers;
using Umbraco.Cms.Core.Composing;

namespace Solroren.Search.Builder;

/// <summary>
/// The parsers are created on first use, so a parser can take the collection that holds it.
/// </summary>
public class SearchParserCollection : BuilderCollectionBase<ISearchParser>
{
    public SearchParserCollection(Func<IEnumerable<ISearchParser>> items)
        : base(items)
    {
    }
}
