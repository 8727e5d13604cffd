/*
 * Common contract for every error body type here: turn the parsed fields into one readable text.
 */
namespace Tortevik.SqlBak3.OAuth2.Data;

internal interface IErrorData
{
	string GetErrorMessage();
}
