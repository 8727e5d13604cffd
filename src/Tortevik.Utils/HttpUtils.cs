/*
 * Supplies pieces for configuring an HttpClient handler and reading headers. The certificate
 * callback accepts a host name mismatch when the host matches a Subject Alternative Name entry,
 * exactly or through a one-level wildcard. GetHttpHanlderConnectCallback turns optional read and
 * write timeouts into milliseconds once and returns a connect callback that opens a TCP socket for
 * each connection. The header helpers look in content headers first and then in message headers,
 * and skip content when a request has none.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Tortevik.Utils;

#region socket handler stuff

/// <summary>
/// HTTP Utils
/// </summary>
public static partial class HttpUtils
{
	/// <summary>
	/// A null timeout means 90 seconds; zero or a negative value means no timeout.
	/// </summary>
	public class ConnectCallbackOptions
	{
		public TimeSpan? ReadTimeout { get; init; }

		public TimeSpan? WriteTimeout { get; init; }
	}

	#region regex

	[GeneratedRegex(@"^[^=:]+[=:]", RegexOptions.Singleline)]
	private static partial Regex GetRegex();

	#endregion regex

	public static bool RemoteCertificateValidationCallback(object sender, X509Certificate? certificate, X509Chain? _, SslPolicyErrors sslPolicyErrors)
	{
		// Only a lone name-mismatch error is reconsidered; any other error or combination of
		// errors reaches the final check and is rejected.
		if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch
			&& certificate is X509Certificate2 cert
			&& sender is SslStream stream)
		{
			var host = stream.TargetHostName;
			const string SAN = "2.5.29.17";
			X509Extension? sanExtension = cert.Extensions[SAN];
			if (sanExtension != null)
			{
				var decodedSAN = new AsnEncodedData(sanExtension.Oid!, sanExtension.RawData);
				// Each comma-separated entry loses everything up to its first = or :, leaving just
				// the name or address.
				var hostNames =
					decodedSAN.Format(false)
						.Split([','], StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
						.Select(p => GetRegex().Replace(p, string.Empty));

				return hostNames.Any(p =>
				{
					// "*.example.com" becomes ^[^.]+\.example\.com$, so "a.example.com" matches
					// but "example.com" and "a.b.example.com" do not; other entries must equal the
					// host, ignoring case.
					var pattern =
						p.StartsWith("*.")
						? $"^[^.]+{Regex.Escape(p[1..p.Length])}$"
						: $"^{Regex.Escape(p)}$";

					return
						Regex.IsMatch(host, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
				});
			}
		}

		return sslPolicyErrors == SslPolicyErrors.None;
	}

	const int DefaultRequestReadWriteTimeout = 90000;

	/// <summary>
	/// For example, 30 seconds gives 30000, zero or negative gives Timeout.Infinite (-1), and null
	/// gives the default.
	/// </summary>
	static int ToMillisecondsTimeout(TimeSpan? value, int defaultTimeout = DefaultRequestReadWriteTimeout) => value.HasValue ? (value > TimeSpan.Zero ? (int)value.Value.TotalMilliseconds : Timeout.Infinite) : defaultTimeout;

	public static Func<SocketsHttpConnectionContext, CancellationToken, ValueTask<Stream>> GetHttpHanlderConnectCallback(ConnectCallbackOptions? options = default)
	{
		// Timeouts are computed once here and shared by every connection the returned callback
		// opens.
		var readTimeout = ToMillisecondsTimeout(options?.ReadTimeout);
		var writeTimeout = ToMillisecondsTimeout(options?.WriteTimeout);

		return new Func<SocketsHttpConnectionContext, CancellationToken, ValueTask<Stream>>(
			async (context, cancellationToken) =>
			{
				var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);

				try
				{
					// Disables Nagle's algorithm so small writes are sent without waiting to be
					// combined.
					socket.NoDelay = true;
					socket.ReceiveTimeout = readTimeout;
					socket.SendTimeout = writeTimeout;
					await socket.ConnectAsync(context.DnsEndPoint, cancellationToken).ConfigureAwait(false);
					// The stream owns the socket, so disposing the stream closes it; on failure
					// the socket is disposed here and the exception rethrown.
					return new NetworkStream(socket, ownsSocket: true);
				}
				catch
				{
					socket.Dispose();
					throw;
				}
			});
	}
}

#endregion socket handler stuff

#region http responses and requests

public static partial class HttpUtils
{
	#region response

	public static IEnumerable<KeyValuePair<string, IEnumerable<string>>> EnumerateHeaders(this HttpResponseMessage responseMessage)
	{
		foreach (var header in responseMessage.Content.Headers)
			yield return header;
		foreach (var header in responseMessage.Headers)
			yield return header;
	}

	public static bool TryGetHeaderValues(this HttpResponseMessage responseMessage, string name, [NotNullWhen(true)] out IEnumerable<string>? values) =>
		responseMessage.Content.Headers.TryGetValues(name, out values)
		|| responseMessage.Headers.TryGetValues(name, out values);

	public static bool ContainsHeader(this HttpResponseMessage responseMessage, string name) =>
		responseMessage.Content.Headers.Contains(name)
		|| responseMessage.Headers.Contains(name);

	#endregion response

	#region request

	public static IEnumerable<KeyValuePair<string, IEnumerable<string>>> EnumerateHeaders(this HttpRequestMessage requestMessage)
	{
		if (requestMessage.Content != null)
			foreach (var header in requestMessage.Content.Headers)
				yield return header;

		foreach (var header in requestMessage.Headers)
			yield return header;
	}

	/// <summary>
	/// A null request content skips straight to the message headers; when the name is found in
	/// content headers, message headers are never consulted.
	/// </summary>
	public static bool TryGetHeaderValues(this HttpRequestMessage requestMessage, string name, [NotNullWhen(true)] out IEnumerable<string>? values) =>
		requestMessage.Content != null && requestMessage.Content.Headers.TryGetValues(name, out values)
		|| requestMessage.Headers.TryGetValues(name, out values);

	public static bool ContainsHeader(this HttpRequestMessage requestMessage, string name) =>
		requestMessage.Content != null && requestMessage.Content.Headers.Contains(name)
		|| requestMessage.Headers.Contains(name);

	#endregion request
}

#endregion http responses and requests
