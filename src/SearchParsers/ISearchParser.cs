using Solroren.Search.Models;

namespace Solroren.Search.SearchParsers;

/// <summary>
/// Turns the value of one property editor into searchable keywords.
/// </summary>
public interface ISearchParser
{
    string EditorAlias { get; }

    List<SearchParserResult> Parse(object value, Dictionary<string, object>? options = null);
}
