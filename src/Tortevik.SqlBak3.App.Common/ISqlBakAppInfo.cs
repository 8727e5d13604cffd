/*
 * Describes the product's identity: version, names, agent identity and a builder for its web
 * links.
 */
using System;
using System.Reflection;
using Tortevik.Common;
using Tortevik.SqlBak3.Common;

namespace Tortevik.SqlBak3.App.Common;

public interface ISqlBakAppInfo
{
    /// <summary>
    /// Reads the entry assembly's version and falls back to a new Version() when there is no entry
    /// assembly. As a default interface member, it is reachable only through the interface type.
    /// </summary>
    public AppVersion ProductVersion => new (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version());

    string ProducerName { get; }
 
    string ProductName { get; }
    
    string ProductShortName { get; }
    
    string AgentId { get; }

    string AgentName { get; }
    
    ISqlBakAppUrlBuilder UrlBuilder { get; }
    
}
