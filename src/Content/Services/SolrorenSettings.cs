namespace Solroren.Content.Services;

/// <summary>
/// The site's configuration section "Solroren".
/// </summary>
public class SolrorenSettings
{
    public SolrorenSearchSettings Search { get; set; } = new();
}

public class SolrorenSearchSettings
{
    public bool Enabled { get; set; }
}
