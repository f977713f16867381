using Microsoft.Extensions.Configuration;

namespace Solroren.Content.Services;

/// <summary>
/// Reads the settings from the site's configuration section "Solroren".
/// </summary>
public class SolrorenSettingsService : ISolrorenSettingsService
{
    private readonly IConfiguration _configuration;

    public SolrorenSettingsService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public SolrorenSettings GetAppSettings()
        => _configuration.GetSection("Solroren").Get<SolrorenSettings>() ?? new SolrorenSettings();
}
