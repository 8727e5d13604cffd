/*
 * Posts a SlackMessage to an incoming webhook URL. SendMessageAsync validates the message,
 * serializes it with SlackUtils.JsonSerializerOptions and sends it through
 * RestHelper.RequestHeadersAsync, using GetRetryDelay to choose delays. A failed response is then
 * turned into a SlackApiException that carries the plain-text or HTML body when it can be read.
 * Requests use the caller's HttpClient until Dispose clears it; after that they use a static
 * client shared by all instances.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Mime;
using System.Net.Security;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Tortevik.Rest;
using Tortevik.Utils;
using Tortevik.Utils.Json;

namespace Tortevik.Slack
{
    /// <summary>
    /// Represents a Slack Incoming Webhook client.
    /// </summary>
    public sealed class SlackIncomingWebhookClient : IDisposable
    {
        // One per application ... https://learn.microsoft.com/en-us/dotnet/fundamentals/networking/http/httpclient-guidelines#httpclient-and-lifetimes
        private static HttpClient? _defaultHttpClient;
        /// <summary>
        /// Null only after Dispose, which makes GetHttpClient fall back to the shared static
        /// client.
        /// </summary>
        private HttpClient? _httpClient;

        /// <summary>
        /// Optional; when null, failures to read an error body are not logged.
        /// </summary>
        private readonly ILogger? _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SlackIncomingWebhookClient"/> class.
        /// </summary>
        /// <param name="webhookUrl">The URL of an Slack Incoming Webhook</param>
        /// <param name="httpClient">The <see cref="HttpClient"/> instance. If not provided, default HTTP client will be used.</param>
        /// <remarks>
        /// You can create an Incoming Webhook by setting it up in your Slack workspace settings.
        /// For more details see the <see href="https://api.slack.com/messaging/webhooks">Slack documentation</see>.
        /// </remarks>
        public SlackIncomingWebhookClient(string webhookUrl, HttpClient httpClient, ILogger? logger)
        {
            WebhookUrl = webhookUrl;
            _httpClient = httpClient;
            _logger = logger;
        }

        /// <summary>
        /// Gets the URL of the Slack Incoming Webhook.
        /// </summary>
        public string WebhookUrl { get; }

        private HttpClient GetHttpClient()
        {
            return _httpClient ?? CreateDefaultHttpClient();
        }

        /// <summary>
        /// Builds the shared client on first use and returns the same instance on later calls.
        /// </summary>
        private static HttpClient CreateDefaultHttpClient()
        {
            if (_defaultHttpClient == null)
            {
                // Cookies are disabled, idle pooled connections close after 300 seconds and
                // connection attempts stop after 30 seconds; the connect and certificate callbacks
                // come from HttpUtils.
                var innerMessageHandler = new SocketsHttpHandler
                {
                    UseCookies = false,
                    PooledConnectionIdleTimeout = TimeSpan.FromSeconds(300),
                    ConnectTimeout = TimeSpan.FromSeconds(30),
                    ConnectCallback = HttpUtils.GetHttpHanlderConnectCallback(null),
                    SslOptions = new SslClientAuthenticationOptions
                    {
                        RemoteCertificateValidationCallback = HttpUtils.RemoteCertificateValidationCallback
                    }
                };

                var messageHandler = innerMessageHandler;

                // With an infinite timeout the client sets no overall time limit, so the
                // cancellation token governs how long a request may run.
                _defaultHttpClient = new HttpClient(messageHandler)
                {
                    Timeout = Timeout.InfiniteTimeSpan
                };
            }

            return _defaultHttpClient;
        }

        /// <summary>
        /// Reads the body only for text/html or text/plain responses; JSON bodies, a missing
        /// content type or missing content give null.
        /// </summary>
        private static async Task<string?> ReadErrorAsync(HttpResponseMessage responseMessage, CancellationToken cancellationToken)
        {
            return responseMessage.Content?.Headers.ContentType?.MediaType switch
            {
                MediaTypeNames.Text.Html or MediaTypeNames.Text.Plain =>
                    await responseMessage.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false),
                _ => null
            };
        }

        /// <summary>
        /// When no response arrived, RestHelper's default delay for that attempt is used. Status
        /// codes 403, 404 and 410 map to TimeSpan.Zero, and every other status maps to null.
        /// </summary>
        public static TimeSpan? GetRetryDelay(int attemptNumber, HttpResponseMessage? responseMessage)
        {
            if (responseMessage == null)
            {
                return RestHelper.GetDefaultDelay(attemptNumber, responseMessage);
            }

            return responseMessage.StatusCode switch
            {
                HttpStatusCode.Forbidden or HttpStatusCode.NotFound or HttpStatusCode.Gone => TimeSpan.Zero,
                _ => null
            };
        }

        private async Task EnsureSuccessStatusCodeAsync(HttpResponseMessage responseMessage, CancellationToken cancellationToken)
        {
            if (!responseMessage.IsSuccessStatusCode)
            {
                try
                {
                    var errorMessage = await ReadErrorAsync(responseMessage, cancellationToken).ConfigureAwait(false);
                    // Throws even for a non-text error body, where the message part is null.
                    throw new SlackApiException(responseMessage.StatusCode, errorMessage!);
                }
                catch (SlackException)
                {
                    // Rethrows the SlackApiException raised just above so the general catch below
                    // does not swallow it.
                    throw;
                }
                catch (Exception e)
                {
                    _logger?.LogWarning(e, "Failed to get error data.");
                }

                // Reached only when reading the body failed; this throws the standard
                // HttpRequestException for the status code.
                responseMessage.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Sends a Slack message using the webhook.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task SendMessageAsync(SlackMessage message, CancellationToken cancellationToken)
        {
            // Only the first problem is reported, and it is raised before any network call; a
            // message with neither text nor blocks fails here.
            var validationResult = message.Validate("$").FirstOrDefault();

            if (validationResult != null)
            {
                throw new SlackException(validationResult.ErrorMessage);
            }

            // The JSON is serialized once. The factory below builds a new HttpRequestMessage on
            // each call, because a request message cannot be sent twice.
            var messageJson = JsonSerializer.Serialize(message, SlackUtils.JsonSerializerOptions);

            using var responseMessage = await RestHelper.RequestHeadersAsync(
                GetHttpClient(),
                () => new HttpRequestMessage(HttpMethod.Post, WebhookUrl)
                {
                    Content = new StringContent(messageJson, Encoding.UTF8, MediaTypeNames.Application.Json)
                },
                4,
                GetRetryDelay,
                _logger,
                cancellationToken
            ).ConfigureAwait(false);

            await EnsureSuccessStatusCodeAsync(responseMessage, cancellationToken).ConfigureAwait(false);
        }

        public void Dispose()
        {
            // Later sends on this instance use the shared default client.
            Interlocked.Exchange(ref _httpClient, null); // the HttpClient is the caller's: not disposed here
            GC.SuppressFinalize(this);
        }
    }
}
