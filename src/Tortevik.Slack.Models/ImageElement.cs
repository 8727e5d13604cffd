using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents an image element.
    /// </summary>
    public class ImageElement : AbstractMessageObject, IContextBlockElement, ISectionBlockAccessory
    {
        /// <summary>
        /// Shares the "image" value with ImageBlock.Type_Value; per its interfaces, this type
        /// serves as a context element or section accessory.
        /// </summary>
        internal const string Type_Value = "image";

        internal const string ImageUrl_JsonProperty = "image_url";

        internal const string AltText_JsonProperty = "alt_text";

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageElement"/> class.
        /// </summary>
        /// <param name="imageUrl">
        /// The url of the image to be displayed. Maximum length for this field is 3000 characters.
        /// </param>
        /// <param name="altText">
        /// A plain-text summary of the image. This should not contain any markup).
        /// Maximum length for this field is 2000 characters.
        /// </param>
        public ImageElement(string imageUrl, string altText)
        {
            ImageUrl = imageUrl;
            AltText = altText;
        }
        
        public ImageElement(string imageUrl) :this(imageUrl, string.Empty)
        { }

        /// <summary>
        /// Leaves ImageUrl empty, which fails validation until a URL is set.
        /// </summary>
        public ImageElement(): this(string.Empty)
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
        /// This should not contain any markup.
        /// </summary>
        [JsonPropertyName(AltText_JsonProperty)]
        public string AltText { get; set; }

        /// <summary>
        /// There is no block_id here, so only the two strings are checked. ImageUrl must be 1 to
        /// 3000 characters and AltText 0 to 2000, so an empty alt text passes.
        /// </summary>
        public override IEnumerable<JsonValidationResult> Validate(string path)
        {
            return JsonValidationHelper.ValidateStringLength(ImageUrl, 1, 3000, path, ImageUrl_JsonProperty)
                .Concat(JsonValidationHelper.ValidateStringLength(AltText, 0, 2000, path, AltText_JsonProperty));
        }
    }
}
