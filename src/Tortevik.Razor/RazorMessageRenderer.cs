/*
 * Renders Razor templates to strings by fetching template text from an ITemplateProvider,
 * compiling it with RazorEngineCore against the TortevikTemplate base, and caching the compiled
 * result. The synchronous and asynchronous paths mirror each other. The public entry point picks a
 * culture and a fresh DynamicViewBag. The internal render method then gets the compiled template,
 * runs it with the model, view bag and callbacks, and recurses for includes and layouts. The cache
 * is static and shared by every instance, so each instance keeps its entries apart with a scope
 * Guid in the key.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Tortevik.Notification.Common;
using Tortevik.Utils;
using RazorEngineCore;

namespace Tortevik.Razor;

public class RazorMessageRenderer : IMessageRenderer
{
    /// <summary>
    /// Sliding lifetime: an entry unused for 60 minutes is evicted, and each cache hit restarts
    /// that window.
    /// </summary>
    private static readonly TimeSpan CacheItemLifetime = TimeSpan.FromMinutes(60);

    /// <summary>
    /// Static, so compiled templates outlive any one renderer; entries are kept apart per instance
    /// through _cacheScope in the key.
    /// </summary>
    private static readonly MemoryCache _templatesCache =
        new(new MemoryCacheOptions { });

    private readonly ITemplateProvider _templateProvider;
    private readonly Assembly[] _assemblies;
    private readonly ILogger _logger;
    /// <summary>
    /// Created per instance, so two renderers with different providers or assemblies never share
    /// compiled templates for the same name and culture.
    /// </summary>
    private readonly Guid _cacheScope = Guid.NewGuid();

    public RazorMessageRenderer(ITemplateProvider templateProvider, Assembly[] assemblies, ILogger logger)
    {
        this._templateProvider = templateProvider;
        this._assemblies = assemblies;
        this._logger = logger;
    }


    /// <summary>
    /// Templates derive from TortevikTemplate unless another base type is given. Members of
    /// TemplateHelper can be used without qualification, and types from each assembly passed to the
    /// constructor are referenced. A null or empty array adds nothing.
    /// </summary>
    private void BuilderAction(IRazorEngineCompilationOptionsBuilder builder, Type inheritedType = null)
    {
        if (inheritedType != null)
            builder.Inherits(inheritedType);
        else
            builder.Inherits(typeof(TortevikTemplate));

        builder.AddAssemblyReference(typeof(TemplateHelper).Assembly);
        builder.AddUsing(typeof(TemplateHelper).Namespace);

        if (!_assemblies.IsNullOrEmpty())
        {
            foreach (var assembly in _assemblies)
            {
                builder.AddAssemblyReference(assembly);
            }
        }
    }

    /// <summary>
    /// Retrieves from internal cache or creates and caches a new instance of compiled <see cref="TortevikTemplate"/> instance from Razor template string
    /// </summary>
    private IRazorEngineCompiledTemplate<TortevikTemplate> GetCompiledTemplate(
        string templateName, CultureInfo culture)
    {
        // Keyed by template name, culture name and instance scope, so "welcome" in en-US and
        // "welcome" in fr-FR are compiled and cached separately.
        var key = new TemplateCacheKey(templateName, culture, _cacheScope);
        // The factory runs only on a cache miss: it loads the text from the provider, compiles it,
        // and the result is stored under the key.
        return _templatesCache.GetOrCreate(key, entry =>
        {
            entry.SlidingExpiration = CacheItemLifetime;
            _logger?.LogTrace(
                "Retrieving template \"{templateName}\" for culture \"{culture}\". Template provider: \"{templateProvider}\".",
                templateName, culture.Name, _templateProvider);

            var template = _templateProvider.GetTemplate(templateName, culture);
            var engine = new RazorEngine();

            _logger?.LogTrace("Compilling template \"{templateName}\" for culture \"{culture}\".",
                templateName, culture.Name);

            var compiledTemplate = engine.Compile<TortevikTemplate>(template,
                p => BuilderAction(p));

            return compiledTemplate;
        });
    }

    /// <summary>
    /// Retrieves from internal cache or creates and caches a new instance of compiled <see cref="TortevikTemplate"/> instance from Razor template string
    /// </summary>
    private async Task<IRazorEngineCompiledTemplate<TortevikTemplate>> GetCompiledTemplateAsync(
        string templateName, CultureInfo culture, CancellationToken cancellationToken)
    {
        var cacheKey = new TemplateCacheKey(templateName, culture, _cacheScope);
        // Same lookup as the synchronous version, but the provider read and the compilation take
        // the cancellation token. The key has the same shape, so synchronous and asynchronous
        // renders share entries.
        var result = await _templatesCache.GetOrCreateAsync(cacheKey, async entry =>
        {
            entry.SlidingExpiration = CacheItemLifetime;
            _logger?.LogTrace(
                "Retrieving template \"{templateName}\" for culture \"{culture}\". Template provider \"{templateProvider}\".",
                templateName, culture.Name, _templateProvider
            );

            var template = await _templateProvider
                .GetTemplateAsync(templateName, culture, cancellationToken)
                .ConfigureAwait(false);
            var engine = new RazorEngine();

            _logger?.LogTrace("Compilling template \"{templateName}\" for culture \"{culture}\".",
                templateName, culture.Name);
            var compiledTemplate = await engine
                .CompileAsync<TortevikTemplate>(template, p => BuilderAction(p), cancellationToken)
                .ConfigureAwait(false);
            return compiledTemplate;
        }).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Renders a message into string based on specified template name, model and culture. Also applies specified <see cref="DynamicViewBag"/> content.
    /// </summary>
    /// <param name="templateName">Template name to load, e.g. welcome.html, /admin/welcome or /dir1/dir2/dir3/welcome.html</param>
    /// <param name="model">C# object (POCO) used as the model in templates</param>
    /// <param name="culture">Culture used for rendering</param>
    /// <param name="sharedViewBag">Optional shared ViewBag container used by internal rendering</param>
    /// <param name="body">Optional content to render inside the template</param>
    private string RenderMessageInternal(string templateName, object model, CultureInfo culture,
        DynamicViewBag sharedViewBag, object body)
    {
        _logger?.LogDebug(
            "Rendering message by template \"{templateName}\" for culture \"{culture}\". Model: \"{model}\".",
            templateName, culture.Name, model);
        // Kept alive for the whole method, including nested include and layout renders, and
        // disposed on return.
        using var cultureCookie = new CultureHolder(culture);

        var razorTemplate = GetCompiledTemplate(templateName, culture);
        // A null model is replaced by an empty anonymous object, so the wrapper is never handed
        // null.
        var wrappedModel = ModelWrapper.WrapIsNeeded(model ?? new { });

        // Captured from the configure callback because Run returns only the text, and the Layout
        // the template set while running must be read afterwards.
        TortevikTemplate tortevikTemplate = null;
        var parsed = razorTemplate.Run(template =>
        {
            tortevikTemplate = template;
            template.ViewBag = sharedViewBag;
            template.Model = wrappedModel;
            // Each include is rendered recursively with its own model but the same culture and
            // shared view bag, and with no body. Its output is wrapped in RawContent.
            template.IncludeCallback = (n, m) =>
            {
                _logger?.LogTrace("Rendering include \"{includeName}\".", n);
                var includedContent = RenderMessageInternal(n, m, culture, sharedViewBag, null);
                return new RawContent(includedContent);
            };
            // Set only when this call renders a layout; for top-level and include renders the body
            // is null.
            template.RenderBodyCallback = body != null ? () => body : null;
        });

        // Layout chaining: if "welcome" sets Layout to "_main", its output S is wrapped as the
        // body and "_main" is rendered with the same model, so its body callback returns S. A
        // layout that sets its own Layout repeats this step.
        if (!string.IsNullOrEmpty(tortevikTemplate.Layout))
        {
            _logger?.LogTrace("Rendering layout \"{layout}\".", tortevikTemplate.Layout);
            var bodyContent = new RawContent(parsed);
            parsed = RenderMessageInternal(tortevikTemplate.Layout, wrappedModel, culture, sharedViewBag, bodyContent);
        }

        return parsed;
    }

    public string RenderMessage(string templateName, object model, CultureInfo culture = null)
    {
        // A null culture falls back to the current UI culture. Each call starts a fresh view bag
        // that its includes and layouts share.
        return RenderMessageInternal(templateName, model, culture ?? CultureInfo.CurrentUICulture,
            new DynamicViewBag(), null);
    }

    /// <summary>
    /// Asynchronously renders message template using specified model and culture. Also applies specified <see cref="DynamicViewBag"/> content.
    /// </summary>
    private async Task<string> RenderMessageInternalAsync(string templateName, object model, CultureInfo culture,
        DynamicViewBag sharedViewBag, object body, CancellationToken cancellationToken)
    {
        _logger?.LogDebug(
            "Rendering message by template \"{templateName}\" for culture \"{culture}\". Model: \"{model}\".",
            templateName, culture.Name, model);

        using var cultureCookie = new CultureHolder(culture);
        var razorTemplate = await GetCompiledTemplateAsync(templateName, culture, cancellationToken)
            .ConfigureAwait(false);

        var wrappedModel = ModelWrapper.WrapIsNeeded(model ?? new { });

        // Asynchronous counterpart of the include callback in RenderMessageInternal; it passes the
        // same cancellation token down.
        async Task<object> RenderIncludeAsync(string n, object m)
        {
            _logger?.LogTrace("Rendering include \"{includeName}\".", n);
            string includedContent = await RenderMessageInternalAsync(n, m, culture,
                    sharedViewBag, null, cancellationToken)
                .ConfigureAwait(false);
            return new RawContent(includedContent);
        }

        TortevikTemplate tortevikTemplate = null;
        var parsed = await razorTemplate.RunAsync(template =>
        {
            tortevikTemplate = template;
            template.ViewBag = sharedViewBag;
            template.Model = wrappedModel;
            template.IncludeCallback = RenderIncludeAsync;
            template.RenderBodyCallback = body != null ? () => body : null;
        }).ConfigureAwait(false);

        // Layout handling matches the synchronous path, with the token passed through.
        if (!string.IsNullOrEmpty(tortevikTemplate.Layout))
        {
            _logger?.LogTrace("Rendering layout \"{layout}\".", tortevikTemplate.Layout);
            var bodyContent = new RawContent(parsed);
            parsed = await RenderMessageInternalAsync(tortevikTemplate.Layout, wrappedModel, culture,
                    sharedViewBag, bodyContent, cancellationToken)
                .ConfigureAwait(false);
        }

        return parsed;
    }

    public Task<string> RenderMessageAsync(string templateName, object model, CultureInfo culture = null,
        CancellationToken cancellationToken = default)
    {
        // Same defaults as RenderMessage: current UI culture when none is given, and a fresh
        // shared view bag.
        return RenderMessageInternalAsync(templateName, model, culture ?? CultureInfo.CurrentUICulture,
            new DynamicViewBag(), null, cancellationToken);
    }

    /// <summary>
    /// Compared through default struct equality over its three fields. It holds the culture's Name
    /// rather than the CultureInfo object.
    /// </summary>
    private readonly struct TemplateCacheKey
    {
        public TemplateCacheKey(string templateName, CultureInfo culture, Guid providerType)
        {
            TemplateName = templateName;
            Culture = culture.Name;
            // Receives the renderer's _cacheScope.
            ProviderType = providerType;
        }

        public string TemplateName { get; }
        public string Culture { get; }
        public Guid ProviderType { get; }
    }
}
