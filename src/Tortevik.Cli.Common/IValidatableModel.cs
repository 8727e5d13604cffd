using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Tortevik.Cli.Common
{
    /// <summary>
    /// A model which can be validated.
    /// </summary>
    public interface IValidatableModel
    {
        /// <summary>
        /// Returns the model's validation results as DataAnnotations ValidationResult objects.
        /// </summary>
        IEnumerable<ValidationResult> Validate();
    }
}
