/*
 * Extracts search keywords from a block list. For each block's content element, it runs the parser
 * registered for each property's editor alias and concatenates every result. Parsers come from the
 * shared collection, which also holds this parser, so nested block lists are parsed recursively.
 * Block settings are not read, and options are not passed on. Nothing here tracks visited nodes or
 * catches exceptions, so a nested parser that throws aborts the whole call.
 */
using Umbraco.Cms.Core.Models.Blocks;
using Umbraco.Cms.Core.Models.PublishedContent;
using Microsoft.Extensions.Logging;
using Umbraco.Extensions;
using Solroren.Search.Builder;
using Solroren.Search.Models;

namespace Solroren.Search.SearchParsers;

public class UmbracoBlockListParser : ISearchParser
{
    /// <summary>
    /// Searched by editor alias for every property; it includes this parser itself, because the
    /// composer registers every ISearchParser class in the assembly.
    /// </summary>
    private readonly SearchParserCollection _searchParserCollection;
    private readonly IPublishedValueFallback _publishedValueFallback;
    private readonly ILogger<UmbracoBlockListParser> _logger;

    public string EditorAlias => "Umbraco.BlockList";

    public UmbracoBlockListParser(
        SearchParserCollection searchParserCollection,
        IPublishedValueFallback publishedValueFallback,
        ILogger<UmbracoBlockListParser> logger)
    {
        _searchParserCollection = searchParserCollection;
        _publishedValueFallback = publishedValueFallback;
        _logger = logger;
    }

    public List<SearchParserResult> Parse(object value, Dictionary<string, object> options = null)
    {
        var results = new List<SearchParserResult>();

        // A direct cast, so any value that is not a BlockListModel throws InvalidCastException.
        var blockListModel = (BlockListModel)value;

        if (blockListModel.Any())
        {
            foreach (var item in blockListModel)
            {
                results.AddRange(ParseItem(item));
            }
        }

        return results;
    }

    private List<SearchParserResult> ParseItem(BlockListItem? item)
    {
        var results = new List<SearchParserResult>();
        var content = item.Content;
        // A block without a content element adds nothing.
        if (content is null)
        {
            return results;
        }
        
        if (content.Properties.Any())
        {
            foreach (var property in content.Properties)
            {
                // The first parser whose alias equals the property's editor alias wins, using
                // ordinal, case-sensitive comparison.
                var searchParser = _searchParserCollection.FirstOrDefault(x => x.EditorAlias.Equals(property.PropertyType.EditorAlias));
                if (searchParser is not null)
                {
                    // The value is converted through the published value fallback, and null values
                    // are skipped so that parsers never receive null.
                    var value = property.Value(_publishedValueFallback);
                    if (value is not null)
                    {
                        var result = searchParser.Parse(value);
                        results.AddRange(result);
                    }
                }
                else
                {
                    _logger.LogWarning("No parser implemented for editor: " + property.PropertyType.EditorAlias);
                }

            }
        }

        return results;
    }
}
