/*
 * Maps every Umbraco.ColorPicker.EyeDropper value to a single result that carries this editor
 * alias and empty keywords.
 */
using Solroren.Search.Models;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Extensions;

namespace Solroren.Search.SearchParsers;

public class UmbracoColorPickerEyeDropperParser : ISearchParser
{
    public string EditorAlias => "Umbraco.ColorPicker.EyeDropper";

    public List<SearchParserResult> Parse(object value, Dictionary<string, object> options = null)
    {
        var results = new List<SearchParserResult>();
        // Nothing is read from the value, but the result still adds an empty field for this alias
        // when indexing.
        var parserResult = new SearchParserResult() { 
            EditorAlias = EditorAlias,
            Keywords = string.Empty
        };

        results.Add(parserResult);
        return results;
    }
}
