namespace Tortevik.Utils.Json;

/// <summary>
/// An interface for objects that can be validated.
/// </summary>
public interface IValidatableJson {
    /// <summary>
    /// Validates the current object.
    /// </summary>
    /// <param name="path">The path of the JSON object being validated.</param>
    /// <returns>An enumerable of validation errors.</returns>
    public IEnumerable<JsonValidationResult> Validate(string path);
}
