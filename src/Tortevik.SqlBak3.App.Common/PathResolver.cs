/*
 * Expands %name% placeholders in a path. For each placeholder, an optional per-call resolver is
 * asked first. The registered resolvers are then asked, newest first, until one returns a non-null
 * value. Placeholders nobody resolves are left unchanged. Registrations are permanent, or
 * transient and removed when their handle is disposed. A lock on the shared resolver list guards
 * every registration, removal and lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Common;

public class PathResolver : IPathResolver
{
    /// <summary>
    /// Wraps each registered delegate in its own object. Removal then matches by reference, so
    /// disposing one registration never removes another that uses the same delegate.
    /// </summary>
    private class VarResolver(Func<string, string?> resolver)
    {
        private readonly Func<string, string?> _resolver = resolver;

        public string? ResolveVar(string name) => _resolver(name);
    }

    private class TransientVarResolver : VarResolver, IDisposable
    {
        private PathResolver? _pathResolver;

        public TransientVarResolver(Func<string, string?> resolver, PathResolver pathResolver) : base (resolver)
        {
            _pathResolver = pathResolver;
        }

        public void Dispose()
        {
            // Interlocked.Exchange clears the owner reference atomically. Only the first Dispose
            // call removes the entry, and later calls do nothing.
            Interlocked.Exchange(ref _pathResolver, null)?.Remove(this);
        }
    }

    /// <summary>
    /// Trims trailing separators and then applies NullIfNullOrWhiteSpace. For example, "C:\data\"
    /// becomes "C:\data", and "/" trims to an empty string before the helper runs.
    /// </summary>
    [return: NotNullIfNotNull("path")]
    public static string? NormalizePath(string? path)
    {
        path = path?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return path?.NullIfNullOrWhiteSpace();
    }

    /// <summary>
    /// ExpandEnvironmentVariables leaves unknown variables untouched. An unchanged "%name%"
    /// therefore means the variable is undefined, and the method returns null so the next resolver
    /// is tried.
    /// </summary>
    public static string? ShellVarResolver(string name)
    {
        var original = "%" + name + "%";
        var result = Environment.ExpandEnvironmentVariables(original);
        if (result == original) return null;
        return result;
    }

    /// <summary>
    /// Resolvers are kept in registration order and later entries win. The list also serves as the
    /// lock object.
    /// </summary>
    private readonly List<VarResolver> _varResolvers;

    public PathResolver()
    {
        _varResolvers = new List<VarResolver>();
    }

    public PathResolver(Func<string, string?> varResolver) : this()
    {
        RegisterPermanentVarRezolver(varResolver);

    }

    private void Remove(VarResolver varResolver)
    {
        lock (_varResolvers)
        {
            _varResolvers.Remove(varResolver);
        }
    }

    public void RegisterPermanentVarRezolver(Func<string, string?> varResolver)
    {
        lock (_varResolvers)
        {
            _varResolvers.Add(new VarResolver(varResolver));
        }
    }

    /// <summary>
    /// Returns a handle whose disposal unregisters this resolver. Until then, it takes precedence
    /// over earlier registrations.
    /// </summary>
    public IDisposable RegisterVarRezolver(Func<string, string?> varResolver)
    {
        TransientVarResolver transientVarResolver;
        lock (_varResolvers)
        {
            transientVarResolver = new TransientVarResolver(varResolver, this);
            _varResolvers.Add(transientVarResolver);
        }
        return transientVarResolver;
    }

    /// <summary>
    /// Replaces each match in one pass, so replacement values are never rescanned for further
    /// placeholders. For example, with "%HOME%/bak", a null per-call result and registrations [A,
    /// B], B is asked first. If B returns "/root", the result is "/root/bak".
    /// </summary>
    public string ResolvePath(string path, Func<string, string?>? varResolver = null)
    {
        var result = IPathResolver.GetVarsDetectRegex().Replace(path,
            m =>
            {
                var varName = m.Groups[IPathResolver.VarNameGroup].Value;
                var varValue = varResolver?.Invoke(varName);
                if (varValue == null)
                {
                    // The lock is held while the resolver callbacks run, so registrations and
                    // disposals on other threads wait until this lookup ends.
                    lock (_varResolvers)
                    {
                        for (var i = _varResolvers.Count - 1; i >= 0 && varValue == null; i--)
                        {
                            varValue = _varResolvers[i].ResolveVar(varName);
                        }
                    }
                }
                varValue ??= m.Value;
                return varValue;
            });
        return result;
    }

    /// <summary>
    /// Rebuilds the string by hand because each value is awaited. Text between matches is copied,
    /// and i marks the end of the last match. For "a%X%b", the match has index 1 and length 3: it
    /// appends "a" and the value, sets i to 4, then appends "b".
    /// </summary>
    public async Task<string> ResolvePathAsync(string path, Func<string, CancellationToken, Task<string?>>? varResolver = null, CancellationToken cancellationToken = default)
    {
        var sb = new StringBuilder();
        var i = 0;
        var regex = IPathResolver.GetVarsDetectRegex();
        foreach ( Match m in regex.Matches(path))
        {
            sb.Append(path.Substring(i, m.Index - i));
            var result = await ResolveMatchAsync(m).ConfigureAwait(false);
            sb.Append(result);
            i = m.Index + m.Length;
            // Cancellation is checked after each placeholder. The token is also passed to the
            // per-call resolver.
            cancellationToken.ThrowIfCancellationRequested();
        }

        // Copies any text after the last placeholder, or the whole path when nothing matched.
        if (i < path.Length)
        {
            sb.Append(path.Substring(i, path.Length - i));
        }
        return sb.ToString();

        async Task<string> ResolveMatchAsync(Match m)
        {
            var varName = m.Groups[IPathResolver.VarNameGroup].Value;
            var varValue = varResolver == null ? null : await varResolver(varName, cancellationToken).ConfigureAwait(false);
            if (varValue == null)
            {
                lock (_varResolvers)
                {
                    // The registered resolvers run synchronously under the lock, newest first, as
                    // in ResolvePath. Cancellation is checked before each one.
                    for (var i = _varResolvers.Count - 1; i >= 0 && varValue == null; i--)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        varValue = _varResolvers[i].ResolveVar(varName);
                    }
                }
            }
            varValue ??= m.Value;
            return varValue;
        }
    }
}
