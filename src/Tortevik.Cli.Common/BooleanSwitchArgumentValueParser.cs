using System;

namespace Tortevik.Cli.Common
{
    using Tortevik.Utils;

    /// <summary>
    /// Parse argument as a boolean switch.
    /// If no value is specified for a switch, its value is "true".
    /// When a value is specified, "true", "y", "yes", "1" or "on" are considered as "true".
    /// "false", "n", "no", "0" or "off" are considered as "false".
    /// </summary>
    public class BooleanSwitchArgumentValueParser : ArgumentValueParser
    {
        public override object Parse(Type type, string str)
        {
            // A nullable bool property is accepted as well, so its underlying type is checked.
            var resultType = Nullable.GetUnderlyingType(type) ?? type;
            if (resultType != typeof(bool))
            {
                throw new ArgumentException($"Unsupported type \"{resultType.Name}\".",
                    nameof(type));
            }

            // Null means the switch had no value and no default, so it counts as on.
            if (str == null)
            {
                return true;
            }

            // Trimming and upper-casing make " yes " and "Yes" both match.
            str = str.Trim().ToUpperInvariant();
            switch (str)
            {
                case "TRUE":
                case "1":
                case "Y":
                case "YES":
                case "ON":
                    return true;
                case "FALSE":
                case "0":
                case "N":
                case "NO":
                case "OFF":
                    return false;
            }

            throw new InvalidCastException($"Can not convert string \"{str}\" to Boolean.");
        }
    }
}
