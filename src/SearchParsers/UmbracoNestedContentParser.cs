/*
 * Turns a nested-content value, either a list of elements or a single element, into one search
 * result whose keywords are text gathered from each element's properties. Parse unwraps the value
 * and passes each element to ParseItem. ParseItem finds a parser by each property's editor alias,
 * resolves the property's value through the injected fallback, and collects the non-blank
 * keywords. Keywords keep element order, then property order.
 */
using Solroren.Search.Builder;
using Microsoft.Extensions.Logging;
using Solroren.Search.Models;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Extensions;

namespace Solroren.Search.SearchParsers;

/// <summary>
/// Flattens nested-content values into one result of space-separated keywords by delegating each
/// property to the parser registered for its editor alias, so the collection may hold this parser too and
/// recurse into deeper nesting.
/// </summary>
public class UmbracoNestedContentParser : ISearchParser
{
    /// <summary>
    /// Parsers are matched to a property by editor alias, so a nested property of this same alias
    /// comes back here.
    /// </summary>
    private readonly SearchParserCollection _searchParserCollection;
    private readonly IPublishedValueFallback _publishedValueFallback;
    private readonly ILogger<UmbracoNestedContentParser> _logger;

    public string EditorAlias => "Umbraco.NestedContent";

    public UmbracoNestedContentParser(
        SearchParserCollection searchParserCollection,
        IPublishedValueFallback publishedValueFallback,
        ILogger<UmbracoNestedContentParser> logger )
    {
        _searchParserCollection = searchParserCollection;
        _publishedValueFallback = publishedValueFallback;
        _logger = logger;
    }

    /// <summary>
    /// Returns exactly one result every time; when nothing parses, its keywords are an empty
    /// string.
    /// </summary>
    public List<SearchParserResult> Parse( object value, Dictionary<string, object>? options = null )
    {

        var parts = new List<string>();

        // Any value that is neither a list nor a single element yields empty keywords.
        if ( value is IEnumerable<IPublishedElement> propertyValue )
        {
            var items = propertyValue.ToList();

            if ( items.Any() )
            {
                foreach ( var nestedContentModel in items )
                {
                    parts.AddRange( ParseItem( nestedContentModel ) );
                }
            }
        }
        else if ( value is IPublishedElement propertyValueModel )
        {
            parts.AddRange( ParseItem( propertyValueModel ) );
        }

        // Each part is joined with one space: elements giving "a b" and "c" produce "a b c".
        return [new SearchParserResult { EditorAlias = EditorAlias, Keywords = string.Join( ' ', parts ) }];
    }

    private List<string> ParseItem( IPublishedElement? content )
    {
        var parts = new List<string>();

        if ( content is null )
        {
            return parts;
        }

        if ( content.Properties.Any() )
        {
            foreach ( IPublishedProperty? property in content.Properties )
            {
                // string.Equals is ordinal and case-sensitive, and the first parser in collection
                // order wins.
                ISearchParser? parser = _searchParserCollection.FirstOrDefault( x =>
                    x.EditorAlias.Equals( property.PropertyType.EditorAlias ) );

                if ( parser is not null )
                {
                    object? propertyValue = property.Value( _publishedValueFallback );

                    if ( propertyValue is not null )
                    {
                        // Keywords of all returned results are joined, with blank ones dropped; a
                        // wholly blank outcome adds nothing.
                        string? parsed = string.Join( ' ', parser.Parse( propertyValue ).Select( x => x.Keywords )
                            .Where( x => !x.IsNullOrWhiteSpace() ) );
                        if ( !parsed.IsNullOrWhiteSpace() )
                        {
                            parts.Add( parsed );
                        }
                    }
                }
                else
                {
                    // An unmatched property is logged and skipped, so the rest of the element is
                    // still parsed.
                    _logger.LogWarning( "No parser implemented for editor: " + property.PropertyType.EditorAlias );
                }
            }
        }

        return parts;
    }
}
