/*
 * Checks single bits of an int flag value, in a form that can be used as DataAnnotations
 * validation methods.
 */
using System.ComponentModel.DataAnnotations;

namespace ECOPES.Model.Utility;

public static class FlagValidator
{
    public static ValidationResult ValidateBit0(object value, ValidationContext context) => Validate(value, 0);

    public static ValidationResult ValidateBit1(object value, ValidationContext context) => Validate(value, 1);

    public static ValidationResult ValidateBit2(object value, ValidationContext context) => Validate(value, 2);

    public static ValidationResult ValidateBit3(object value, ValidationContext context) => Validate(value, 3);

    public static ValidationResult ValidateBit4(object value, ValidationContext context) => Validate(value, 4);

    public static ValidationResult ValidateBit5(object value, ValidationContext context) => Validate(value, 5);

    /// <summary>
    /// The cast throws unless value is a boxed int. A set bit returns a result with a null message,
    /// which fails validation, while a clear bit succeeds. For example, value 5 (binary 101) fails
    /// ValidateBit2 and ValidateBit0 but passes ValidateBit1.
    /// </summary>
    static ValidationResult Validate(object _value, int position)
    {
        var value = (int)_value;
        var marker = 1 << position;
        return (value & marker) != 0 ? new(null) : ValidationResult.Success;
    }
}
