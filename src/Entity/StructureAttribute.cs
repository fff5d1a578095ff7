using System;

namespace ECOPES.Entity
{
    /// <summary>
    /// Lists the encrypted properties of an entity for EncryptionExtension in Model.Extension
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StructureAttribute : Attribute
    {
        /// <summary>
        /// The property names listed must match the _aes byte array properties on the class, since
        /// the mapper goes by these names.
        /// </summary>
        public string[] propertyNames { get; set; }

        public StructureAttribute(string[] propertyNames)
        {
            // The array is stored as given, not copied.
            this.propertyNames = propertyNames;
        }
    }
}
