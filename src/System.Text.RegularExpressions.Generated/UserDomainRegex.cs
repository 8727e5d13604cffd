namespace System.Text.RegularExpressions.Generated
{
    using System;
    using System.Buffers;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Runtime.CompilerServices;

    /// <summary>Custom <see cref="Regex"/>-derived type matching account names in the form user@domain or domain\user.</summary>
    [GeneratedCode("System.Text.RegularExpressions.Generator", "8.0.10.11423")]
    internal sealed class UserDomainRegex : Regex
    {
        /// <summary>Initializes the instance.</summary>
        private UserDomainRegex()
        {
            pattern = "^(?>(?'u1'[^\\\\@]+)@(?'d1'.+)|(?'d2'[^\\\\@]+)\\\\(?'u2'.+))$";
            roptions = RegexOptions.None;
            Regex.ValidateMatchTimeout(RegexTimeouts.s_defaultTimeout);
            internalMatchTimeout = RegexTimeouts.s_defaultTimeout;
            factory = new RunnerFactory();
            CapNames = new Hashtable { { "0", 0 }, { "d1", 2 }, { "d2", 3 }, { "u1", 1 }, { "u2", 4 } };
            capslist = ["0", "u1", "d1", "d2", "u2"];
            capsize = 5;
        }

        /// <summary>Cached, thread-safe singleton instance.</summary>
        internal static readonly UserDomainRegex Instance = new();

        /// <summary>Provides a factory for creating <see cref="RegexRunner"/> instances to be used by methods on <see cref="Regex"/>.</summary>
        private sealed class RunnerFactory : RegexRunnerFactory
        {
            /// <summary>Creates an instance of a <see cref="RegexRunner"/> used by methods on <see cref="Regex"/>.</summary>
            protected override RegexRunner CreateInstance() => new Runner();

            /// <summary>Provides the runner that contains the custom logic implementing the specified regular expression.</summary>
            private sealed class Runner : RegexRunner
            {
                /// <summary>Scan the <paramref name="inputSpan"/> starting from <see cref="runtextpos"/> for all possible matches and call <see cref="CaptureOutputs"/> for each match.</summary>
                protected override void Scan(ReadOnlySpan<char> inputSpan)
                {
                    if (TryFindNextPossibleStartingPosition(inputSpan) && !TryMatchAtCurrentPosition(inputSpan))
                    {
                        runtextpos = inputSpan.Length;
                    }
                }

                /// <summary>Search <paramref name="inputSpan"/> starting from <see cref="runtextpos"/> for the next location a match could possibly start.</summary>
                /// <returns><see langword="true"/> if a match may possibly start at this location; otherwise, <see langword="false"/>.</returns>
                private bool TryFindNextPossibleStartingPosition(ReadOnlySpan<char> inputSpan)
                {
                    int pos = runtextpos;
                    if (pos <= inputSpan.Length - 3 && pos == 0)
                    {
                        return true;
                    }

                    runtextpos = inputSpan.Length;
                    return false;
                }

                /// <summary>Determine whether <paramref name="inputSpan"/> at <see cref="runtextpos"/> is a match for the regular expression.</summary>
                /// <returns><see langword="true"/> if the regular expression matches at the current position; otherwise, <see langword="false"/>.</returns>
                private bool TryMatchAtCurrentPosition(ReadOnlySpan<char> inputSpan)
                {
                    int pos = runtextpos;
                    int matchStart = pos;

                    if (pos != 0)
                    {
                        UncaptureUntil(0);
                        return false;
                    }

                    int alternationCrawlpos = Crawlpos();
                    if (!TryMatchAlternative(inputSpan, ref pos, '@', 1, 2))
                    {
                        pos = matchStart;
                        UncaptureUntil(alternationCrawlpos);
                        if (!TryMatchAlternative(inputSpan, ref pos, '\\', 3, 4))
                        {
                            UncaptureUntil(0);
                            return false;
                        }
                    }

                    if (pos < inputSpan.Length - 1 || pos < inputSpan.Length && inputSpan[pos] != '\n')
                    {
                        UncaptureUntil(0);
                        return false;
                    }

                    runtextpos = pos;
                    Capture(0, matchStart, pos);
                    return true;
                }

                /// <summary>Matches a name without '@' or '\', the given separator and the rest of the line, capturing both parts.</summary>
                private bool TryMatchAlternative(ReadOnlySpan<char> inputSpan, ref int pos, char separator, int firstGroup, int secondGroup)
                {
                    int firstStart = pos;
                    ReadOnlySpan<char> slice = inputSpan.Slice(pos);
                    int length = slice.IndexOfAny('@', '\\');
                    if (length < 0)
                    {
                        length = slice.Length;
                    }
                    if (length == 0)
                    {
                        return false;
                    }

                    pos += length;
                    Capture(firstGroup, firstStart, pos);

                    if (pos >= inputSpan.Length || inputSpan[pos] != separator)
                    {
                        return false;
                    }

                    pos++;
                    int secondStart = pos;
                    slice = inputSpan.Slice(pos);
                    length = slice.IndexOf('\n');
                    if (length < 0)
                    {
                        length = slice.Length;
                    }
                    if (length == 0)
                    {
                        return false;
                    }

                    pos += length;
                    Capture(secondGroup, secondStart, pos);
                    return true;
                }

                /// <summary>Undo captures until it reaches the specified capture position.</summary>
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                private void UncaptureUntil(int capturePosition)
                {
                    while (Crawlpos() > capturePosition)
                    {
                        Uncapture();
                    }
                }
            }
        }
    }

    /// <summary>Helper methods used by generated <see cref="Regex"/>-derived implementations.</summary>
    [GeneratedCode("System.Text.RegularExpressions.Generator", "8.0.10.11423")]
    internal static class RegexTimeouts
    {
        /// <summary>Default timeout value set in <see cref="AppContext"/>, or <see cref="Regex.InfiniteMatchTimeout"/> if none was set.</summary>
        internal static readonly TimeSpan s_defaultTimeout = AppContext.GetData("REGEX_DEFAULT_MATCH_TIMEOUT") is TimeSpan timeout ? timeout : Regex.InfiniteMatchTimeout;

        /// <summary>Whether a timeout has been set.</summary>
        internal static readonly bool s_hasTimeout = s_defaultTimeout != Regex.InfiniteMatchTimeout;
    }
}
