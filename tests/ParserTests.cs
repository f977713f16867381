/*
 * Runs the parser service and single parsers over mocked pages and elements; the default TestSite
 * build appends TextParser, so text boxes are handled, and each case checks the searchableKeywords
 * and per-editor fields written.
 */
using Examine;
using Microsoft.Extensions.DependencyInjection;
using Moq;
using Solroren.Search.Builder;
using Solroren.Search.Services;
using Umbraco.Cms.Core.Models.Blocks;
using Umbraco.Cms.Core.Models.PublishedContent;
using static Solroren.Search.Tests.TestSite;

namespace Solroren.Search.Tests;

public class ParserTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own container.
    /// </summary>
    private readonly IServiceProvider _site = Build();

    private IReadOnlyDictionary<string, IReadOnlyList<object>> Index(IPublishedContent page, string? existingKeywords = null)
    {
        // The value set starts as the index would hand it over: id, nodeName, path and, only if
        // given, old searchableKeywords.
        var args = new IndexingItemEventArgs(Mock.Of<IIndex>(), Item(page.Id, page.Name, page.Path, existingKeywords));
        return _site.GetRequiredService<ISolrorenSearchParserService>().Parse(args, page).ValueSet.Values;
    }

    [Fact]
    public void Parser_service_writes_keywords_and_one_field_per_editor_replacing_existing_keywords()
    {
        var page = Page(1, "A", "-1,1",
            Property("title", "Umbraco.TextBox", "Red"),
            Property("subtitle", "Umbraco.TextBox", "Blue"),
            Property("colour", "Umbraco.ColorPicker", "ff0000"),
            Property("unknown", "Some.Editor", "Green")).Object;

        var values = Index(page, existingKeywords: "stale");

        // The handled values come back as red, blue and an empty colour result separated by
        // spaces, hence the trailing space; the unknown editor adds nothing and the stale keywords
        // are gone.
        Assert.Equal("red blue ", values["searchableKeywords"].Single());
        Assert.Equal("red blue", values["Umbraco.TextBox"].Single());
        // The colour picker field is present but empty for this value.
        Assert.Equal("", values["Umbraco.ColorPicker"].Single());
        Assert.Equal("A", values["nodeName"].Single());
    }

    [Fact]
    public void Property_that_fails_to_convert_is_skipped_and_the_rest_kept()
    {
        var broken = new Mock<IPublishedProperty>();
        broken.Setup(x => x.PropertyType).Returns(Mock.Of<IPublishedPropertyType>(t => t.EditorAlias == "Umbraco.TextBox"));
        // HasValue throws, so reading this property fails; the test expects it to be skipped and
        // the next property still read.
        broken.Setup(x => x.HasValue(It.IsAny<string?>(), It.IsAny<string?>())).Throws<InvalidOperationException>();
        var page = Page(1, "A", "-1,1", broken.Object, Property("title", "Umbraco.TextBox", "Kept")).Object;

        Assert.Equal("kept", Index(page)["searchableKeywords"].Single());
    }

    [Fact]
    public void Content_picker_cycle_ends_and_takes_each_page_once()
    {
        var a = Page(1, "A", "-1,1");
        var b = Page(2, "B", "-1,2");
        // Properties are set after both mocks exist so each page can pick the other, making a
        // cycle from A to B and back.
        a.Setup(x => x.Properties).Returns([Property("title", "Umbraco.TextBox", "Alpha"), Property("related", "Umbraco.ContentPicker", b.Object)]);
        b.Setup(x => x.Properties).Returns([Property("title", "Umbraco.TextBox", "Bravo"), Property("related", "Umbraco.ContentPicker", a.Object)]);

        Assert.Equal("alpha bravo", Index(a.Object)["searchableKeywords"].Single());
        // The run from B gives its own text first, then A's, each once, so pages visited in the
        // earlier run do not carry over.
        Assert.Equal("bravo alpha", Index(b.Object)["searchableKeywords"].Single());
    }

    [Fact]
    public void Block_list_parses_each_blocks_properties_through_the_collection()
    {
        var inner = new BlockListModel([new BlockListItem(Guid.NewGuid(), Element(Property("text", "Umbraco.TextBox", "Durian")), null, null)]);
        var blocks = new BlockListModel(
        [
            new BlockListItem(Guid.NewGuid(), Element(Property("text", "Umbraco.TextBox", "Delta")), null, null),
            new BlockListItem(Guid.NewGuid(), Element(Property("nested", "Umbraco.BlockList", inner)), null, null),
        ]);
        var page = Page(1, "C", "-1,1", Property("blocks", "Umbraco.BlockList", blocks)).Object;

        // A block list inside a block is parsed too, so Durian from the inner list follows Delta.
        Assert.Equal("delta durian", Index(page)["searchableKeywords"].Single());
    }

    [Fact]
    public void Nested_content_flattens_a_list_or_a_single_element_into_one_result()
    {
        // The parser is called directly, without the service, so its keywords keep their case.
        var nested = _site.GetRequiredService<SearchParserCollection>().Single(x => x.EditorAlias == "Umbraco.NestedContent");
        var first = Element(Property("text", "Umbraco.TextBox", "Delta"), Property("colour", "Umbraco.ColorPicker", "ff0000"));
        var second = Element(Property("text", "Umbraco.TextBox", "Durian"));

        var list = nested.Parse(new List<IPublishedElement> { first, second });
        var single = nested.Parse(second);

        // All elements of the list give one result under the nested content alias, with their
        // texts joined by a space.
        Assert.Equal(("Umbraco.NestedContent", "Delta Durian"), (list.Single().EditorAlias, list.Single().Keywords));
        Assert.Equal("Durian", single.Single().Keywords);
        // A value that is neither an element nor a list of them still gives one result, with empty
        // keywords.
        Assert.Equal("", nested.Parse(42).Single().Keywords);
    }
}
