using System;

namespace QuaraNo.Common.Xml
{
    /// <summary>
    /// Marks a property that XmlHelper fills from the child element of the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializerAttribute : Attribute
    {
        /// <summary>
        /// Prefix of the element, resolved in the document (for example "d" for "DAV:").
        /// </summary>
        public string Namespace { get; set; }

        /// <summary>
        /// The items of the list stand directly as repeated child elements.
        /// </summary>
        public bool Inline { get; set; }
    }
}
