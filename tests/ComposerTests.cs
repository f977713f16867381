/*
 * Checks what the Solroren composer registers on a real Umbraco builder, and that a later composer
 * can change its parser list and the parser service follows that change.
 */
using Examine;
using Microsoft.Extensions.DependencyInjection;
using Moq;
using Solroren.Content.Services;
using Solroren.Search.Builder;
using Solroren.Search.SearchParsers;
using Solroren.Search.Services;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using static Solroren.Search.Tests.TestSite;

namespace Solroren.Search.Tests;

public class ComposerTests
{
    [Fact]
    public void Composer_registers_the_seven_parsers_the_services_and_the_component()
    {
        var hasComponent = false;
        // The callback runs after the Solroren composer, so it sees the component that composer
        // added; passing any callback also replaces TestSite's default composer, so TextParser is
        // not in this list.
        var site = Build(b => hasComponent = b.Components().Has<SolrorenSearchComponent>());

        // Types are sorted by name so the check does not depend on registration order.
        Assert.Equal(
            new[]
            {
                typeof(SolrorenDropdownParser), typeof(UmbracoBlockListParser), typeof(UmbracoCheckBoxListParser),
                typeof(UmbracoColorPickerEyeDropperParser), typeof(UmbracoColorPickerParser),
                typeof(UmbracoContentPickerParser), typeof(UmbracoNestedContentParser),
            },
            site.GetRequiredService<SearchParserCollection>().Select(x => x.GetType()).OrderBy(x => x.Name));
        Assert.IsType<SolrorenSearchService>(site.GetRequiredService<ISolrorenSearchService>());
        Assert.IsType<SolrorenSearchParserService>(site.GetRequiredService<ISolrorenSearchParserService>());
        // True because TestSite writes Solroren:Search:Enabled from its enabled argument, which
        // defaults to true.
        Assert.True(site.GetRequiredService<ISolrorenSettingsService>().GetAppSettings().Search.Enabled);
        Assert.True(hasComponent);
    }

    [Fact]
    public void Another_composer_appends_and_removes_parsers()
    {
        // This callback replaces the default one, so TextParser has to be appended here
        // explicitly.
        var site = Build(b => b.SearchParsers().Append<TextParser>().Remove<UmbracoCheckBoxListParser>());
        var page = Page(1, "A", "-1,1",
            Property("title", "Umbraco.TextBox", "Alpha"),
            Property("tags", "Umbraco.CheckBoxList", new[] { "x" })).Object;
        var args = new IndexingItemEventArgs(Mock.Of<IIndex>(), Item(1, "A", "-1,1"));

        var values = site.GetRequiredService<ISolrorenSearchParserService>().Parse(args, page).ValueSet.Values;

        // The value is lowercase although TextParser returns its text unchanged.
        Assert.Equal("alpha", values["Umbraco.TextBox"].Single());
        // With its parser removed, the CheckBoxList property leaves no field at all.
        Assert.False(values.ContainsKey("Umbraco.CheckBoxList"));
        Assert.DoesNotContain(site.GetRequiredService<SearchParserCollection>(), x => x is UmbracoCheckBoxListParser);
    }
}
