/*
 * Keywords one parser drew from a value, tagged with an editor alias.
 */
namespace Solroren.Search.Models;

public class SearchParserResult
{
    public string EditorAlias { get; set; } = string.Empty;

    public string Keywords { get; set; } = string.Empty;
}
