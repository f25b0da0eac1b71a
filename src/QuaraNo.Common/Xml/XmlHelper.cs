/*
 * Maps XML onto objects by reflection. Deserialize parses the text and hands the root element to
 * Read, which recurses through child elements. Strings take the element text and DateTime? values
 * are parsed as UTC; any other type is created empty, and its [Serializer] properties are filled
 * from child elements named like the property. Inline lists collect every repeated child.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace QuaraNo.Common.Xml
{
    public class XmlHelper
    {
        /// <summary>
        /// Parse the xml and fill each [Serializer] property of T from the
        /// child element of the root element with the property's name.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        /// <exception cref="System.Xml.XmlException">The text is not xml.</exception>
        public T Deserialize<T>(string xml)
        {
            // The root element stands for T itself, not for a child named after T.
            return (T)Read(typeof(T), XDocument.Parse(xml).Root);
        }

        protected virtual object Read(Type type, XElement element)
        {
            if (type == typeof(string))
                return element.Value;

            // Only the nullable DateTime is handled; a text with an offset is converted to UTC.
            if (type == typeof(DateTime?))
                return DateTime.Parse(element.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

            // Any other type needs a public parameterless constructor; properties without the
            // attribute keep their defaults.
            var result = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties())
            {
                var attribute = property.GetCustomAttribute<SerializerAttribute>();
                if (attribute == null)
                    continue;

                // When the prefix is not declared on the element, the lookup gives null and the
                // name falls back to no namespace.
                var xmlNamespace = element.GetNamespaceOfPrefix(attribute.Namespace) ?? XNamespace.None;
                var name = xmlNamespace + property.Name;

                if (attribute.Inline)
                {
                    // The property type must be a concrete IList with one generic argument, such
                    // as List<T>; it is set even when empty.
                    var list = (IList)Activator.CreateInstance(property.PropertyType);
                    var itemType = property.PropertyType.GetGenericArguments()[0];
                    foreach (var child in element.Elements(name))
                        list.Add(Read(itemType, child));
                    property.SetValue(result, list);
                }
                else
                {
                    // Element takes the first match only; a missing child leaves the property
                    // unset.
                    var child = element.Element(name);
                    if (child != null)
                        property.SetValue(result, Read(property.PropertyType, child));
                }
            }
            return result;
        }
    }
}
