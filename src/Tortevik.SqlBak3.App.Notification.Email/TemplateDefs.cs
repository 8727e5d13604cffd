/*
 * Inline CSS fragments and one HTML helper for the email templates, covering fonts, line heights,
 * text colors, status badge styles, paragraph spacing and link style. Every member is an
 * expression-bodied static property, so composed values such as the badge styles are rebuilt from
 * the colour properties on each read. Email clients get the styling only through these inline
 * strings.
 */
using System.Web;


namespace Tortevik.SqlBak3.App.Notification.Email
{
    public static class TemplateDefs
    {
        // Fonts
        public static string FontFamily => "'Helvetica Neue',Helvetica,Arial,sans-serif";
        public static string FontSize => "15px";
        public static string FontSizeLarge => "17px";
        public static string FontSizeMedium => "13px";
        public static string FontSizeSmall => "11px";

        // Line heights
        public static string LineHeight => "22px";
        public static string LineHeightMedium => "19px";
        public static string LineHeightSmall => "16px";

        // Colors
        public static string FailedColor => "#dc3545";
        public static string SuccessColor => "#28a745";
        public static string WarningColor => "#b8860b";
        public static string BodyColor => "#212529";
        public static string GrayColor => "#6c757d";

        public static string FailedBgColor => "#dc3545";
        public static string FailedFgColor => "#ffffff";
        /// <summary>
        /// Interpolates FailedFgColor and FailedBgColor, so changing either colour also changes the
        /// badge. SuccessBadgeStyle below has the same padding and radius.
        /// </summary>
        public static string FailedBadgeStyle => $"color:{FailedFgColor};background-color:{FailedBgColor};border-radius:4px;padding:2px 5px 1px 5px;";

        public static string SuccessBgColor => "#28a745";
        public static string SuccessFgColor => "#ffffff";
        public static string SuccessBadgeStyle => $"color:{SuccessFgColor};background-color:{SuccessBgColor};border-radius:4px;padding:2px 5px 1px 5px;";

        // Spacing
        public static string ParagraphSpace => "margin:0 0 15px 0;padding:0;line-height:1.5";

        // Links
        public static string LinkStyle => "color:#1251ba;text-decoration:underline";
        /// <summary>
        /// The caption is HTML-encoded in both branches. A null, empty or whitespace-only url gives
        /// a plain span. Any other url gives an anchor that opens in a new window, styled with
        /// LinkStyle plus a trailing semicolon. For caption "A&amp;B" with no url, the result is a
        /// span around "A&amp;amp;B".
        /// </summary>
        public static string TextOrLink(string caption, string url) => string.IsNullOrWhiteSpace(url) ? "<span>" + HttpUtility.HtmlEncode(caption) + "</span>" : $"<a href=\"{url}\" target=\"_blank\" style=\"{LinkStyle};\">{HttpUtility.HtmlEncode(caption)}</a>";
    }
}
