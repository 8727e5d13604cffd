using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.SqlBak3.Common.Storage.Ftp;

using Rebex;
using Rebex.Net;
using Rebex.Security.Certificates;

namespace Tortevik.SqlBak3.App.Storage.FTP
{
    /// <summary>
    ///     Класс, инкапсулирующий взаимодействие с FTP/SFTP хранилищем с помощью библиотеки Rebex.
    /// </summary>
    public sealed class FtpObjectsHandler : FtpObjectsHandlerBase<Ftp, FtpObjectsHandler.IStorageSettings>
    {
        /// <summary>
        /// Handed to the FtpClientLogWriter that every connection made by DoConnectAsync receives.
        /// </summary>
        private const int MaxLogMessageLines = 20;

        /// <summary>
        ///     Инициализирует новый экземпляр класса <see cref="FtpObjectsHandler" />.
        /// </summary>
        /// <param name="storageSettings">Инстанция класса, реализующего интерфейс <see cref="IStorageSettings" />.</param>
        /// <param name="logger">
        ///     Инстанция класса, реализующего интерфейс <see cref="Microsoft.Extensions.Logging.ILogger" />
        ///     или <see langword="null" />.
        /// </param>
        public FtpObjectsHandler(
            IStorageSettings storageSettings,
            ILogger<FtpObjectsHandler> logger)
            : base(storageSettings, logger)
        {
        }

        /// <summary>
        ///     Инициализирует настройки, определяющие поведение класса.
        /// </summary>
        /// <param name="storageSettings">Настройки, определяющие поведение класса. Не может быть <see langword="null" />.</param>
        /// <returns>Настройки, определяющие поведение класса.</returns>
        protected override IStorageSettings PrepareSettings(IStorageSettings storageSettings) => new FtpSettings(storageSettings);

        /// <summary>
        /// Each supported value maps one to one. Any other value, including an undefined cast
        /// integer, throws ArgumentOutOfRangeException, so a new enum member needs a branch here.
        /// </summary>
        private static SslMode ToRebexSslMode(FtpSslModeEnum sslMode)
        {
            SslMode rebexSslMode =
                sslMode == FtpSslModeEnum.None ? SslMode.None :
                sslMode == FtpSslModeEnum.Implicit ? SslMode.Implicit :
                sslMode == FtpSslModeEnum.Explicit ? SslMode.Explicit :
                throw new ArgumentOutOfRangeException(nameof(sslMode));

            return rebexSslMode;
        }

        /// <summary>
        /// Same rule as ToRebexSslMode: a proxy type without a branch throws.
        /// </summary>
        private static FtpProxyType ToRebexFtpProxyType(FtpProxyTypeEnum ftpProxyType)
        {
            FtpProxyType rebexFtpProxyType =
                ftpProxyType == FtpProxyTypeEnum.None ? FtpProxyType.None :
                ftpProxyType == FtpProxyTypeEnum.Socks4 ? FtpProxyType.Socks4 :
                ftpProxyType == FtpProxyTypeEnum.Socks4a ? FtpProxyType.Socks4a :
                ftpProxyType == FtpProxyTypeEnum.Socks5 ? FtpProxyType.Socks5 :
                ftpProxyType == FtpProxyTypeEnum.HttpConnect ? FtpProxyType.HttpConnect :
                ftpProxyType == FtpProxyTypeEnum.FtpSite ? FtpProxyType.FtpSite :
                ftpProxyType == FtpProxyTypeEnum.FtpUser ? FtpProxyType.FtpUser :
                ftpProxyType == FtpProxyTypeEnum.FtpOpen ? FtpProxyType.FtpOpen :
                ftpProxyType == FtpProxyTypeEnum.FtpDoubleLogin ? FtpProxyType.FtpDoubleLogin :
                throw new ArgumentOutOfRangeException(nameof(ftpProxyType));

            return rebexFtpProxyType;
        }

        /// <summary>
        /// Ntlm maps to NtlmOrNegotiate. Only these three are accepted, and this runs whenever
        /// proxy settings exist, so the method must be one of them even when ProxyType is None.
        /// </summary>
        private static FtpProxyAuthentication ToRebexFtpProxyAuthentication(FtpProxyAuthenticationMethodEnum ftpProxyAuthentication)
        {
            FtpProxyAuthentication rebexFtpProxyAuthentication =
                ftpProxyAuthentication == FtpProxyAuthenticationMethodEnum.Digest ? FtpProxyAuthentication.Digest :
                ftpProxyAuthentication == FtpProxyAuthenticationMethodEnum.Basic ? FtpProxyAuthentication.Basic :
                ftpProxyAuthentication == FtpProxyAuthenticationMethodEnum.Ntlm ? FtpProxyAuthentication.NtlmOrNegotiate :
                throw new ArgumentOutOfRangeException(nameof(ftpProxyAuthentication));

            return rebexFtpProxyAuthentication;
        }

        /// <summary>
        ///     Проверяет состояние FTP-клиента.
        /// </summary>
        /// <param name="client">Объект, проверяемый на подключение.</param>
        protected override void CheckConnectionState(Ftp client)
        {
            // Any state other than Ready is logged and throws before the base check runs.
            FtpState clientState = client.State;
            if (clientState != FtpState.Ready)
            {
                Logger?.LogWarning("Invalid FTP client state \"{state}\".", clientState);

                throw new InvalidOperationException($"Invalid FTP client state: \"{clientState}\".");
            }

            base.CheckConnectionState(client);
        }

        /// <summary>
        ///     Подключает экземпляр класса и физическому серверу и осуществляет его авторизацию.
        /// </summary>
        /// <param name="cancellationToken">Токен отмены.</param>
        protected override async Task<Ftp> DoConnectAsync(CancellationToken cancellationToken)
        {
            // Every option and the certificate handler are set before ConnectAsync, because the
            // TLS handshake can start inside that call.
            Ftp client = new();

            // Each connection gets its own log writer.
            FtpClientLogWriter logWriter = new(Logger, MaxLogMessageLines);
            client.LogWriter = logWriter;

            client.Timeout = _storageSettings.Timeout;
            client.Passive = _storageSettings.Passive;
            client.Settings.ConnectPassiveLater = _storageSettings.ConnectPassiveLater;
            client.Settings.DisableInvalidPassiveModeAddressWorkaround = _storageSettings.DisableInvalidPassiveModeAddressWorkaround;
            client.Settings.EnableControlConnectionFlushing = _storageSettings.EnableControlConnectionFlushing;
            client.Settings.PauseBeforeUploadClose = _storageSettings.PauseBeforeUploadClose;
            // Toggles only the MachineProcessingList flag and keeps the client's other enabled
            // extensions as they are.
            client.EnabledExtensions = _storageSettings.EnableMLST
                ? client.EnabledExtensions | FtpExtensions.MachineProcessingList
                : client.EnabledExtensions & ~FtpExtensions.MachineProcessingList;

            client.ValidatingCertificate += this.OnValidatingCertificate;

            string serverHost = _storageSettings.ServerName;
            int serverPort = _storageSettings.ServerPort;

            IFtpProxySettings proxySettings = _storageSettings.ProxySettings;
            // Without proxy settings, the client's proxy is left as Rebex creates it.
            if (proxySettings is not null)
            {
                client.Proxy.ProxyType = ToRebexFtpProxyType(proxySettings.ProxyType);
                client.Proxy.Host = proxySettings.Host;
                client.Proxy.Port = proxySettings.Port;
                client.Proxy.UserName = proxySettings.UserName;
                client.Proxy.Password = proxySettings.Password;
                client.Proxy.AuthenticationMethod = ToRebexFtpProxyAuthentication(proxySettings.AuthenticationMethod);
            }

            // An unsupported SslMode throws during mapping, before the connect call starts.
            await client.ConnectAsync(serverHost, serverPort, ToRebexSslMode(_storageSettings.SslMode)).ConfigureAwait(false);
            string userName = _storageSettings.UserName;
            // A null user name skips login and returns the client connected but not logged in. An
            // empty name still logs in.
            if (userName is not null)
            {
                string password = _storageSettings.Password;

                await client.LoginAsync(userName, password).ConfigureAwait(false);
            }

            return client;
        }

        /// <summary>
        ///     Обеспечивает принятие или отклонение сертификата сервера.
        /// </summary>
        /// <param name="eventArgs">A <see cref="SslCertificateValidationEventArgs" />.</param>
        private void OnValidatingCertificate(object sender, SslCertificateValidationEventArgs eventArgs)
        {
            // Decision order: with no thumbprint, a valid chain is accepted. A configured
            // thumbprint decides alone and ignores both chain validity and TrustServerCertificate.
            // Otherwise TrustServerCertificate accepts an invalid chain with a warning. An invalid
            // chain with neither setting calls neither Accept nor Reject.
            CertificateChain certificateChain = eventArgs.CertificateChain;
            // Checked against eventArgs.ServerName. The result matters only when no thumbprint is
            // configured.
            ValidationResult certificateChainValidationResult = certificateChain.Validate(eventArgs.ServerName, ValidationOptions.None);

            if (certificateChainValidationResult.Valid && _storageSettings.ServerCertificateThumbprint is null)
            {
                eventArgs.Accept();
            }
            else if (_storageSettings.ServerCertificateThumbprint is not null)
            {
                try
                {
                    // Index 0 is the server's own certificate. Any failure reading it is rejected
                    // as Bad by the catch below.
                    string serverCertificateThumbprint = eventArgs.CertificateChain[0].Thumbprint;
                    // Case is ignored, but nothing else is normalised, so spaces or separators in
                    // the configured value prevent a match.
                    if (_storageSettings.ServerCertificateThumbprint.Equals(serverCertificateThumbprint, StringComparison.InvariantCultureIgnoreCase))
                    {
                        eventArgs.Accept();
                    }
                    else
                    {
                        Logger?.LogError("Failed to validate server certificate. The thumbprint does not match.");
                        eventArgs.Reject(ValidationStatus.SignatureNotValid);
                    }
                }
                catch (Exception exception)
                {
                    Logger?.LogError(exception, "Failed to validate server certificate.");
                    eventArgs.Reject(TlsCertificateAcceptance.Bad);
                }
            }
            else if (certificateChainValidationResult.Valid)
            {
                eventArgs.Accept();
            }
            else if (_storageSettings.TrustServerCertificate)
            {
                // The status and native code are logged so that an accepted, unvalidated
                // certificate leaves a trace.
                Logger?.LogWarning("Failed to validate server certificate. Status: \"{status}\", NativeErrorCode: \"{errorCode}\".", certificateChainValidationResult.Status, certificateChainValidationResult.NativeErrorCode);

                eventArgs.Accept();
            }
        }

        /// <summary>
        /// Copies every value from the caller's settings at construction, so later changes to that
        /// object are not seen.
        /// </summary>
        private class FtpSettings : FtpSettingsBase<IFtpProxySettings>, IStorageSettings
        {
            public FtpSettings(IStorageSettings storageSettings)
                : base(storageSettings, '/')
            {
                this.SslMode = storageSettings.SslMode;
                this.Passive = storageSettings.Passive;
                this.ConnectPassiveLater = storageSettings.ConnectPassiveLater;
                this.DisableInvalidPassiveModeAddressWorkaround = storageSettings.DisableInvalidPassiveModeAddressWorkaround;
                this.EnableControlConnectionFlushing = storageSettings.EnableControlConnectionFlushing;
                this.PauseBeforeUploadClose = storageSettings.PauseBeforeUploadClose;
                this.EnableMLST = storageSettings.EnableMLST;
                this.ServerCertificateThumbprint = storageSettings.ServerCertificateThumbprint;
                this.TrustServerCertificate = storageSettings.TrustServerCertificate;

                // Wrapped in an FtpProxySettings only when the caller supplies proxy settings.
                if (storageSettings.ProxySettings is not null)
                {
                    this.ProxySettings = new FtpProxySettings(storageSettings.ProxySettings);
                }
            }

            /// <inheritdoc />
            public FtpSslModeEnum SslMode { get; }

            /// <summary>
            ///     Получает значение, определяющее использует ли библиотека Rebex <see cref="Ftp" /> для соединения
            ///     с внешним сервером пассивный (<see langword="true" />) или активный (<see langword="false" />) режим работы FTP
            ///     сервера.
            /// </summary>
            public bool Passive { get; }

            /// <summary>
            ///     Получает значение, определяющее будет ли библиотека Rebex <see cref="Ftp" />
            ///     в пассивном режиме открывать канал данных при открытии соединения с сервером <see cref="Ftp.Connect(string, int)" />
            ///     (<see langword="false" />) или в момент отправки данных на сервере.
            /// </summary>
            public bool ConnectPassiveLater { get; }

            /// <summary>
            ///     Получает значение, определяющее следует ли использовать режим поиска корректного адреса подключения в пассивном
            ///     режиме соединения.
            /// </summary>
            public bool DisableInvalidPassiveModeAddressWorkaround { get; }

            /// <summary>
            ///     Получает значение, определяющее следует ли выполнять/не выполнять сброс данных канала управления FTP-сервером.
            /// </summary>
            public bool EnableControlConnectionFlushing { get; }

            /// <summary>
            ///     Получает значение, определяющее следует ли пауза между завершением загрузки данных и отключением клиента.
            /// </summary>
            public bool PauseBeforeUploadClose { get; }

            /// <summary>
            ///     Получает значение, определяющее включёна ли передача дополнительных данных об объекте
            ///     в формате MLST/MLSD в ответ на запрос LIST/NLST.
            /// </summary>
            public bool EnableMLST { get; }

            /// <summary>
            ///     Получает отпечаток сертификата сервера.
            /// </summary>
            public string ServerCertificateThumbprint { get; }

            /// <summary>
            ///     Получает значение, определяющее следует ли „доверять”, т. е. не проверять SSL сертификат сервера. Игнорируется
            ///     <see cref="ServerCertificateThumbprint" />, если задано.
            /// </summary>
            public bool TrustServerCertificate { get; }
        }

        /// <summary>
        /// Adds no members of its own. It binds RebexProxySettings to the FTP proxy enums so the
        /// copy can be stored as IFtpProxySettings.
        /// </summary>
        private class FtpProxySettings : RebexProxySettings<FtpProxyTypeEnum, FtpProxyAuthenticationMethodEnum>, IFtpProxySettings
        {
            public FtpProxySettings(IFtpProxySettings proxySettings)
                : base(proxySettings)
            {
            }
        }

        /// <summary>
        ///     Инстанция класса, реализующего интерфейс <see cref="IStorageSettings" />,
        ///     из которого берутся настройки работы класса <see cref="FtpObjectsHandler" />.
        /// </summary>
        public interface IStorageSettings : IFtpSettingsBase<IFtpProxySettings>
        {
            /// <summary>
            ///     Получает режим шифрования соединения.
            /// </summary>
            FtpSslModeEnum SslMode { get; }

            /// <summary>
            ///     Получает значение, определяющее использует ли библиотека Rebex <see cref="Ftp" /> для соединения
            ///     с внешним сервером пассивный (<see langword="true" />) или активный (<see langword="false" />) режим работы FTP
            ///     сервера.
            /// </summary>
            bool Passive { get; }

            /// <summary>
            ///     Получает значение, определяющее будет ли библиотека Rebex <see cref="Ftp" />
            ///     в пассивном режиме открывать канал данных при открытии соединения с сервером <see cref="Ftp.Connect(string, int)" />
            ///     (<see langword="false" />) или в момент отправки данных на сервере.
            /// </summary>
            bool ConnectPassiveLater { get; }

            /// <summary>
            ///     Получает значение, определяющее следует использовать классу
            ///     <see cref="FtpObjectsHandler" /> режим поиска корректного адреса подключения в пассивном
            ///     режиме соединения.
            /// </summary>
            bool DisableInvalidPassiveModeAddressWorkaround { get; }

            /// <summary>
            ///     Получает значение, определяющее следует выполнять или не выполнять сброс данных канала управления FTP-сервером
            ///     классом <see cref="FtpObjectsHandler" />.
            /// </summary>
            bool EnableControlConnectionFlushing { get; }

            /// <summary>
            ///     Получает значение, определяющее следует устанавливать классу <see cref="FtpObjectsHandler" /> паузу между
            ///     завершением загрузки данных и отключением клиента.
            /// </summary>
            bool PauseBeforeUploadClose { get; }

            /// <summary>
            ///     Получает значение, определяющее следует ли классу <see cref="FtpObjectsHandler" /> задавать
            ///     серверу <see cref="Ftp" />.
            ///     разрешение использования передачи дополнительных данных об объекте в формате MLST/MLSD в ответ на запрос
            ///     LIST/NLST.
            /// </summary>
            bool EnableMLST { get; }

            /// <summary>
            ///     Получает отпечаток сертификата сервера, который обязательно должен соответствовать тому сертификату, который
            ///     предъявит внешний сервер.
            /// </summary>
            string ServerCertificateThumbprint { get; }

            /// <summary>
            ///     Получает значение, определяющее следует ли «доверять» и не проверять SSL сертификат, предъявляемый внешним
            ///     сервером.
            ///     Игнорируется, если задано <see cref="ServerCertificateThumbprint" />.
            /// </summary>
            bool TrustServerCertificate { get; }
        }
    }
}
