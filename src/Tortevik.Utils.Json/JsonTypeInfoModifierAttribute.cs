/*
 * Marks static methods that adjust System.Text.Json type metadata, and collects the marked methods
 * of a given type by reflection as delegates. The sequence is lazy. Each method's signature is
 * checked only when enumeration reaches it, so a non-void return or a wrong parameter list throws
 * InvalidOperationException while the caller iterates.
 */
using System.Reflection;
using System.Text.Json.Serialization.Metadata;

namespace Tortevik.Utils.Json;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public sealed class JsonTypeInfoModifierAttribute : Attribute
{
	public static IEnumerable<Action<JsonTypeInfo>> GetJsonTypeInfoModifiers(Type type)
	{
		var methodInfos = type
			.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
			.Where(m => m.GetCustomAttribute<JsonTypeInfoModifierAttribute>() != null)
			.ToArray();
		foreach (var methodInfo in methodInfos)
		{
			if (methodInfo.ReturnType != typeof(void)) throw new InvalidOperationException($"Invalid signature of the \"{type.FullName}.{methodInfo.Name}\" method.\r\nA method marked with the JsonTypeInfoModifier attribute must be void.");
			if (!ExpectedParameters.SequenceEqual(methodInfo.GetParameters().Select(p => p.ParameterType))) throw new InvalidOperationException($"Invalid signature of the \"{type.FullName}.{methodInfo.Name}\" method.\r\nA method marked with the JsonTypeInfoModifier attribute must have the following set of parameters:\r\n({string.Join(", ", ExpectedParameters.Select((t, i) => $"{t.Name} p{i:d}"))}).");
			// Each delegate invokes the static method with a null target, passing the JsonTypeInfo
			// as its only argument.
			yield return jsonTypeInfo => methodInfo.Invoke(null, [jsonTypeInfo]);
		}
	}

	public static readonly Type[] ExpectedParameters = [typeof(JsonTypeInfo)];
}
