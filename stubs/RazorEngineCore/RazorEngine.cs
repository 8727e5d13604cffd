// Stand-in for the RazorEngineCore package, which is not served here: only the members the program calls.
// It hands the work on to served packages: Microsoft.AspNetCore.Razor.Language turns a template into C#,
// Microsoft.CodeAnalysis.CSharp compiles that C# into an assembly in memory.
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using Microsoft.AspNetCore.Razor.Language;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace RazorEngineCore;

public interface IRazorEngineCompilationOptionsBuilder
{
	void AddAssemblyReference(Assembly assembly);
	void AddUsing(string namespaceName);
	void Inherits(Type type);
}

public interface IRazorEngineCompiledTemplate<out T>
{
	string Run(Action<T> initializer);
	Task<string> RunAsync(Action<T> initializer);
}

public class RazorEngine
{
	/// <summary>
	/// The constraint asks for RazorEngineTemplateBase, where RazorEngineCore asks only for its
	/// IRazorEngineTemplate interface.
	/// </summary>
	public IRazorEngineCompiledTemplate<T> Compile<T>(string content, Action<IRazorEngineCompilationOptionsBuilder> builderAction = null,
		CancellationToken cancellationToken = default) where T : RazorEngineTemplateBase
	{
		var options = new OptionsBuilder { BaseType = typeof(T) };
		options.Assemblies.Add(typeof(T).Assembly);
		builderAction?.Invoke(options);

		var template = new StringBuilder();
		foreach (var name in options.Usings)
			template.Append("@using ").AppendLine(name);
		template.Append(content);

		var projectEngine = RazorProjectEngine.Create(RazorConfiguration.Default, RazorProjectFileSystem.Create("."), builder =>
		{
			builder.SetNamespace("TemplateNamespace");
			builder.SetBaseType(ToCSharpName(options.BaseType));
			builder.ConfigureClass((_, node) =>
			{
				node.ClassName = "Template";
				node.Modifiers.Clear();
				node.Modifiers.Add("public");
			});
		});
		var document = RazorSourceDocument.Create(template.ToString(), "Template.cshtml");
		var code = projectEngine.Process(document, null, [], []).GetCSharpDocument().GeneratedCode;

		var references = options.Assemblies
			.Concat(new[] { typeof(RazorEngineTemplateBase), typeof(object), typeof(Microsoft.CSharp.RuntimeBinder.Binder), typeof(Enumerable), typeof(System.Linq.Expressions.Expression) }.Select(t => t.Assembly))
			.Concat(new[] { "netstandard", "System.Runtime", "System.Collections" }.Select(n => Assembly.Load(new AssemblyName(n))))
			.Distinct()
			.Select(a => MetadataReference.CreateFromFile(a.Location));
		var compilation = CSharpCompilation.Create($"RazorTemplate_{Guid.NewGuid():N}",
			[CSharpSyntaxTree.ParseText(code, cancellationToken: cancellationToken)], references,
			new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, nullableContextOptions: NullableContextOptions.Disable));

		using var stream = new MemoryStream();
		var result = compilation.Emit(stream, cancellationToken: cancellationToken);
		if (!result.Success)
			throw new InvalidOperationException("Unable to compile template: " + string.Join(Environment.NewLine,
				result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
		stream.Position = 0;
		var type = AssemblyLoadContext.Default.LoadFromStream(stream).GetType("TemplateNamespace.Template");
		return new CompiledTemplate<T>(type);
	}

	public Task<IRazorEngineCompiledTemplate<T>> CompileAsync<T>(string content, Action<IRazorEngineCompilationOptionsBuilder> builderAction = null,
		CancellationToken cancellationToken = default) where T : RazorEngineTemplateBase
		=> Task.Run(() => Compile<T>(content, builderAction, cancellationToken), cancellationToken);

	private static string ToCSharpName(Type type) => "global::" + type.FullName!.Replace('+', '.');

	private sealed class OptionsBuilder : IRazorEngineCompilationOptionsBuilder
	{
		public Type BaseType { get; set; }
		public HashSet<Assembly> Assemblies { get; } = [];
		public List<string> Usings { get; } = ["System", "System.Linq", "System.Collections.Generic"];

		public void AddAssemblyReference(Assembly assembly) => Assemblies.Add(assembly);
		public void AddUsing(string namespaceName) => Usings.Add(namespaceName);
		public void Inherits(Type type)
		{
			BaseType = type;
			Assemblies.Add(type.Assembly);
		}
	}

	private sealed class CompiledTemplate<T>(Type type) : IRazorEngineCompiledTemplate<T> where T : RazorEngineTemplateBase
	{
		public string Run(Action<T> initializer) => RunAsync(initializer).GetAwaiter().GetResult();

		public async Task<string> RunAsync(Action<T> initializer)
		{
			var template = (T)Activator.CreateInstance(type)!;
			initializer?.Invoke(template);
			await template.ExecuteAsync().ConfigureAwait(false);
			return template.Result();
		}
	}
}

/// <summary>
/// Base class of compiled templates: collects what the template writes.
/// </summary>
public abstract class RazorEngineTemplateBase
{
	private readonly StringBuilder _builder = new();
	private string _attributeSuffix;

	public dynamic Model { get; set; }

	public virtual void WriteLiteral(string literal = null) => _builder.Append(literal);

	public virtual void Write(object obj = null) => _builder.Append(obj);

	public virtual void BeginWriteAttribute(string name, string prefix, int prefixOffset, string suffix, int suffixOffset, int attributeValuesCount)
	{
		_attributeSuffix = suffix;
		WriteLiteral(prefix);
	}

	public virtual void WriteAttributeValue(string prefix, int prefixOffset, object value, int valueOffset, int valueLength, bool isLiteral)
	{
		WriteLiteral(prefix);
		if (isLiteral)
			WriteLiteral(value?.ToString());
		else
			Write(value);
	}

	public virtual void EndWriteAttribute() => WriteLiteral(_attributeSuffix);

	public virtual Task ExecuteAsync() => Task.CompletedTask;

	public virtual string Result() => _builder.ToString();
}
