/*
 * Hooks the content parser into Examine indexing at startup. When search is enabled in the app
 * settings, it subscribes to the TransformingIndexValues event of ExternalIndex. For each item
 * being indexed whose id is an integer, it looks up the item in the published cache inside a scope
 * and an ensured Umbraco context. It then passes the event args to the parser service, which
 * rewrites them in place. Errors while the index is looked up and inside the handler are logged,
 * not rethrown.
 */
using Solroren.Search.Services;
using Examine;
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.Web;
using Umbraco.Cms.Infrastructure.Scoping;
using Solroren.Content.Services;

namespace Solroren.Search
{
    [Weight(200)]
    public class SolrorenSearchComponent : IAsyncComponent
    {
        private readonly ISolrorenSearchParserService _searchParserService;
        private readonly IUmbracoContextFactory _umbracoContextFactory;
        private readonly IScopeProvider _scopeProvider;
        private readonly IExamineManager _examineManager;
        private readonly ILogger<SolrorenSearchComponent> _logger;
        private readonly ISolrorenSettingsService _solrorenSettings;

        public SolrorenSearchComponent(
            ISolrorenSearchParserService searchParserService,
            IUmbracoContextFactory umbracoContextFactory,
            IExamineManager examineManager,
            ILogger<SolrorenSearchComponent> logger,
            IScopeProvider scopeProvider,
            ISolrorenSettingsService solrorenSettings)
        {
            _searchParserService = searchParserService;
            _umbracoContextFactory = umbracoContextFactory;
            _examineManager = examineManager ?? throw new ArgumentNullException(nameof(examineManager));
            _scopeProvider = scopeProvider;
            _logger = logger;
            _solrorenSettings = solrorenSettings;
        }

        public void Initialize()
        {

            // When search is disabled, no handler is attached, so indexed values stay as Examine
            // produced them.
            if (!_solrorenSettings.GetAppSettings().Search.Enabled)
            {
                _logger.LogInformation("Solroren.Search Disabled");
                return;
            }
            _logger.LogInformation("Solroren.Search Enabled");

            try
            {
                // Both failures below land in the catch, which only logs, so startup continues
                // without keyword parsing.
                if (!_examineManager.TryGetIndex("ExternalIndex", out var index))
                {
                    throw new InvalidOperationException("No index found by name ExternalIndex");
                }

                if (index is not BaseIndexProvider baseIndex)
                {
                    throw new InvalidOperationException("Could not cast");
                }

                // The handler runs for each item the index is about to write, so its values can be
                // changed first.
                baseIndex.TransformingIndexValues += IndexProviderTransformingIndexValues;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Initialize: Exception: {0} | Message: {1} | Stack Trace: {2}",
             ex.InnerException != null ? ex.InnerException.ToString() : "",
             ex.Message != null ? ex.Message.ToString() : "",
             ex.StackTrace);
            }
        }

        private void IndexProviderTransformingIndexValues(object? sender, IndexingItemEventArgs args)
        {
            try
            {
                // Value sets whose id is not an integer are left unchanged.
                if (int.TryParse(args.ValueSet.Id, out var parsedId))
                {
                    // Indexing can run outside a web request, so a scope and an Umbraco context
                    // are set up here for the cache lookup.
                    using var scope = _scopeProvider.CreateScope(autoComplete: true);
                    using var reference = _umbracoContextFactory.EnsureUmbracoContext();

                    // Items not found in the published cache keep their values unchanged.
                    if (reference?.UmbracoContext?.Content?.GetById(parsedId) is { } content)
                    {
                        // The return value is not needed, because Parse updates args itself.
                        _searchParserService.Parse(args, content);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "IndexProviderTransformingIndexValues: Exception: {0} | Message: {1} | Stack Trace: {2}",
           ex.InnerException != null ? ex.InnerException.ToString() : "",
           ex.Message != null ? ex.Message.ToString() : "",
           ex.StackTrace);
            }

        }

        public void Terminate()
        {
        }

        /// <summary>
        /// Both async methods delegate to the synchronous ones and ignore the restart flag and the
        /// token.
        /// </summary>
        public Task InitializeAsync(bool isRestarting, CancellationToken cancellationToken)
        {
            Initialize();
            return Task.CompletedTask;
        }

        public Task TerminateAsync(bool isRestarting, CancellationToken cancellationToken)
        {
            Terminate();
            return Task.CompletedTask;
        }
    }
}
