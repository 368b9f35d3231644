// Stand-in for the FHIR XML/JSON serializers and parser of Firely's SDK: FHIR XML and JSON of the stand-in model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;

namespace Hl7.Fhir.Serialization
{
    public class ParserSettings
    {
        public bool AllowUnrecognizedEnums { get; set; }
    }

    /// <summary> Names and values as FHIR writes them </summary>
    internal static class Fhir
    {
        public static readonly XNamespace Ns = "http://hl7.org/fhir";

        public static string Name(PropertyInfo property) => char.ToLower(property.Name[0]) + property.Name.Substring(1);

        /// <summary> Cancelled > cancelled, TransactionResponse > transaction-response, POST stays POST </summary>
        public static string Literal(Enum value)
        {
            string name = value.ToString();
            return name == name.ToUpper() ? name : Regex.Replace(name, "(?<!^)([A-Z])", "-$1").ToLower();
        }

        /// <summary>
        /// Children come out with Resource's own members first and the rest in reflection order,
        /// not in the element order that the FHIR definitions fix and the SDK follows.
        /// </summary>
        public static IEnumerable<KeyValuePair<PropertyInfo, object>> Children(Base instance) =>
            instance.GetType().GetProperties().OrderBy(p => p.DeclaringType == typeof(Resource) ? 0 : 1)
                .Select(p => new KeyValuePair<PropertyInfo, object>(p, p.GetValue(instance)))
                .Where(c => c.Value != null && !(c.Value is IList list && list.Count == 0));

        public static string Text(object value) => value is Enum e ? Literal(e) : value is bool b ? (b ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public class FhirXmlSerializer
    {
        /// <summary>
        /// The summary and elements arguments are ignored here, so the whole instance is always
        /// written, unlike the SDK, which trims the output to the requested summary or elements.
        /// </summary>
        public string SerializeToString(Base instance, SummaryType summary = SummaryType.False, string root = null, string[] elements = null)
        {
            var element = new XElement(Fhir.Ns + (root ?? instance.GetType().Name));
            Write(element, instance);
            return element.ToString(SaveOptions.DisableFormatting);
        }

        private static void Write(XElement element, Base instance)
        {
            foreach (var child in Fhir.Children(instance))
                foreach (var item in child.Value is IList list ? list.Cast<object>() : new[] { child.Value })
                {
                    var node = new XElement(Fhir.Ns + Fhir.Name(child.Key));
                    if (item is Resource resource)
                    {
                        var inner = new XElement(Fhir.Ns + resource.GetType().Name);
                        Write(inner, resource);
                        node.Add(inner);
                    }
                    else if (item is Base complex)
                        Write(node, complex);
                    else
                        node.SetAttributeValue("value", Fhir.Text(item));
                    element.Add(node);
                }
        }
    }

    public class FhirJsonSerializer
    {
        public string SerializeToString(Base instance)
        {
            return new JavaScriptSerializer().Serialize(Tree(instance));
        }

        private static Dictionary<string, object> Tree(Base instance)
        {
            var tree = new Dictionary<string, object>();
            if (instance is Resource)
                tree["resourceType"] = instance.GetType().Name;
            foreach (var child in Fhir.Children(instance))
            {
                // Every primitive becomes a JSON string here, so an int Total of 3 is written as
                // "3", while FHIR JSON and the SDK write integers as numbers and booleans as true
                // or false.
                Func<object, object> convert = item => item is Base complex ? (object)Tree(complex) : Fhir.Text(item);
                tree[Fhir.Name(child.Key)] = child.Value is IList list ? list.Cast<object>().Select(convert).ToList() : convert(child.Value);
            }
            return tree;
        }
    }

    public class FhirXmlParser
    {
        public ParserSettings Settings { get; set; } = new ParserSettings();

        public FhirXmlParser(ParserSettings settings = null)
        {
            Settings = settings ?? Settings;
        }

        public Base Parse(string xml, Type dataType = null)
        {
            var root = XElement.Parse(xml);
            return Read(root, dataType ?? ResourceType(root.Name.LocalName));
        }

        public T Parse<T>(string xml) where T : Base => (T)Parse(xml, typeof(T));

        private static Type ResourceType(string name) =>
            typeof(Resource).Assembly.GetType("Hl7.Fhir.Model." + name) ?? throw new FormatException("Unknown FHIR resource '" + name + "'");

        private Base Read(XElement element, Type type)
        {
            var instance = (Base)Activator.CreateInstance(type);
            foreach (var child in element.Elements())
            {
                var property = type.GetProperties().FirstOrDefault(p => Fhir.Name(p) == child.Name.LocalName)
                    ?? throw new FormatException("Unknown element '" + child.Name.LocalName + "' in " + type.Name);
                bool isList = property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>);
                var itemType = isList ? property.PropertyType.GetGenericArguments()[0] : property.PropertyType;
                object value;
                if (typeof(Resource).IsAssignableFrom(itemType) && child.Elements().Any())
                    value = Read(child.Elements().First(), ResourceType(child.Elements().First().Name.LocalName));
                else if (typeof(Base).IsAssignableFrom(itemType))
                    value = Read(child, itemType);
                else
                    value = Value((string)child.Attribute("value"), Nullable.GetUnderlyingType(itemType) ?? itemType);
                if (value == null)
                    continue;
                if (isList)
                    ((IList)property.GetValue(instance)).Add(value);
                else
                    property.SetValue(instance, value);
            }
            return instance;
        }

        private object Value(string text, Type type)
        {
            if (!type.IsEnum)
                return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
            var value = Enum.GetValues(type).Cast<Enum>().FirstOrDefault(e => Fhir.Literal(e) == text);
            if (value == null && !Settings.AllowUnrecognizedEnums)
                throw new FormatException("Literal '" + text + "' is not a valid value for enumeration '" + type.Name + "'");
            return value;
        }
    }
}
