/*
 * Decides whether a source object's name fits a wildcard or regular-expression pattern, with
 * optional case sensitivity and optional inversion of the result.
 */
using System;
using System.Text.RegularExpressions;

using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.Common;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.Common
{
    public sealed class PatternBasedObjectFilter : IObjectFilter
    {
        #region Constructors

        /// <summary>
        /// Defaults are a wildcard pattern, no inversion and case-insensitive matching; an object
        /// initializer may override each one after this constructor runs.
        /// </summary>
        public PatternBasedObjectFilter()
        {
            this.PatternType = PatternTypeEnum.Wildcard;
            this.InverseCondition = false;
            this.CaseSensitive = false;
        }

        #endregion


        #region Init-only properties

        public PatternTypeEnum PatternType { get; init; }

        public required string Pattern { get; init; }

        public bool InverseCondition { get; init; }

        public bool CaseSensitive { get; init; }

        #endregion


        #region Private methods

        private String _regexPattern;
        /// <summary>
        /// The pattern is built on first use and then cached; the properties it reads are
        /// init-only, so the cache never goes stale. Wildcard example: "db_*" is escaped to "db_\*"
        /// and becomes "^db_.*$", which matches "db_sales" but not "my_db"; each "?" becomes one
        /// ".". A Regex pattern is used as given, without anchors, so it can match part of a name.
        /// An unknown type throws on the first IsMatch, not at construction.
        /// </summary>
        private String GetRegexPattern() => _regexPattern
            ??= this.PatternType switch
            {
                PatternTypeEnum.Regex => this.Pattern,

                PatternTypeEnum.Wildcard => "^" + Regex.Escape(this.Pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$",

                _ => throw new NotSupportedException($"Unknown pattern type: \"{this.PatternType}\".")
            };

        /// <summary>
        /// Singleline lets "." also match newlines, so a "*" also covers names that contain line
        /// breaks.
        /// </summary>
        private RegexOptions GetRegexOptions()
            => RegexOptions.Singleline
                | (this.CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase)
                ;
        #endregion


        #region Methods

        public Boolean IsMatch(SourceObject sourceObject)
        {
            var isMatch = Regex.IsMatch(sourceObject.Name, this.GetRegexPattern(), this.GetRegexOptions());

            // Inversion happens after matching, so with InverseCondition set an object counts as
            // matched when the pattern does not fit its name.
            if (this.InverseCondition)
                isMatch = !isMatch;

            return isMatch;
        }
        #endregion
    } // end of class
} // end of namespace
