using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-start-large-file
internal class B2StartLargeFileResponseData : B2FileData
{
}
