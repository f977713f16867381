/*
 * Gives the site's Solroren settings, such as whether search is enabled.
 */
namespace Solroren.Content.Services;

public interface ISolrorenSettingsService
{
    SolrorenSettings GetAppSettings();
}
