/*
 * Fallback parser that hands every conversion to StringExtension.Parse, passing null as its third
 * argument.
 */
using System;

namespace Tortevik.Cli.Common
{
    using Tortevik.Utils;

    internal class ArgumentValueParserDefault : ArgumentValueParser
    {
        public override object Parse(Type type, string str)
        {
            return StringExtension.Parse(str, type, null);
        }
    }
}
