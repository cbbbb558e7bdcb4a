/*
 * Validation hook that returns DataAnnotations results; it shares its name with the imported
 * DataAnnotations interface, and this one wins inside the namespace.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public interface IValidatableObject
    {
        IEnumerable<ValidationResult> Validate(ValidationContext validationContext);
    }
}
