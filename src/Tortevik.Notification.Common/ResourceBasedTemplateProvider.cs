/*
 * Looks up a named template for a culture across a list of resource managers and returns it as
 * text. Managers are tried in order, and the first one that yields a non-null value wins. Within
 * each manager, the culture's resource set is scanned for an exact key, then GetString and then
 * GetObject are tried. String values are returned unchanged and byte arrays are decoded as UTF-8.
 * The asynchronous method runs the same synchronous lookup inside a task.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;
using System.Text;

using Microsoft.Extensions.Logging;

using Tortevik.Utils;

namespace Tortevik.Notification.Common;

/// <summary>
/// Template provider base on resources.
/// </summary>
/// <param name="resources">Collection of resource managers.</param>
/// <param name="logger">Logger.</param>
public class ResourceBasedTemplateProvider(IEnumerable<ResourceManager> resources, ILogger logger) : ITemplateProvider
{
	#region Fields

	/// <summary>
	/// A null or empty collection is rejected at construction, since the list pattern needs at
	/// least one element; the lookup loop therefore always has a manager to try.
	/// </summary>
	private readonly ResourceManager[] _resources = resources?.ToArrayIfNotArray() is [_, ..] value
		? value
		: throw new ArgumentException("Argument is null or empty list.", nameof(resources));

	#endregion

	#region Properties

	/// <summary>
	/// Logger.
	/// </summary>
	protected ILogger Logger { get; } = logger;

	#endregion

	#region Methods

	private bool TryGetResourceValue(string templateName, CultureInfo culture, [NotNullWhen(true)] out object value, CancellationToken cancellationToken = default)
	{
		Logger?.LogTrace("Trying to get template \"{template}\" for culture \"{culture}\" from resources.", templateName, culture.Name);
		value = null;

		foreach (var resource in _resources)
		{
			Logger?.LogTrace("Trying to get from \"{resource}\".", resource);

			// With createIfNotExists and tryParents both true, a missing specific culture falls
			// back through its parents, for example from "nb-NO" to "nb" and then to the neutral
			// resources.
			var resourceSet = resource.GetResourceSet(culture, true, true);
			if (resourceSet is not null)
			{
				foreach (DictionaryEntry kv in resourceSet)
				{
					// Object.Equals makes this an exact, case-sensitive match for string keys.
					if (Equals(kv.Key, templateName))
					{
						value = kv.Value;
						break;
					}

					cancellationToken.ThrowIfCancellationRequested();
				}
			}

			if (value is null)
			{
				try
				{
					// GetString throws InvalidOperationException when the resource is not a
					// string; the exception is swallowed so that GetObject can still fetch it.
					value = resource.GetString(templateName, culture);
				}
				catch (InvalidOperationException)
				{
				}
			}

			if (value is null)
			{
				try
				{
					value = resource.GetObject(templateName, culture);
				}
				catch (InvalidOperationException)
				{
				}
			}

			// Later managers are never consulted once a value is found.
			if (value is not null)
				break;

			cancellationToken.ThrowIfCancellationRequested();
		}

		return value is not null;
	}

	private string GetTemplateAsString(string templateName, CultureInfo culture, CancellationToken cancellationToken = default)
	{
		if (!TryGetResourceValue(templateName, culture, out var template, cancellationToken))
			throw new Exception($"Template '{templateName}' not found.");

		cancellationToken.ThrowIfCancellationRequested();

		// Only string and byte[] resources are accepted; a stream or any other type throws here.
		return template switch
		{
			string value => value,
			byte[] value => Encoding.UTF8.GetString(value),
			_ => throw new Exception($"Unexpected resource type '{template.GetType()}'."),
		};
	}

	/// <summary>
	/// Get template.
	/// </summary>
	/// <param name="templateName">Name of the source.</param>
	/// <param name="culture">Culture info.</param>
	/// <returns>Template text.</returns>
	public string GetTemplate(string templateName, CultureInfo culture) => GetTemplateAsString(templateName, culture);

	/// <summary>
	/// Get template asynchronously.
	/// </summary>
	/// <param name="templateName">Name of the source.</param>
	/// <param name="culture">Culture info.</param>
	/// <param name="cancellationToken">Propagates notification that operations should be canceled.</param>
	/// <returns>Task with template text.</returns>
	public Task<string> GetTemplateAsync(string templateName, CultureInfo culture, CancellationToken cancellationToken = default)
		=> Task.Factory.StartNew(state =>
				{
					// The arguments travel as a state tuple instead of being captured, and the
					// same token can cancel the task before it starts.
					var (name, cultureInfo, ct) = ((string, CultureInfo, CancellationToken))state;
					return GetTemplateAsString(name, cultureInfo, ct);
				},
				new ValueTuple<string, CultureInfo, CancellationToken>(templateName, culture, cancellationToken),
				cancellationToken
			);

	#endregion
	}
