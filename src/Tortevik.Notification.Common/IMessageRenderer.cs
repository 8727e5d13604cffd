using System.Globalization;

namespace Tortevik.Notification.Common;

/// <summary>
/// Message render.
/// </summary>
public interface IMessageRenderer
{
	/// <summary>
	/// Render message.
	/// </summary>
	/// <param name="templateName">Template name.</param>
	/// <param name="model">Template model.</param>
	/// <param name="culture">Culture info.</param>
	/// <returns>Rendered message.</returns>
	string RenderMessage(string templateName, object model, CultureInfo culture = null);

	/// <summary>
	/// Render message.
	/// </summary>
	/// <param name="templateName">Template name.</param>
	/// <param name="model">Template model.</param>
	/// <param name="culture">Culture info.</param>
	/// <param name="cancellationToken">Propagates notification that operations should be canceled.</param>
	/// <returns>Task with rendered message.</returns>
	Task<string> RenderMessageAsync(string templateName, object model, CultureInfo culture = null,
			CancellationToken cancellationToken = default);
}
