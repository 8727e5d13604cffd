/*
 * Holds one validation error message and the dotted path built from the given segments by
 * CombineJsonPath.
 */
namespace Tortevik.Utils.Json;

public class JsonValidationResult
{
	public JsonValidationResult(string errorMessage, params string[] paths)
	{
		Path = JsonValidationHelper.CombineJsonPath(paths);
		ErrorMessage = errorMessage;
	}

	public string Path { get; init; }

	public string ErrorMessage { get; init; }
}
