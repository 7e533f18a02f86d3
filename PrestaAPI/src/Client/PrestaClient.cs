/*
 * PrestaClient holds the shop's base URL and the Basic authorization value. Its Send is the single
 * point where requests leave: it buffers the whole reply and turns an error status into an
 * exception carrying the shop's own messages. Parse and XmlContent convert between bytes and
 * XElement for the factories. PrestaXml is a reflection mapper over public fields. Read builds an
 * instance and fills the fields whose names match child elements, recursing into lists and nested
 * classes, and Write does the reverse, with List<language> written as language entries with an id
 * attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using PrestaAPI.Entities;
using PrestaAPI.Entities.AuxEntities;

namespace PrestaAPI.Lib
{
    /// <summary>
    /// HTTP access to the shop webservice: {url}/{path}, the key as the basic-auth user.
    /// </summary>
    public abstract class PrestaClient
    {
        /// <summary>
        /// A single HttpClient is shared by every client. Authorization is set on each request
        /// message, not on the shared client, so clients with different keys don't affect each
        /// other.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        private readonly string baseUrl;
        private readonly string authorization;

        protected PrestaClient(string baseUrl, string account)
        {
            this.baseUrl = baseUrl.TrimEnd('/');
            // The account key is the user name and the password is empty, hence the trailing ":"
            // before Base64.
            authorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(account + ":"));
        }

        /// <summary>
        /// Sends one request and returns the body; a shop error throws with the shop's message,
        /// except 404 when notFoundAsNull is set, which gives null.
        /// </summary>
        protected byte[] Send(HttpMethod method, string path, HttpContent content = null, bool notFoundAsNull = false)
        {
            using HttpRequestMessage request = new HttpRequestMessage(method, baseUrl + "/" + path) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authorization);
            using HttpResponseMessage response = Http.Send(request);
            // The body is buffered before the status check so that an error reply can still be
            // parsed for its message.
            MemoryStream body = new MemoryStream();
            response.Content.ReadAsStream().CopyTo(body);
            // A 404 becomes null only when the caller asked for it. Otherwise it falls through to
            // the error branch.
            if (response.StatusCode == HttpStatusCode.NotFound && notFoundAsNull)
                return null;
            if (!response.IsSuccessStatusCode)
            {
                // The HTTP reason phrase stays as the message when the body isn't XML, because the
                // parse exception is swallowed. XML with no message element gives an empty
                // message.
                string message = response.ReasonPhrase;
                try
                {
                    message = string.Join("; ", XDocument.Parse(Encoding.UTF8.GetString(body.ToArray())).Descendants("message").Select(m => m.Value));
                }
                catch (Exception) { }
                throw new Exception("Sklep odpowiedział " + (int)response.StatusCode + " na " + method + " " + path + ": " + message);
            }
            return body.ToArray();
        }

        protected static XElement Parse(byte[] body)
        {
            // Returns the document's root element, normally "prestashop", which the factories
            // search below.
            return XDocument.Load(new MemoryStream(body)).Root;
        }

        protected static HttpContent XmlContent(XElement root)
        {
            return new StringContent(new XDocument(root).ToString(), Encoding.UTF8, "text/xml");
        }
    }

    /// <summary>
    /// Entity classes to and from the webservice XML, by their public fields: scalars as text,
    /// List&lt;language&gt; as &lt;language id="N"&gt; entries, other lists and classes as nested elements.
    /// </summary>
    internal static class PrestaXml
    {
        /// <summary>
        /// Gives every list and nested class field a new instance and every string field "".
        /// </summary>
        public static void Init(object o)
        {
            foreach (FieldInfo f in o.GetType().GetFields())
            {
                // string is checked first because string is also a class and has no parameterless
                // constructor.
                if (f.FieldType == typeof(string))
                    f.SetValue(o, "");
                else if (f.FieldType.IsClass)
                    f.SetValue(o, Activator.CreateInstance(f.FieldType));
            }
        }

        public static object Read(Type type, XElement e)
        {
            // A language entry takes its id from the attribute and its text from the element
            // content.
            if (type == typeof(language))
                return new language { id = long.Parse(e.Attribute("id").Value), Value = e.Value };
            object o = Activator.CreateInstance(type);
            foreach (FieldInfo f in type.GetFields())
            {
                // Fields are matched to child elements by exact name. A field with no element
                // keeps its constructor default.
                XElement x = e.Element(f.Name);
                if (x != null)
                    f.SetValue(o, ReadValue(f.FieldType, x));
                else if (f.Name == "id" && e.Attribute("id") != null)
                    f.SetValue(o, ReadValue(f.FieldType, new XElement("id", e.Attribute("id").Value)));
            }
            return o;
        }

        private static object ReadValue(Type type, XElement x)
        {
            if (type == typeof(string))
                return x.Value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                // Every child element becomes one item of the list's type, whatever the child is
                // named.
                foreach (XElement item in x.Elements())
                    list.Add(Read(type.GetGenericArguments()[0], item));
                return list;
            }
            if (type.IsClass)
                return Read(type, x);
            Type underlying = Nullable.GetUnderlyingType(type);
            // An empty value gives null for a Nullable field and the type's default (0, false)
            // otherwise.
            if (x.Value.Trim() == "")
                return underlying != null ? null : Activator.CreateInstance(type);
            // Other scalars are trimmed and converted with invariant culture, so "12.50" becomes
            // 12.50m for a decimal field.
            return Convert.ChangeType(x.Value.Trim(), underlying ?? type, CultureInfo.InvariantCulture);
        }

        public static XElement Write(string name, object o)
        {
            XElement e = new XElement(name);
            foreach (FieldInfo f in o.GetType().GetFields())
            {
                object v = f.GetValue(o);
                // Written as <field><language id="1">text</language></field>, with a null Value
                // written as empty text.
                if (v is List<language> langs)
                    e.Add(new XElement(f.Name, langs.Select(l => new XElement("language", new XAttribute("id", l.id), l.Value ?? ""))));
                else if (v is IList list)
                    e.Add(new XElement(f.Name, list.Cast<object>().Select(i => Write(Singular(f.Name), i))));
                else if (v is decimal d)
                    e.Add(new XElement(f.Name, d.ToString("0.######", CultureInfo.InvariantCulture)));
                else if (v != null && v.GetType().IsClass && !(v is string))
                    e.Add(Write(f.Name, v));
                else if (v != null)
                    e.Add(new XElement(f.Name, Convert.ToString(v, CultureInfo.InvariantCulture)));
            }
            return e;
        }

        /// <summary>
        /// Element name of one item of a plural name: categories - category, addresses - address.
        /// </summary>
        public static string Singular(string plural)
        {
            // The "ies" rule comes first: "categories" becomes "category".
            if (plural.EndsWith("ies"))
                return plural.Substring(0, plural.Length - 3) + "y";
            // Only the "es" is dropped, so "addresses" becomes "address" and not "addresse".
            if (plural.EndsWith("sses"))
                return plural.Substring(0, plural.Length - 2);
            // "products" becomes "product". A name not ending in "s" stays unchanged.
            return plural.EndsWith("s") ? plural.Substring(0, plural.Length - 1) : plural;
        }
    }
}
