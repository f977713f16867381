/*
 * Rewrites the values Examine is about to index for one content item. Each property with a
 * registered parser is converted and parsed. The results are merged into a lowercase
 * searchableKeywords field plus one field per editor alias. The shared ParsedNodes set is reset
 * first and the item itself is marked, so content picker parsing within this item cannot loop back
 * to it. The new fields replace any existing fields of the same name, and the same args instance
 * is updated through SetValues and returned.
 */
using Solroren.Search.Builder;
using Solroren.Search.Helpers;
using Solroren.Search.Models;
using Solroren.Search.SearchParsers;
using Examine;
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Extensions;

namespace Solroren.Search.Services;

public class SolrorenSearchParserService : ISolrorenSearchParserService
{
    private readonly SearchParserCollection _searchParserCollection;
    private readonly IPublishedValueFallback _publishedValueFallback;
    private readonly ILogger<SolrorenSearchParserService> _logger;

    public SolrorenSearchParserService(
        SearchParserCollection searchParserCollection,
        IPublishedValueFallback publishedValueFallback,
        ILogger<SolrorenSearchParserService> logger
        )
    {
        _searchParserCollection = searchParserCollection;
        _publishedValueFallback = publishedValueFallback;
        _logger = logger;
    }


    public IndexingItemEventArgs Parse(IndexingItemEventArgs args, IPublishedContent content)
    {
        // Without this reset, nodes recorded while an earlier item was indexed would be skipped by
        // the content picker parser for this item.
        ParsedNodes.Reset();

        try
        {
            var results = new List<SearchParserResult>();
            if (content.Properties.Any())
            {
                foreach (var property in content.Properties)
                {
                    var searchParser = _searchParserCollection.FirstOrDefault(x => x.EditorAlias.Equals(property.PropertyType.EditorAlias));
                    if (searchParser is not null)
                    {
                        // Recording the root item lets a picker that points back at it return
                        // nothing instead of parsing it again.
                        ParsedNodes.AddNode(content.Id);
                        var options = new Dictionary<string, object>() {
                            {  "PropertyAlias", property.Alias },
                            { "ContentId", content.Id },
                        };
                        object? value = null;
                        // A property whose conversion throws is logged and skipped, so the
                        // remaining properties are still parsed.
                        try {
                            value = property.Value(_publishedValueFallback);
                        }
                        catch (Exception e)
                        {
                            value = property.GetSourceValue();
                            _logger.LogWarning(e, "Could not parse property {PropertyAlias} : {ContentTypeAlias}", property.Alias, content.ContentType.Alias);
                            continue;
                        }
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

            // Example: results (X, "Red"), (X, "Blue") and (Y, "") give searchableKeywords "red
            // blue " and fields X = "red blue" and Y = "". Keywords for an alias that repeats in
            // the results are joined with a space.
            var allKeywords = new List<string>();
            var keywordsDictionary = new Dictionary<string, string>();
            if (results.Any())
            {

                foreach (var result in results)
                {
                    // ToLower uses the current culture.
                    allKeywords.Add(result.Keywords.ToLower());
                    if (!keywordsDictionary.ContainsKey(result.EditorAlias))
                    {
                        keywordsDictionary.Add(result.EditorAlias, result.Keywords.ToLower());
                    }
                    else
                    {
                        keywordsDictionary[result.EditorAlias] = keywordsDictionary[result.EditorAlias] + " " + result.Keywords.ToLower();
                    }
                }
            }

            // The values are copied into a dictionary of lists so that fields can be removed and
            // added before being written back.
            var values = args.ValueSet.Values.ToDictionary(x => x.Key, x => x.Value.ToList());

            // Any existing searchableKeywords value is discarded rather than merged.
            if (values.ContainsKey("searchableKeywords"))
            {
                values.Remove("searchableKeywords");
            }
            values.Add("searchableKeywords", new List<object>() { string.Join(' ', allKeywords) });



            if (keywordsDictionary.Any())
            {
                foreach (var key in keywordsDictionary.Keys)
                {
                    // A field named like an editor alias overwrites an existing field of the same
                    // name.
                    if (values.ContainsKey(key))
                    {
                        values.Remove(key);
                    }
                    values.Add(key, new List<object>() { keywordsDictionary[key] });
                }
            }


            // This is the last step of the try, so any earlier exception leaves the values in args
            // unchanged.
            args.SetValues(values.ToDictionary(x => x.Key, x => x.Value.AsEnumerable()));
        }
        catch (Exception ex)
        {
            // Failures are only logged, and args is returned either way.
            _logger.LogError(ex, "Parse: Exception: {0} | Message: {1} | Stack Trace: {2}",
                     ex.InnerException != null ? ex.InnerException.ToString() : "",
                     ex.Message != null ? ex.Message.ToString() : "",
                     ex.StackTrace);
        }

        return args;

    }
}
