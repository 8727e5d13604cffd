using System.Globalization;

namespace Tortevik.Notification.Common;

/// <summary>
/// Template provider.
/// </summary>
public interface ITemplateProvider
{
	/// <summary>
	/// Get template.
	/// </summary>
	/// <param name="templateName">Name of the source.</param>
	/// <param name="culture">Culture info.</param>
	/// <returns>Template text.</returns>
	string GetTemplate(string templateName, CultureInfo culture);

	/// <summary>
	/// Get template asynchronously.
	/// </summary>
	/// <param name="templateName">Name of the source.</param>
	/// <param name="culture">Culture info.</param>
	/// <param name="cancellationToken">Propagates notification that operations should be canceled.</param>
	/// <returns>Task with template text.</returns>
	Task<string> GetTemplateAsync(string templateName, CultureInfo culture, CancellationToken cancellationToken = default);
}
