using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Eu.Teltaza.MilleCommons.Beans.Beans
{
    /// <summary>
    /// Static class containing an extension methods for generics variables
    /// </summary>
    public static class GenericExtensionMethods
    {
        /// <summary> codiceErrore dell'elenco esenti MEF: nessun errore </summary>
        public const string OK_KEY = "0";

        /// <summary> codiceMessaggio dell'elenco assistiti MEF che non segnala anomalie (esito dell'elaborazione) </summary>
        public const string KO_KEY = "0000";

        /// <summary> codiceErrore dell'elenco esenti MEF: nessun esente trovato </summary>
        public const string MEF_EXEMPTION_NOT_FOUND_KEY = "1";

        /// <summary>
        /// Serializzazione XML dell'oggetto
        /// </summary>
        public static string Serialize<T>(this T value, bool indent = false)
        {
            // The runtime type of value is used, not T, so a derived object keeps its own members
            // in the XML. A null value throws here before any writer is opened.
            var serializer = new System.Xml.Serialization.XmlSerializer(value.GetType());
            using (var text = new System.IO.StringWriter())
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = indent }))
            {
                serializer.Serialize(writer, value);
                // Flush pushes buffered output into the StringWriter before it is read. Because a
                // StringWriter reports UTF-16, the XML declaration it writes names utf-16, not
                // UTF-8.
                writer.Flush();
                return text.ToString();
            }
        }

        /// <summary>
        /// Deserializzazione XML della stringa
        /// </summary>
        public static T Deserialize<T>(this string xml)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (var text = new System.IO.StringReader(xml))
                return (T)serializer.Deserialize(text);
        }

        /// <summary>
        /// Equivalent string to hex
        /// </summary>
        /// <param name="asciiString">String source to convert in hex format</param>
        /// <returns>Hex conversion of paramater: asciiString</returns>
        public static string StringToHex(this string asciiString)
        {
            string strHex = "";

            try
            {
                // A null string throws inside this loop and ends in the catch, so it returns an
                // empty string. "{0:X2}" is only a minimum width: 'A' gives "41", but a character
                // above 0xFF gives four digits, for example U+20AC gives "20AC".
                foreach (char c in asciiString)
                {
                    strHex += String.Format("{0:X2}", (int)c);
                }
            }
            catch
            {
                return string.Empty;
            }

            return strHex.ToUpper();
        }

        /// <summary>
        /// Equivalent hex to string
        /// </summary>
        /// <param name="hexString"> Hex string format</param>
        /// <returns>String of conversion of parameter: hexString</returns>
        public static string HexToString(this string hexString)
        {
            string strOut = "";

            // Each pair of digits becomes one character from 0 to 255, so "4142" gives "AB". An
            // odd length throws ArgumentOutOfRangeException on the last digit, and a non-hex pair
            // throws FormatException.
            while (hexString.Length > 0)
            {
                strOut += Convert.ToChar(Convert.ToUInt32(hexString.Substring(0, 2), 16)).ToString();
                hexString = hexString.Substring(2, hexString.Length - 2);
            }

            return strOut;
        }

        public static string esa2string(this string hexString)
        {

            string hexValues = "0123456789ABCDEF";
            System.Text.Encoding _enc = System.Text.Encoding.GetEncoding("UTF-8");
            // Unlike HexToString, the bytes are decoded as UTF-8, so "C3A8" gives "è". With an odd
            // length the last digit is ignored. A digit missing from hexValues counts as -1.
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length - 1; i += 2)
            {
                char hexChar1 = hexString[i];
                char hexChar2 = hexString[i + 1];
                byte b = (byte)(hexValues.IndexOf(char.ToUpper(hexChar1)) * 16 + hexValues.IndexOf(char.ToUpper(hexChar2)));
                bytes[i / 2] = b;
            }

            return _enc.GetString(bytes);
        }
        /// <summary>
        /// Convert String to true or false logic value from these standard(1,0) or Y o N or T o F (case insensitive)
        /// </summary>
        /// <param name="logicString">String to convert in logic boolean value</param>
        /// <returns>true or false depending from string parameter input</returns>
        public static bool StringToLogic(this string logicString)
        {
            // Apart from the exact "true", only the first character decides. "10", "yes", "t" and
            // "2" give true, while "0", "N" and "false" give false.
            if (string.IsNullOrEmpty(logicString))
                return false;

            logicString = logicString.ToLower();

            if (logicString.Equals("true"))
                return true;
            if (logicString.Substring(0, 1).Equals("1"))
                return true;
            if (logicString.Substring(0, 1).Equals("y"))
                return true;
            if (logicString.Substring(0, 1).Equals("t"))
                return true;
            if (logicString.Substring(0, 1).Equals("2"))
                return true;
            else
                return false;
        }

        public static DateTime? StringToDate(this string dateTimeString)
        {
            // Parsing uses the current culture. Text that cannot be parsed gives null instead of
            // throwing.
            return DateTime.TryParse(dateTimeString, out DateTime dateTime) ? dateTime : (DateTime?)null;
        }

        /// <summary>
        /// Metodo di estensione per il dizionario generico
        /// </summary>
        public static object GetParameter(this Dictionary<string, object> parameters, string parameterName)
        {
            // A missing name gives null. The string overload gives an empty string instead.
            if (parameters.TryGetValue(parameterName, out var result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Metodo per inserire un parametro
        /// </summary>
        public static Dictionary<string, object> AddParameter(this Dictionary<string, object> parameters, string parameterName, object parameterValue)
        {
            // An existing name is overwritten and a new one is added. The same dictionary is
            // returned so calls can be chained. A null name throws.
            if (parameters.TryGetValue(parameterName, out var _))
            {
                parameters[parameterName] = parameterValue;
            }
            else
            {
                parameters.Add(parameterName, parameterValue);
            }
            return parameters;

        }

        /// <summary>
        /// Metodo di estensione per il dizionario generico
        /// </summary>
        public static string GetParameter(this Dictionary<string, string> parameters, string parameterName)
        {
            if (parameters.TryGetValue(parameterName, out var result))
            {
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Metodo per inserire un parametro
        /// </summary>
        public static Dictionary<string, string> AddParameter(this Dictionary<string, string> parameters, string parameterName, string parameterValue)
        {
            if (parameters.TryGetValue(parameterName, out var _))
            {
                parameters[parameterName] = parameterValue;
            }
            else
            {
                parameters.Add(parameterName, parameterValue);
            }
            return parameters;

        }
        /// <summary>
        /// Decode delle stringhe parametriche Xml --> Dizionario generico
        /// </summary>
        public static Dictionary<string, string> DecodeFromParamsXml(this string paramString)
        {
            var parameters = new Dictionary<string, string>();
            try
            {
                if (!string.IsNullOrEmpty(paramString))
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(paramString);
                    XmlNodeList nodes = null;
                    try
                    {
                        // Only param elements directly under a paramsXml root are read. For a
                        // duplicated name the first value wins. A param without a name attribute
                        // throws NullReferenceException, which the XmlException handler does not
                        // catch. Malformed XML gives an empty dictionary.
                        nodes = doc.SelectNodes("/paramsXml/param");

                    }
                    catch (Exception)
                    {
                        return parameters;

                    }
                    foreach (XmlNode node in nodes)
                    {
                        if (!parameters.ContainsKey(node.Attributes["name"].Value))
                        {
                            parameters.Add(node.Attributes["name"].Value, node.InnerText);
                        }
                    }
                }
            }
            catch (XmlException)
            {
            }
            return parameters;
        }
        /// <summary>
        /// Encode del dizionario generico --> Xml
        /// </summary>
        public static string EncodeToParamsXml(this Dictionary<string, string> parameters)
        {

            var doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?> <paramsXml></paramsXml>");
            foreach (KeyValuePair<string, string> keyValue in parameters)
            {
                var element = doc.CreateElement("param");
                element.InnerText = keyValue.Value;
                var attrName = doc.CreateAttribute("name");
                attrName.Value = keyValue.Key;
                element.Attributes.Append(attrName);
                doc.DocumentElement.AppendChild(element);
            }
            // InnerXml keeps the UTF-8 declaration at the start of the returned string.
            return doc.InnerXml;
        }

        /// <summary>
        /// Aggiunta di un nuovo parametro (stringa) alla string Xml
        /// </summary>
        public static string AddToParamsXml(this string paramsXml, string paramName, string paramValue)
        {
            // A null value returns the input unchanged. Otherwise the whole string is decoded and
            // encoded again, so malformed input becomes XML with only this parameter, and
            // duplicate names collapse to their first value.
            if (paramValue != null)
            {
                var parameters = DecodeFromParamsXml(paramsXml);
                AddParameter(parameters, paramName, paramValue);
                paramsXml = EncodeToParamsXml(parameters);
            }
            return paramsXml;
        }


        public static string GetOid(this OID_Organization value)
        {
            // Every OID_Organization member must have a Description attribute. A value that is not
            // a named member makes GetMember return an empty array, and indexing it throws
            // IndexOutOfRangeException.
            return ((System.ComponentModel.DescriptionAttribute)typeof(OID_Organization)
                .GetMember(value.ToString())[0]
                .GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)[0]).Description;
        }


    }
}
