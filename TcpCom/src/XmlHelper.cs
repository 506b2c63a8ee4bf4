/*
 * Converts between the XML that XmlSerializer writes and the form sent on the wire, working on the
 * text with regular expressions. XmlToJavaStyle drops prefixed namespace declarations and can
 * lower-case the first letter of element names. XmlToNetStyle drops the XML declaration, adds the
 * schema-instance and schema namespace declarations to elements named like the type, and can
 * upper-case first letters.
 */
using System;
using System.Text.RegularExpressions;

namespace TcpCom
{
    public static class XmlHelper
    {
        /// <summary>
        /// For example &lt;Message xmlns:xsi="a" xmlns:xsd="b"&gt; becomes &lt;Message&gt;; the
        /// lazy match stops at the first closing quote so other attributes survive.
        /// </summary>
        public static string XmlToJavaStyle(Type type, string xml, bool forceCamelCaseElementNames = false)
        {
            // remove the namespace references
            xml = Regex.Replace(xml, @"\sxmlns:\w+="".*?""", String.Empty);

            // With type Message, <Message><MsgTitle>Hi</MsgTitle></Message> becomes
            // <Message><msgTitle>Hi</msgTitle></Message>; the pattern needs a word character right
            // after the bracket, so declarations and comments are left alone.
            if (forceCamelCaseElementNames)
            {

                // change the first characater of element names, but not the root element, they remain unchanged
                xml = Regex.Replace(xml, @"<(\w+)", (Match s) =>
                {
                    var name = s.Groups[1].Value;
                    return "<" + (name == type.Name ? name : MakeFirstLower(name));
                });
                xml = Regex.Replace(xml, @"</(\w+)", (Match s) =>
                {
                    var name = s.Groups[1].Value;
                    return "</" + (name == type.Name ? name : MakeFirstLower(name));
                });
            }

            return xml;

        }

        /// <summary>
        /// The lookahead [\s/&gt;] lets only whole names match: &lt;Message&gt; and
        /// &lt;Message/&gt; gain the declarations while &lt;MessageBody&gt; does not. Every element
        /// with that name gets them, not only the root.
        /// </summary>
        public static string XmlToNetStyle(Type type, string xml, bool removeDecl = true, bool forcePascalCaseElementNames = false)
        {
            // remove the xml decaration
            if (removeDecl)
                xml = Regex.Replace(xml, @"<\?xml[^>]*>", string.Empty);

            // put the namespaces back - on the type element so as to cover as many references as we can
            xml = Regex.Replace(xml, "<" + type.Name + @"(?=[\s/>])", "<" + type.Name + "  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" ");

            // Mirror of the camel-case step, so <msgBody> becomes <MsgBody>, while elements named
            // exactly like the type stay as they are.
            if (forcePascalCaseElementNames)
            {

                // change the first characater of element names, but not the root element, they remain unchanged
                xml = Regex.Replace(xml, @"<(\w+)", (Match s) =>
                {
                    var name = s.Groups[1].Value;
                    return "<" + (name == type.Name ? name : MakeFirstUpper(name));
                });
                xml = Regex.Replace(xml, @"</(\w+)", (Match s) =>
                {
                    var name = s.Groups[1].Value;
                    return "</" + (name == type.Name ? name : MakeFirstUpper(name));
                });

            }

            return xml;
        }

        /// <summary>
        /// Returns the name unchanged when empty or already capitalized; otherwise only the first
        /// character changes, using the current culture's rules, so "msgID" gives "MsgID".
        /// </summary>
        static string MakeFirstUpper(string name)
        {
            if (name.Length == 0)
            {
                return name;
            }
            if (char.IsUpper(name[0]))
            {
                return name;
            }
            if (name.Length == 1)
            {
                return name.ToUpper();
            }
            var chars = name.ToCharArray();
            chars[0] = char.ToUpper(chars[0]);
            return new string(chars);
        }
        /// <summary>
        /// Same steps in the other direction, so "MsgTitle" gives "msgTitle" and "a" stays "a".
        /// </summary>
        static string MakeFirstLower(string name)
        {
            if (name.Length == 0)
            {
                return name;
            }
            if (char.IsLower(name[0]))
            {
                return name;
            }
            if (name.Length == 1)
            {
                return name.ToLower();
            }
            var chars = name.ToCharArray();
            chars[0] = char.ToLower(chars[0]);
            return new string(chars);
        }



    }

}
