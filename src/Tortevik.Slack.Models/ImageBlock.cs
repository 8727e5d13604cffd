using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Tortevik.Utils.Json;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents an image block.
    /// </summary>
    public class ImageBlock : AbstractMessageBlock
    {
        internal const string Type_Value = "image";

        internal const string ImageUrl_JsonProperty = "image_url";

        internal const string AltText_JsonProperty = "alt_text";

        internal const string Title_JsonProperty = "title";

        private readonly PlainTextElement _title;

        /// <summary>
        /// Leaves "title" out of the JSON when its text is empty, which is the constructors'
        /// default. property.Name is the JSON name, so it is compared with Title_JsonProperty. The
        /// exact type check leaves every other type untouched.
        /// </summary>
        internal static void ElementTypeInfoResolver(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Type == typeof(ImageBlock))
            {
                foreach (var property in typeInfo.Properties)
                {
                    if (property.Name == Title_JsonProperty)
                    {
                        property.ShouldSerialize = (obj, value) => ((PlainTextElement)value!).Text.Length > 0;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageBlock"/> class.
        /// </summary>
        /// <param name="imageUrl">
        /// The url of the image to be displayed. Maximum length for this field is 3000 characters.
        /// </param>
        /// <param name="altText">A plain-text summary of the image. This should not contain any markup).
        /// Maximum length for this field is 2000 characters.</param>
        /// <param name="title">The title of the block, in the form of a plain_text text object.
        /// Maximum length for the text in this field is 2000 characters.</param>
        public ImageBlock(string imageUrl, string altText, string title)
        {
            // The title accepts 0 to 2000 characters. An empty title is valid and is then not
            // serialized.
            _title = new PlainTextElement(0, 2000) { Text = title };
            ImageUrl = imageUrl;
            AltText = altText;
        }

        public ImageBlock(string imageUrl, string altText) : this(imageUrl, altText, string.Empty)
        { }

        public ImageBlock(string imageUrl) : this(imageUrl, string.Empty)
        { }

        /// <summary>
        /// Leaves ImageUrl empty, which fails validation (1 to 3000 characters) until a URL is set.
        /// </summary>
        public ImageBlock(): this(string.Empty)
        { }
        
        [JsonIgnore]
        public override string Type => Type_Value;
        
        /// <summary>
        /// Gets or sets the URL of the image to be displayed.
        /// </summary>
        [JsonPropertyName(ImageUrl_JsonProperty)]
        public string ImageUrl { get; set; }
        
        /// <summary>
        /// Gets or sets a plain-text summary of the image.
        /// This should not contain any markup).
        /// </summary>
        [JsonPropertyName(AltText_JsonProperty)]
        public string AltText { get; set; }
        
        /// <summary>
        /// Gets or sets the title of the block, in the form of a plain_text text object.
        /// Maximum length for the text in this field is 2000 characters.
        /// </summary>
        [JsonPropertyName(Title_JsonProperty)]
        public PlainTextElement Title
        {
            get => _title;
            // Copies Text and Emoji into the owned element, so the 0 to 2000 bounds stay whatever
            // the bounds of value are. A null value throws.
            set
            {
                _title.Text = value.Text;
                _title.Emoji = value.Emoji;
            }
        }

        public override IEnumerable<JsonValidationResult> Validate(string path)
        {
            // AltText may be empty (0 to 2000 characters); ImageUrl may not.
            return base.Validate(path)
                .Concat(JsonValidationHelper.ValidateStringLength(ImageUrl, 1, 3000, path, ImageUrl_JsonProperty))
                .Concat(JsonValidationHelper.ValidateStringLength(AltText, 0, 2000, path, AltText_JsonProperty))
                .Concat(Title.Validate(JsonValidationHelper.CombineJsonPath(path, Title_JsonProperty)));
        }
    }
}
