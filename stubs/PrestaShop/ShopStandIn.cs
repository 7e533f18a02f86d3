// A stand-in of the PrestaShop webservice for tests and tries: an in-memory shop answering
// /api/{resource}[/{id}] and /api/images/products/{id}[/{imageId}] in the webservice's XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace PrestaShopStandIn
{
    /// <summary>
    /// Keeps every resource as stored XML rows with ids given in order, and does what a shop does
    /// that a client reads back: a stock row per new product and combination, the derived
    /// associations, the default image, and a new shop's language, categories, currency, country,
    /// tax rule groups and order states.
    /// </summary>
    public class ShopStandIn
    {
        private class ShopError : Exception
        {
            public readonly int Status;

            public ShopError(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        private class StoredImage
        {
            public long Id;
            public long ProductId;
            public byte[] Data;
        }

        /// <summary>
        /// Fields kept per language, by resource.
        /// </summary>
        private static readonly Dictionary<string, string[]> Multilingual = new Dictionary<string, string[]>
        {
            { "products", new[] { "name", "link_rewrite", "description", "description_short", "meta_description", "meta_keywords", "meta_title" } },
            { "categories", new[] { "name", "link_rewrite" } },
            { "product_features", new[] { "name" } },
            { "product_feature_values", new[] { "value" } },
            { "product_options", new[] { "name", "public_name" } },
            { "product_option_values", new[] { "name" } },
            { "order_states", new[] { "name" } },
            { "countries", new[] { "name" } }
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string key;
        private readonly Dictionary<string, List<XElement>> tables = new Dictionary<string, List<XElement>>();
        private readonly Dictionary<string, long> lastIds = new Dictionary<string, long>();
        private readonly List<StoredImage> images = new List<StoredImage>();
        private long lastImageId;

        public readonly string ApiUrl;

        public ShopStandIn(int port, string key)
        {
            this.key = key;
            ApiUrl = "http://127.0.0.1:" + port + "/api";
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            Insert("languages", XElement.Parse("<language><name>Polski</name><iso_code>pl</iso_code><active>1</active></language>"));
            Insert("categories", XElement.Parse("<category><id_parent>0</id_parent><is_root_category>0</is_root_category><active>1</active><name>Root</name></category>"));
            Insert("categories", XElement.Parse("<category><id_parent>1</id_parent><is_root_category>1</is_root_category><active>1</active><name>Strona główna</name></category>"));
            Insert("currencies", XElement.Parse("<currency><name>Złoty</name><iso_code>PLN</iso_code><conversion_rate>1.000000</conversion_rate><active>1</active></currency>"));
            Insert("countries", XElement.Parse("<country><iso_code>PL</iso_code><active>1</active><name>Polska</name></country>"));
            foreach (string rate in new[] { "PL Standard Rate (23%)", "PL Reduced Rate (8%)", "PL Reduced Rate (5%)", "PL Exempted Rate (0%)" })
                Insert("tax_rule_groups", new XElement("tax_rule_group", new XElement("name", rate), new XElement("active", 1), new XElement("deleted", 0)));
            string[] states = { "Oczekiwanie na płatność;#4169E1", "Płatność zaakceptowana;#32CD32", "Przygotowanie w toku;#FF8C00", "Wysłane;#8A2BE2", "Dostarczone;#108510", "Anulowane;#DC143C" };
            foreach (string state in states)
                Insert("order_states", new XElement("order_state", new XElement("name", state.Split(';')[0]), new XElement("color", state.Split(';')[1])));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    int status = ex is ShopError error ? error.Status : 500;
                    XElement errors = new XElement("prestashop", new XElement("errors", new XElement("error", new XElement("code", status), new XElement("message", ex.Message))));
                    try
                    {
                        Answer(context, status, errors);
                    }
                    catch (Exception) { }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string user = "";
            // Only the user name of Basic authorization is checked against the key. The real
            // webservice also accepts the key as the ws_key query parameter, but here such a
            // request without the header gets 401.
            string authorization = request.Headers["Authorization"] ?? "";
            if (authorization.StartsWith("Basic "))
                user = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':')[0];
            if (user != key)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Webservice\"");
                throw new ShopError(401, "Wrong webservice key");
            }
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            if (path.Length < 2 || path[0] != "api")
                throw new ShopError(404, "No such path");
            if (path[1] == "images" && path.Length > 3 && path[2] == "products")
            {
                Images(context, long.Parse(path[3]), path.Length > 4 ? long.Parse(path[4]) : (long?)null);
                return;
            }
            // Any resource name is served: an unknown one gets an empty table, so a list answers
            // with no rows. The real webservice answers an error for a resource it does not have.
            string resource = path[1];
            long? id = path.Length > 2 ? long.Parse(path[2]) : (long?)null;
            switch (request.HttpMethod)
            {
                case "GET":
                    if (id.HasValue)
                        Answer(context, 200, new XElement("prestashop", Render(resource, Find(resource, id.Value))));
                    else
                        Answer(context, 200, List(resource, Query(request.Url.Query)));
                    break;
                case "POST":
                    Answer(context, 201, new XElement("prestashop", Body(request, resource).Select(e => Render(resource, Insert(resource, e)))));
                    break;
                case "PUT":
                    List<XElement> rows = Body(request, resource);
                    foreach (XElement row in rows)
                    {
                        Find(resource, id ?? Value(row, "id"));
                        Check(resource, row);
                    }
                    if (id.HasValue)
                        Answer(context, 200, new XElement("prestashop", Render(resource, Replace(resource, id.Value, rows.Single()))));
                    else
                        Answer(context, 200, new XElement("prestashop", new XElement(resource, rows.ToList().Select(e => Render(resource, Replace(resource, Value(e, "id"), e))))));
                    break;
                case "DELETE":
                    Delete(resource, id ?? throw new ShopError(400, "Delete needs an id"));
                    Answer(context, 200, new XElement("prestashop"));
                    break;
                default:
                    throw new ShopError(405, "Method not allowed");
            }
        }

        private List<XElement> Table(string resource)
        {
            if (!tables.ContainsKey(resource))
                tables[resource] = new List<XElement>();
            return tables[resource];
        }

        private XElement Find(string resource, long id)
        {
            return Table(resource).FirstOrDefault(r => Value(r, "id") == id) ?? throw new ShopError(404, "No " + Singular(resource) + " with id " + id);
        }

        /// <summary>
        /// A new row: the next id, languages and dates filled in, and the stock row of a new
        /// product or combination.
        /// </summary>
        private XElement Insert(string resource, XElement row)
        {
            Check(resource, row);
            long id = (lastIds.ContainsKey(resource) ? lastIds[resource] : 0) + 1;
            lastIds[resource] = id;
            Prepare(resource, row, id, null);
            Table(resource).Add(row);
            if (resource == "products" || resource == "combinations")
            {
                long product = resource == "products" ? id : Value(row, "id_product");
                long attribute = resource == "products" ? 0 : id;
                Insert("stock_availables", new XElement("stock_available", new XElement("id_product", product), new XElement("id_product_attribute", attribute),
                    new XElement("id_shop", 1), new XElement("id_shop_group", 0), new XElement("quantity", 0), new XElement("depends_on_stock", 0), new XElement("out_of_stock", 2)));
            }
            return row;
        }

        /// <summary>
        /// A PUT: the body becomes the whole row (the shop keeps the id and the date added).
        /// </summary>
        private XElement Replace(string resource, long id, XElement row)
        {
            List<XElement> table = Table(resource);
            int index = table.IndexOf(Find(resource, id));
            Prepare(resource, row, id, table[index]);
            table[index] = row;
            return row;
        }

        /// <summary>
        /// Only a deleted combination takes its stock rows with it. A deleted product here keeps
        /// its combinations and its stock rows, while the real shop removes a product's stock rows
        /// along with the product.
        /// </summary>
        private void Delete(string resource, long id)
        {
            Table(resource).Remove(Find(resource, id));
            if (resource == "combinations")
                Table("stock_availables").RemoveAll(s => Value(s, "id_product_attribute") == id);
        }

        /// <summary>
        /// Rejects what the shop's validation would: a stock quantity that is not a whole number.
        /// </summary>
        private static void Check(string resource, XElement row)
        {
            // This one quantity rule is the only validation here, so a row missing fields that the
            // real webservice requires, such as a product's name, is stored without an error.
            string quantity = Text(row, "quantity");
            if (resource == "stock_availables" && !long.TryParse(quantity == "" ? "0" : quantity, out _))
                throw new ShopError(400, "Property StockAvailable->quantity is not valid (" + quantity + ")");
        }

        private void Prepare(string resource, XElement row, long id, XElement old)
        {
            row.Name = Singular(resource);
            row.Elements("id").Remove();
            row.AddFirst(new XElement("id", id));
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (row.Element("date_add") != null && Text(row, "date_add") == "")
                row.Element("date_add").Value = old != null && Text(old, "date_add") != "" ? Text(old, "date_add") : now;
            if (row.Element("date_upd") != null)
                row.Element("date_upd").Value = now;
            if (!Multilingual.ContainsKey(resource))
                return;
            foreach (string field in Multilingual[resource])
            {
                XElement element = row.Element(field);
                if (element == null)
                    row.Add(element = new XElement(field));
                string text = element.Elements("language").Any() ? "" : element.Value;
                if (text != "")
                    element.RemoveNodes();
                foreach (XElement language in Table("languages"))
                {
                    if (!element.Elements("language").Any(l => (string)l.Attribute("id") == Text(language, "id")))
                        element.Add(new XElement("language", new XAttribute("id", Text(language, "id")), text));
                }
            }
        }

        /// <summary>
        /// A row as the shop shows it, with the associations it derives from the other rows.
        /// </summary>
        private XElement Render(string resource, XElement stored)
        {
            XElement row = new XElement(stored);
            long id = Value(stored, "id");
            if (resource == "products")
            {
                Associate(row, "images", images.Where(i => i.ProductId == id).Select(i => Item("image", i.Id)));
                Associate(row, "combinations", Table("combinations").Where(c => Value(c, "id_product") == id).Select(c => Item("combination", Value(c, "id"))));
                Associate(row, "stock_availables", Table("stock_availables").Where(s => Value(s, "id_product") == id)
                    .Select(s => new XElement("stock_available", new XElement("id", Value(s, "id")), new XElement("id_product_attribute", Value(s, "id_product_attribute")))));
                XElement byDefault = Table("combinations").FirstOrDefault(c => Value(c, "id_product") == id && Text(c, "default_on") == "1");
                row.Elements("id_default_combination").Remove();
                row.Add(new XElement("id_default_combination", byDefault == null ? "" : Text(byDefault, "id")));
            }
            else if (resource == "categories")
            {
                Associate(row, "products", Table("products").Where(p => p.Element("associations")?.Element("categories")?.Elements().Any(c => Value(c, "id") == id) == true)
                    .Select(p => Item("product", Value(p, "id"))));
            }
            else if (resource == "customer_threads")
            {
                Associate(row, "customer_messages", Table("customer_messages").Where(m => Value(m, "id_customer_thread") == id).Select(m => Item("customer_message", Value(m, "id"))));
            }
            return row;
        }

        private static void Associate(XElement row, string name, IEnumerable<XElement> items)
        {
            if (row.Element("associations") == null)
                row.Add(new XElement("associations"));
            row.Element("associations").Elements(name).Remove();
            row.Element("associations").Add(new XElement(name, items));
        }

        private static XElement Item(string name, long id)
        {
            return new XElement(name, new XElement("id", id));
        }

        /// <summary>
        /// A list: filter[field]=value or =[a|b|c] (exact, case-insensitive, any language),
        /// sort=field_ASC|DESC, limit=n or offset,n, display=full, [fields] or (none) ids only.
        /// </summary>
        private XElement List(string resource, Dictionary<string, string> query)
        {
            IEnumerable<XElement> rows = Table(resource);
            foreach (KeyValuePair<string, string> filter in query.Where(q => q.Key.StartsWith("filter[") && q.Key.EndsWith("]")))
            {
                string field = filter.Key.Substring(7, filter.Key.Length - 8);
                // Only exact values and [a|b] alternatives are matched. The real webservice's
                // %[text]% for "contains" and [min,max] for an interval are compared here as
                // literal text, so they usually match nothing.
                string[] values = filter.Value.StartsWith("[") && filter.Value.EndsWith("]") ? filter.Value.Substring(1, filter.Value.Length - 2).Split('|') : new[] { filter.Value };
                rows = rows.Where(r => r.Element(field) != null && (r.Element(field).Elements("language").Any()
                    ? r.Element(field).Elements("language").Select(l => l.Value) : new[] { r.Element(field).Value })
                    .Any(v => values.Any(x => string.Equals(v, x, StringComparison.OrdinalIgnoreCase))));
            }
            if (query.ContainsKey("sort"))
            {
                // Only the first sort key is used; the real webservice sorts by every key in
                // [a_ASC,b_DESC].
                string sort = query["sort"].Trim('[', ']').Split(',')[0];
                string field = sort.Substring(0, sort.LastIndexOf('_'));
                Comparer<string> comparer = Comparer<string>.Create((a, b) => decimal.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal x) && decimal.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal y)
                    ? x.CompareTo(y) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
                rows = sort.EndsWith("_DESC") ? rows.OrderByDescending(r => Text(r, field), comparer) : rows.OrderBy(r => Text(r, field), comparer);
            }
            if (query.ContainsKey("limit"))
            {
                string[] limit = query["limit"].Split(',');
                rows = limit.Length > 1 ? rows.Skip(int.Parse(limit[0])).Take(int.Parse(limit[1])) : rows.Take(int.Parse(limit[0]));
            }
            string display = query.ContainsKey("display") ? query["display"] : "";
            string[] fields = display.Trim('[', ']').Split(',');
            // With no display, each row carries only its id attribute, without the xlink:href
            // attribute the real webservice adds.
            return new XElement("prestashop", new XElement(resource, rows.ToList().Select(r =>
                display == "full" ? Render(resource, r)
                : display != "" ? new XElement(r.Name, Render(resource, r).Elements().Where(e => fields.Contains(e.Name.LocalName)))
                : new XElement(r.Name, new XAttribute("id", Value(r, "id"))))));
        }

        private void Images(HttpListenerContext context, long productId, long? imageId)
        {
            XElement product = Find("products", productId);
            StoredImage image = imageId.HasValue ? images.FirstOrDefault(i => i.Id == imageId && i.ProductId == productId) ?? throw new ShopError(404, "No image " + imageId) : null;
            switch (context.Request.HttpMethod)
            {
                case "GET":
                    if (image != null)
                        Answer(context, 200, image.Data, "image/jpeg");
                    else
                        Answer(context, 200, new XElement("prestashop", new XElement("image", new XAttribute("id", productId),
                            images.Where(i => i.ProductId == productId).Select(i => new XElement("declination", new XAttribute("id", i.Id))))));
                    break;
                case "POST":
                    image = new StoredImage { Id = ++lastImageId, ProductId = productId, Data = UploadedFile(context.Request, "image") };
                    images.Add(image);
                    if (Value(product, "id_default_image") == 0)
                        SetText(product, "id_default_image", image.Id.ToString());
                    Answer(context, 200, new XElement("prestashop", new XElement("image", new XElement("id", image.Id), new XElement("id_product", productId))));
                    break;
                case "DELETE":
                    images.Remove(image ?? throw new ShopError(400, "Delete needs an image id"));
                    if (Value(product, "id_default_image") == image.Id)
                        SetText(product, "id_default_image", images.Where(i => i.ProductId == productId).Select(i => i.Id.ToString()).FirstOrDefault() ?? "");
                    Answer(context, 200, new XElement("prestashop"));
                    break;
                default:
                    throw new ShopError(405, "Method not allowed");
            }
        }

        /// <summary>
        /// The bytes of one field of a multipart/form-data body.
        /// </summary>
        private static byte[] UploadedFile(HttpListenerRequest request, string field)
        {
            string boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)\"?").Groups[1].Value;
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string text = Encoding.Latin1.GetString(body.ToArray());
            foreach (string part in text.Split("--" + boundary))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                if (boundary != "" && headerEnd > 0 && Regex.IsMatch(part.Substring(0, headerEnd), "name=\"?" + field + "\"?(;|\r|$)"))
                    return Encoding.Latin1.GetBytes(part.Substring(headerEnd + 4, part.Length - headerEnd - 6));
            }
            throw new ShopError(400, "No file in the field " + field);
        }

        /// <summary>
        /// The rows of a body: &lt;prestashop&gt; holding one or more rows, bare or in &lt;{resource}&gt;.
        /// </summary>
        private static List<XElement> Body(HttpListenerRequest request, string resource)
        {
            XElement root = XDocument.Load(request.InputStream).Root;
            List<XElement> rows = (root.Element(resource) ?? root).Elements().ToList();
            if (rows.Count == 0)
                throw new ShopError(400, "Empty body");
            return rows;
        }

        private static Dictionary<string, string> Query(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                result[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        private static void Answer(HttpListenerContext context, int status, XElement root)
        {
            // Answers are always XML; an output_format=JSON parameter is ignored here, unlike the
            // real webservice.
            Answer(context, status, Encoding.UTF8.GetBytes(new XDocument(root).ToString()), "text/xml; charset=utf-8");
        }

        private static void Answer(HttpListenerContext context, int status, byte[] body, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Text(XElement row, string field)
        {
            return row.Element(field)?.Value.Trim() ?? "";
        }

        private static long Value(XElement row, string field)
        {
            return long.TryParse(Text(row, field), out long value) ? value : 0;
        }

        private static void SetText(XElement row, string field, string value)
        {
            if (row.Element(field) == null)
                row.Add(new XElement(field));
            row.Element(field).Value = value;
        }

        private static string Singular(string plural)
        {
            if (plural.EndsWith("ies"))
                return plural.Substring(0, plural.Length - 3) + "y";
            if (plural.EndsWith("sses"))
                return plural.Substring(0, plural.Length - 2);
            return plural.EndsWith("s") ? plural.Substring(0, plural.Length - 1) : plural;
        }
    }
}
