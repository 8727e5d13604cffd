using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-get-file-info
internal class B2GetFileInfoResponseData : B2FileData
{
}
