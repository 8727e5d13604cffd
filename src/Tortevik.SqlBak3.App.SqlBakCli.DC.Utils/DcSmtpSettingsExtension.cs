/*
 * Maps SMTP settings between the JSON contract and ISmtpSettings, renaming fields on the way
 * (IsSslEnabled to EnableSsl, FromEmailAddress to From, SenderEmailAddress to Sender) and copying
 * the rest directly.
 */
using Tortevik.SqlBak3.App.Common.Settings;
using Tortevik.SqlBak3.App.SqlBakCli.DC.App;
using Tortevik.SqlBak3.Common.Net;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils
{
  internal static class ISmtpSettingsExtension
  {
    /// <summary>
    /// Unlike the proxy mappers, this does not accept a null contract. A missing Host becomes an
    /// empty string, and a missing From becomes an instance built from an empty string.
    /// </summary>
    public static ISmtpSettings FromDc(this SmtpSettingsDc value) => new SmtpSettings
    {
      Host = value.Host ?? string.Empty,
      Port = value.Port,
      From = value.FromEmailAddress ?? new(string.Empty),
      Sender = value.SenderEmailAddress,
      EnableSsl = value.IsSslEnabled,
      UseDefaultCredentials = value.UseDefaultCredentials,
      UserName = value.UserName,
      Password = value.Password
    };

    public static SmtpSettingsDc ToDc(this ISmtpSettings value) => new SmtpSettingsDc
    {
      Host = value.Host,
      Port = value.Port,
      FromEmailAddress = value.From,
      SenderEmailAddress = value.Sender,
      IsSslEnabled = value.EnableSsl,
      UseDefaultCredentials = value.UseDefaultCredentials,
      UserName = value.UserName,
      Password = value.Password
    };
  }
}
