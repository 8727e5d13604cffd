using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Tortevik.Utils.Json;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
[CompilerGenerated]
internal class JsonStrings
{
	private static ResourceManager resourceMan;

	private static global::System.Globalization.CultureInfo resourceCulture;

	internal JsonStrings()
	{
	}

	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
	internal static ResourceManager ResourceManager
	{
		get
		{
			if (resourceMan == null)
			{
				ResourceManager temp = (resourceMan = new ResourceManager("Tortevik.Utils.Json.JsonStrings", typeof(JsonStrings).Assembly));
			}
			return resourceMan;
		}
	}

	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
	internal static global::System.Globalization.CultureInfo Culture
	{
		get
		{
			return resourceCulture;
		}
		set
		{
			resourceCulture = value;
		}
	}

	internal static string FailedToCreateItemConverter1 => ResourceManager.GetString("FailedToCreateItemConverter1", resourceCulture);

	internal static string FailedToCreateKeyConverter1 => ResourceManager.GetString("FailedToCreateKeyConverter1", resourceCulture);

	internal static string HexStringExpected => ResourceManager.GetString("HexStringExpected", resourceCulture);

	internal static string InvalidConverterType1 => ResourceManager.GetString("InvalidConverterType1", resourceCulture);

	internal static string InvalidEnumMember2 => ResourceManager.GetString("InvalidEnumMember2", resourceCulture);

	internal static string InvalidJavaScriptDateString1 => ResourceManager.GetString("InvalidJavaScriptDateString1", resourceCulture);

	internal static string InvalidJsonPaths => ResourceManager.GetString("InvalidJsonPaths", resourceCulture);

	internal static string InvalidMailAddressString1 => ResourceManager.GetString("InvalidMailAddressString1", resourceCulture);

	internal static string InvalidStringLength2 => ResourceManager.GetString("InvalidStringLength2", resourceCulture);

	internal static string InvalidStringValueError1 => ResourceManager.GetString("InvalidStringValueError1", resourceCulture);

	internal static string InvalidStringValueError2 => ResourceManager.GetString("InvalidStringValueError2", resourceCulture);

	internal static string InvalidTokenType2 => ResourceManager.GetString("InvalidTokenType2", resourceCulture);

	internal static string InvalidUriError1 => ResourceManager.GetString("InvalidUriError1", resourceCulture);

	internal static string InvalidValueError1 => ResourceManager.GetString("InvalidValueError1", resourceCulture);

	internal static string InvalidValueError2 => ResourceManager.GetString("InvalidValueError2", resourceCulture);

	internal static string MailAddressExpected => ResourceManager.GetString("MailAddressExpected", resourceCulture);

	internal static string RegexExpected => ResourceManager.GetString("RegexExpected", resourceCulture);

	internal static string RequiredValueNotSpecified => ResourceManager.GetString("RequiredValueNotSpecified", resourceCulture);

	internal static string UnsupportedValueError1 => ResourceManager.GetString("UnsupportedValueError1", resourceCulture);

	internal static string UnsupportedValueError2 => ResourceManager.GetString("UnsupportedValueError2", resourceCulture);

	internal static string ValidMaxGEValue1 => ResourceManager.GetString("ValidMaxGEValue1", resourceCulture);

	internal static string ValidMaxGValue1 => ResourceManager.GetString("ValidMaxGValue1", resourceCulture);

	internal static string ValidMinGEValue1 => ResourceManager.GetString("ValidMinGEValue1", resourceCulture);

	internal static string ValidMinGValue1 => ResourceManager.GetString("ValidMinGValue1", resourceCulture);

	internal static string ValidRange2 => ResourceManager.GetString("ValidRange2", resourceCulture);

	internal static string ValidValues1 => ResourceManager.GetString("ValidValues1", resourceCulture);
}
