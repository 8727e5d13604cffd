/*
 * Expands %name% placeholders in paths using per-call and registered resolvers. Resolvers are
 * registered either permanently, or transiently through a disposable handle.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Tortevik.SqlBak3.App.Common;

public partial interface IPathResolver
{
    void RegisterPermanentVarRezolver(Func<string, string?> varResolver);

    IDisposable RegisterVarRezolver(Func<string, string?> varResolver);

    /// <summary>
    /// Names the regex group that captures the variable name inside the percent signs.
    /// </summary>
    const string VarNameGroup = "n";
    
    /// <summary>
    /// Matches one or more non-% characters between two percent signs. For example, "%TEMP%\x"
    /// yields group n = "TEMP". A lone "%" or an empty "%%" does not match.
    /// </summary>
    [GeneratedRegex($"%(?'{VarNameGroup}'[^%]+)%", RegexOptions.Multiline)]
    public static partial Regex GetVarsDetectRegex();
    
    static bool PathContainsVar(string path) => GetVarsDetectRegex().IsMatch(path);
    
    string ResolvePath(string path, Func<string, string?>? varResolver = null);    
    
    Task<string> ResolvePathAsync(string path, Func<string, CancellationToken, Task<string?>>? varResolver = null, CancellationToken cancellationToken = default);
}
