/*
 * Turns a command line into an object of a model type in two stages. Load splits raw tokens into a
 * name-to-value dictionary, and Parse(Type, IDictionary) binds that dictionary to the public
 * instance properties carrying CliArgumentAttribute. Each such property is wrapped in a
 * ModelPropertyInfo that settles its names, required flag, default value and value parser once per
 * Parse call. One StringComparer is used for every name comparison; it is case-insensitive ordinal
 * unless the caller passes another. After binding, a model implementing IValidatableModel is
 * validated before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Tortevik.Cli.Common
{
    using Tortevik.Common;
    using Tortevik.Utils;

    /// <summary>
    /// Represents CLI parser.
    /// </summary>
    public static class CliParser
    {
        /// <summary>
        /// Accepts --name, -name and, on Windows only, /name; a value follows '=' in the same token
        /// or comes as the next unprefixed token. Example on Windows: ["--out=a.txt", "-v", "/x",
        /// "in"] gives out=a.txt, v=null, x=in. A repeated name keeps its last value.
        /// </summary>
        public static Dictionary<string, string?> Load(IEnumerable<string> args, StringComparer? stringComparer = null)
        {
            var result = new Dictionary<string, string?>(stringComparer ?? StringComparer.OrdinalIgnoreCase);
            string? lastName = null;
            foreach (var arg in args)
            {
                // Prefix length is 2 for "--", 1 for "-" or a Windows "/", and 0 for a bare token,
                // which can only be a value; a token such as "-5" is therefore read as a name.
                var keyIndex = arg.StartsWith("--") ? 2 : (arg.StartsWith("-") || (arg.StartsWith("/") && OperatingSystem.IsWindows()) ? 1 : 0);
                if (keyIndex == 0)
                {
                    // A bare token with no pending name before it, such as a leading positional
                    // argument, is rejected.
                    if (lastName == null)
                    {
                        throw new Exception($"Invalid argument entry \"{arg}\".");
                    }

                    result[lastName] = arg;
                    lastName = null;
                    continue;
                }

                // A pending name followed by another name is a switch without a value, so it is
                // recorded as null.
                if (lastName != null)
                {
                    result[lastName] = null;
                    lastName = null;
                }

                // Only the first '=' splits, so "--k=a=b" gives k="a=b", and "--k=" gives an empty
                // string rather than null.
                var valueIndex = arg.IndexOf('=');
                if (valueIndex < 0)
                {
                    lastName = arg[keyIndex..];
                }
                else
                {
                    result[arg[keyIndex..valueIndex]] = arg[(valueIndex + 1)..];
                    lastName = null;
                }
            }

            // A name that ends the list is also a switch without a value.
            if (lastName != null)
            {
                result[lastName] = null;
            }

            return result;
        }

        /// <summary>
        /// Returns the raw dictionary through data so the caller can see what was supplied, and
        /// binds it with the same comparer.
        /// </summary>
        public static object Parse(Type resultType, IEnumerable<string> args, out IDictionary<string, string?> data,
            StringComparer? stringComparer = null)
        {
            stringComparer ??= StringComparer.OrdinalIgnoreCase;
            data = Load(args, stringComparer);
            return Parse(resultType, data, stringComparer);
        }

        public static object Parse(Type resultType, IDictionary<string, string?> args, StringComparer? stringComparer = null)
        {
            stringComparer ??= StringComparer.OrdinalIgnoreCase;

            // Attribute converters and value parsers are instantiated here, so a bad Converter or
            // ValueParserType fails before any argument is checked.
            var modelProperties = resultType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<CliArgumentAttribute>() != null)
                .Select(p => new ModelPropertyInfo(p))
                .ToArray();
            // Counts every name across all properties using the comparer; two properties sharing a
            // name, such as "v" and "V" under the default comparer, raise HasRepeadedArguments.
            var allNames =
                modelProperties.SelectMany(p => p.Names).GroupBy(p => p, stringComparer).ToDictionary(p => p.Key, p => p.Count());
            var dups = allNames.Where(p => p.Value > 1).ToArray();
            if (dups.Any())
            {
                throw new CliParserException(resultType, CliParserErrorCodeEnum.HasRepeadedArguments,
                    $"The \"{dups.First().Key}\" argument is used multiple times.");
            }
            // Any supplied key that matches no property name fails the whole parse, and only the
            // first such key is reported.
            var unsupported = args.Where(p => !allNames.Keys.Contains(p.Key, stringComparer)).ToArray();
            if (unsupported.Any())
            {
                throw new CliParserException(resultType, CliParserErrorCodeEnum.HasUnsupportedArgument,
                    $"Unsupported argument \"{unsupported.First().Key}\" found.");
            }

            // Needs a parameterless constructor; properties with no matching argument keep
            // whatever value the constructor leaves.
            var result = Activator.CreateInstance(resultType);
            if (result is null)
            {
                throw new CliParserException(resultType, CliParserErrorCodeEnum.CannotCreateInstance,
                    $"Failed to create an instance of type \"{resultType}\".");
            }

            foreach (var modelProperty in modelProperties)
            {
                // A property may have several aliases, and supplying more than one of them, for
                // example both -o and --out, gives two values, which end in the DevException
                // below.
                var values = args.Where(p => modelProperty.Names.Contains(p.Key, stringComparer)).ToArray();
                if (values.Length is 0)
                {
                    if (modelProperty.IsRequired)
                    {
                        throw new CliParserException(resultType, CliParserErrorCodeEnum.MissedRequiredArgument,
                            $"Required argument \"{modelProperty.Names.First()}\" not specified.");
                    }

                    continue;
                }

                if (values.Length is 1)
                {
                    var value = values[0];
                    // DefaultValue applies only when the name is present without a value; an
                    // absent argument leaves the property untouched. If both are null, the parser
                    // receives null, which BooleanSwitchArgumentValueParser turns into true.
                    var valueStr = value.Value ?? modelProperty.DefaultValue;
                    var type = modelProperty.Property.PropertyType;
                    object propertyValue;
                    try
                    {
                        propertyValue = modelProperty.ValueParser.Parse(type, valueStr);
                    }
                    catch (Exception ex)
                    {
                        // Any parser exception becomes InvalidValue, with the original kept as the
                        // inner exception and the display name added to the message.
                        throw new CliParserException(resultType, CliParserErrorCodeEnum.InvalidValue,
                            $"Invalid \"{modelProperty.Names.First()}\" argument value \"{valueStr}\".\r\n" +
                            $"{modelProperty.DisplayName}", ex);
                    }
                    // A null result for a non-nullable value type is reported as
                    // CannotSetPropertyValue instead of being set.
                    if (propertyValue is null && type.IsValueType && Nullable.GetUnderlyingType(type) is null)
                    {
                        throw new CliParserException(resultType, CliParserErrorCodeEnum.CannotSetPropertyValue,
                            $"Can not set null value to property {modelProperty.Property.Name}");
                    }

                    modelProperty.Property.SetValue(result, propertyValue);
                    continue;
                }

                throw new DevException($"Argument \"{modelProperty.Names.First()}\" specified multiple times.");
            }

            // Only exceptions thrown by Validate stop the parse; the results it returns are not
            // inspected here.
            if (result is IValidatableModel validatableResult)
            {
                validatableResult.Validate();
            }

            return result;
        }

        /// <summary>
        /// Formats each attributed property as Name="value" joined by spaces, using the C# property
        /// name and not the argument names, for example Output="a.txt" Verbose="True"; a null value
        /// prints as empty quotes.
        /// </summary>
        public static string CommandPropertiesToString(object command)
        {
            var attributes = command.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<CliArgumentAttribute>() != null)
                .Select(p => (Name: p.Name, Value: p.GetValue(command)));
            return string.Join(" ", attributes.Select(p => $"{p.Name}=\"{p.Value}\""));
        }

        /// <summary>
        /// The settings of one property, resolved from its attribute and its converter.
        /// </summary>
        private class ModelPropertyInfo
        {
            public ModelPropertyInfo(PropertyInfo property)
            {
                Property = property;

                var attribute = property.GetCustomAttribute<CliArgumentAttribute>();
                Type? parserType = null;
                if (attribute is null)
                {
                    Names = new string[] { property.Name };
                    IsRequired = false;
                    IsHidden = false;
                }
                else
                {
                    // Blank names are dropped and the rest trimmed; if none remain, the property's
                    // own name becomes the argument name.
                    var s = attribute.Names?.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()).ToArray();
                    Names = s.IsNullOrEmpty() ? new string[] { property.Name } : s!;
                    IsRequired = attribute.GetIsRequired();
                    IsHidden = attribute.GetIsHidden();
                    DefaultValue = attribute.GetDefaultValue();
                    Description = attribute.GetDescription();
                    parserType = attribute.ValueParserType;
                }
                // Falls back to the first argument name when no display name is available.
                DisplayName = attribute?.GetDisplayName() ?? Names.First();

                if (parserType is not null)
                {
                    // A parser type must derive from ArgumentValueParser and have a parameterless
                    // constructor; each property gets its own instance.
                    ValueParser = (Activator.CreateInstance(parserType) as ArgumentValueParser) ??
                        throw new ArgumentException($"Invalid parser type \"{parserType?.Name}\".");
                }
                else
                {
                    ValueParser = DefaultParser;
                }
            }

            /// <summary>
            /// Gets the property.
            /// </summary>
            public PropertyInfo Property { get; private set; }
            /// <summary>
            /// Gets the names.
            /// </summary>
            public IEnumerable<string> Names { get; private set; }
            /// <summary>
            /// Gets whether the argument is required.
            /// </summary>
            public bool IsRequired { get; private set; }
            /// <summary>
            /// Gets whether the argument is hidden.
            /// </summary>
            public bool IsHidden { get; private set; }
            /// <summary>
            /// Gets the default value.
            /// </summary>
            public string? DefaultValue { get; private set; }
            /// <summary>
            /// Gets the display name.
            /// </summary>
            public string DisplayName { get; private set; }
            /// <summary>
            /// Gets the description.
            /// </summary>
            public string? Description { get; private set; }
            /// <summary>
            /// Gets value parser.
            /// </summary>
            public ArgumentValueParser ValueParser { get; private set; }

            /// <summary>
            /// Shared by every property whose attribute names no parser type.
            /// </summary>
            private static readonly ArgumentValueParser DefaultParser = new ArgumentValueParserDefault();
        }
    }
}
