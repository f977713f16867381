/*
 * Extracts search keywords from a picked content node by parsing each of its properties with the
 * parser registered for that property's editor alias. The shared ParsedNodes set records every
 * node visited, and the parser service resets it once per indexed item. Within one item, a node
 * already visited is therefore skipped. This stops pickers that point back at each other from
 * recursing forever, and a node picked twice contributes only once. Errors while the properties
 * are parsed are logged, and the results gathered so far are returned.
 */
using Umbraco.Cms.Core.Models.PublishedContent;
using Microsoft.Extensions.Logging;
using Umbraco.Extensions;
using Solroren.Search.Helpers;
using Solroren.Search.Builder;
using Solroren.Search.Models;

namespace Solroren.Search.SearchParsers;

public class UmbracoContentPickerParser : ISearchParser
{
    private readonly SearchParserCollection _searchParserCollection;
    private readonly IPublishedValueFallback _publishedValueFallback;
    private readonly ILogger<UmbracoContentPickerParser> _logger;

    public string EditorAlias => "Umbraco.ContentPicker";

    public UmbracoContentPickerParser(
        SearchParserCollection searchParserCollection,
        IPublishedValueFallback publishedValueFallback,
        ILogger<UmbracoContentPickerParser> logger)
    {
        _searchParserCollection = searchParserCollection;
        _publishedValueFallback = publishedValueFallback;
        _logger = logger;
    }

    public List<SearchParserResult> Parse(object value, Dictionary<string, object> options = null)
    {
        // Any value that isn't IPublishedContent throws InvalidCastException here, before the try
        // in ContentParse, so the caller receives the exception.
        var picked = (IPublishedContent)value;
        return ContentParse(picked);
    }
    public List<SearchParserResult> ContentParse(IPublishedContent content)
    {
        var results = new List<SearchParserResult>();
        // Example: page 1050 picks 1102, which picks 1050 again; on the second visit 1050 is
        // already recorded, so an empty list comes back.
        if (ParsedNodes.GetNodes().Contains(content.Id))
        {
            return results;
        }

        // The node is recorded before its properties are walked, so nested pickers that reach this
        // node again will see it.
        ParsedNodes.AddNode(content.Id);

        // An exception stops the property loop at that point, but results gathered earlier are
        // kept.
        try
        {
            if (content.Properties.Any())
            {
                foreach (var property in content.Properties)
                {
                    var searchParser = _searchParserCollection.FirstOrDefault(x => x.EditorAlias.Equals(property.PropertyType.EditorAlias));
                    if (searchParser is not null)
                    {
                        var options = new Dictionary<string, object>() {
                            {  "PropertyAlias", property.Alias },
                            { "ContentId", content.Id },
                        };

                        var value = property.Value(_publishedValueFallback);

                        if (value is not null)
                        {
                            var result = searchParser.Parse(value);
                            results.AddRange(result);
                        }


                    }
                    else
                    {
                        _logger.LogWarning("Solroren: No search parser implemented for editor: " + property.PropertyType.EditorAlias);
                    }

                }
            }

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Solroren: Search Parse Exception: {0} | Message: {1} | Stack Trace: {2}",
                        ex.InnerException != null ? ex.InnerException.ToString() : "",
                        ex.Message != null ? ex.Message.ToString() : "",
                        ex.StackTrace);
        }

        return results;
    }

}
