namespace QUAREVIA.Framework.Domain.DataContract
{
    using System.Collections.Generic;

    public interface IValidatableObject
    {
        IEnumerable<ValidationResult> Validate(ValidationContext validationContext);
    }
}
