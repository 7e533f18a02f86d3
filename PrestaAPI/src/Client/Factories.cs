/*
 * RestFactory<T> maps one shop webservice resource onto entity objects: read methods build a
 * display/filter/sort/limit query, send a GET through PrestaClient.Send, take the elements named
 * after T from the XML reply and turn each into a T with PrestaXml.Read. Writes go the other way:
 * PrestaXml.Write wraps the entities under a "prestashop" root, the XML goes out as POST or PUT,
 * and the shop's reply is parsed back into T objects in the same way. Each named subclass only
 * fixes T and the resource path. The element names come from typeof(T).Name, so an entity class
 * must be named exactly like the shop's element (product inside products). ImageFactory works on
 * the images paths directly and returns raw bytes or declination ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Linq;
using PrestaAPI.Entities;
using PrestaAPI.Entities.FilterEntities;
using PrestaAPI.Lib;

namespace PrestaAPI.Factories
{
    /// <summary>
    /// Reads and writes one webservice resource ({url}/{resource}) as entities of type T.
    /// Filters go out as filter[key]=value with the value as given (so "[1|5|9]" lists work).
    /// </summary>
    public class RestFactory<T> : PrestaClient where T : class, new()
    {
        /// <summary>
        /// Relative path of the resource under the base URL, for example "products". Every request
        /// path in this class starts with it.
        /// </summary>
        private readonly string resource;

        protected RestFactory(string baseUrl, string account, string resource) : base(baseUrl, account)
        {
            this.resource = resource;
        }

        /// <summary>
        /// The entity with this id, or null when the shop has none.
        /// </summary>
        public T Get(long id)
        {
            // notFoundAsNull is true, so a 404 gives a null body and the method returns null,
            // while any other error status throws from Send.
            byte[] body = Send(HttpMethod.Get, resource + "/" + id, null, true);
            // The reply root holds one element for the entity, and First takes it. A reply with no
            // child element would throw InvalidOperationException.
            return body == null ? null : (T)PrestaXml.Read(typeof(T), Parse(body).Elements().First());
        }

        public List<T> GetAll()
        {
            return GetByFilter(null);
        }

        public List<T> GetByFilter(Dictionary<string, string> filter, string sort = null, string limit = null)
        {
            return List("full", filter, sort, limit);
        }

        public List<long> GetIds()
        {
            return GetIdsByFilter(null);
        }

        public List<long> GetIdsByFilter(Dictionary<string, string> filter, string sort = null, string limit = null)
        {
            // display "[id]" asks the shop for the id field only. Each element's id child goes
            // through long.Parse, so a missing or empty id throws.
            return Items("[id]", filter, sort, limit).Select(e => long.Parse(e.Element("id").Value)).ToList();
        }

        /// <summary>
        /// Stores a new entity and returns it as the shop stored it, with its id.
        /// </summary>
        public T Add(T entity)
        {
            // The reply to the POST holds the stored entity, so this returns a new object with the
            // id the shop assigned, not the one passed in.
            return Store(HttpMethod.Post, resource, new List<T> { entity }).First();
        }

        public void Update(T entity)
        {
            // The id is read by reflection from a public field named "id", giving a path such as
            // "products/42". A T without that field makes GetField return null and the call fail.
            // The shop's reply is parsed but thrown away.
            Store(HttpMethod.Put, resource + "/" + typeof(T).GetField("id").GetValue(entity), new List<T> { entity });
        }

        /// <summary>
        /// Saves several entities in one PUT and returns them as the shop answered.
        /// </summary>
        public List<T> UpdateList(List<T> entities)
        {
            // The PUT goes to the bare resource path with every entity in one body, and the result
            // follows the order of the reply.
            return Store(HttpMethod.Put, resource, entities);
        }

        public void Delete(long id)
        {
            // notFoundAsNull is not set here, so deleting an id the shop doesn't have throws.
            Send(HttpMethod.Delete, resource + "/" + id);
        }

        protected List<T> List(string display, Dictionary<string, string> filter, string sort, string limit)
        {
            // Only fields that appear in the reply are set. With a narrow display the other fields
            // keep the defaults of the parameterless constructor.
            return Items(display, filter, sort, limit).Select(e => (T)PrestaXml.Read(typeof(T), e)).ToList();
        }

        private IEnumerable<XElement> Items(string display, Dictionary<string, string> filter, string sort, string limit)
        {
            // display always comes first. Values are percent-escaped: "[id,reference,name]" goes
            // out as %5Bid%2Creference%2Cname%5D, and a filter {"id": "[1|5]"} as
            // filter%5Bid%5D=%5B1%7C5%5D.
            List<string> query = new List<string> { "display=" + Uri.EscapeDataString(display) };
            if (filter != null)
                query.AddRange(filter.Select(f => Uri.EscapeDataString("filter[" + f.Key + "]") + "=" + Uri.EscapeDataString(f.Value)));
            if (sort != null)
                query.Add("sort=" + Uri.EscapeDataString(sort));
            if (limit != null)
                query.Add("limit=" + Uri.EscapeDataString(limit));
            // A 404 on a list request throws, because notFoundAsNull is not passed.
            XElement root = Parse(Send(HttpMethod.Get, resource + "?" + string.Join("&", query)));
            return Items(root);
        }

        private IEnumerable<XElement> Items(XElement root)
        {
            // The shop wraps lists as <prestashop><products><product/>…. When that plural wrapper
            // is missing, the entity elements are looked for directly under the root.
            XElement list = root.Element(resource);
            // ToList takes the elements right away, so the result no longer depends on the XML
            // tree being enumerated later.
            return (list ?? root).Elements(typeof(T).Name).ToList();
        }

        private List<T> Store(HttpMethod method, string path, List<T> entities)
        {
            // There is one child per entity, named after T, in list order. An empty list sends an
            // empty prestashop element.
            XElement root = new XElement("prestashop", entities.Select(e => PrestaXml.Write(typeof(T).Name, e)));
            // The reply is read with the same Items lookup as a GET, so written entities come back
            // in the order the shop returns them.
            return Items(Parse(Send(method, path, XmlContent(root)))).Select(e => (T)PrestaXml.Read(typeof(T), e)).ToList();
        }
    }

    public class ProductFactory : RestFactory<product>
    {
        public ProductFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "products") { }

        /// <summary>
        /// Every product (or the filtered ones) with id, reference and name only.
        /// </summary>
        public List<product> GetAllSimple(Dictionary<string, string> filter = null)
        {
            return GetFilteredSimple(filter);
        }

        public List<product> GetFilteredSimple(Dictionary<string, string> filter)
        {
            // The same list path as GetByFilter, but only id, reference and name are filled in
            // each product. A null filter adds no filter parameters.
            return List("[id,reference,name]", filter, null, null);
        }
    }

    public class CombinationFactory : RestFactory<combination>
    {
        public CombinationFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "combinations") { }

        /// <summary>
        /// Every combination with id, id_product and reference only.
        /// </summary>
        public List<combination> GetAllSimple()
        {
            // Only id, id_product and reference are filled in. There is no filter, sort or limit.
            return List("[id,id_product,reference]", null, null, null);
        }
    }

    public class StockAvailableFactory : RestFactory<stock_available>
    {
        public StockAvailableFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "stock_availables") { }
    }

    public class ManufacturerFactory : RestFactory<manufacturer>
    {
        public ManufacturerFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "manufacturers") { }
    }

    public class SupplierFactory : RestFactory<supplier>
    {
        public SupplierFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "suppliers") { }
    }

    public class TaxRuleGroupFactory : RestFactory<tax_rule_group>
    {
        public TaxRuleGroupFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "tax_rule_groups") { }
    }

    public class CategoryFactory : RestFactory<category>
    {
        public CategoryFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "categories") { }
    }

    public class ProductFeatureFactory : RestFactory<product_feature>
    {
        public ProductFeatureFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "product_features") { }
    }

    public class ProductFeatureValueFactory : RestFactory<product_feature_value>
    {
        public ProductFeatureValueFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "product_feature_values") { }
    }

    public class ProductOptionFactory : RestFactory<product_option>
    {
        public ProductOptionFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "product_options") { }
    }

    public class ProductOptionValueFactory : RestFactory<product_option_value>
    {
        public ProductOptionValueFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "product_option_values") { }
    }

    public class SpecificPriceFactory : RestFactory<specific_price>
    {
        public SpecificPriceFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "specific_prices") { }
    }

    public class CurrencyFactory : RestFactory<currency>
    {
        public CurrencyFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "currencies") { }
    }

    public class CustomerFactory : RestFactory<customer>
    {
        public CustomerFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "customers") { }
    }

    public class OrderStateFactory : RestFactory<order_state>
    {
        public OrderStateFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "order_states") { }
    }

    public class CarrierFactory : RestFactory<carrier>
    {
        public CarrierFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "carriers") { }
    }

    public class AddressFactory : RestFactory<address>
    {
        public AddressFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "addresses") { }
    }

    public class OrderPaymentFactory : RestFactory<order_payment>
    {
        public OrderPaymentFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "order_payments") { }
    }

    public class OrderFactory : RestFactory<order>
    {
        public OrderFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "orders") { }
    }

    public class CustomerThreadFactory : RestFactory<customer_thread>
    {
        public CustomerThreadFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "customer_threads") { }
    }

    public class CustomerMessageFactory : RestFactory<customer_message>
    {
        public CustomerMessageFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "customer_messages") { }
    }

    public class CountryFactory : RestFactory<country>
    {
        public CountryFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account, "countries") { }
    }

    /// <summary>
    /// Product images: images/products/{productId}[/{imageId}].
    /// </summary>
    public class ImageFactory : PrestaClient
    {
        public ImageFactory(string baseUrl, string account, string secretKey = "") : base(baseUrl, account) { }

        /// <summary>
        /// The image ids of a product, in the shop's order (the newest last).
        /// </summary>
        public List<declination> GetProductImages(long productId)
        {
            // Descendants finds declination elements at any depth under the root. Each one needs
            // an id attribute, or reading it throws.
            return Parse(Send(HttpMethod.Get, "images/products/" + productId)).Descendants("declination")
                .Select(d => new declination { id = long.Parse(d.Attribute("id").Value) }).ToList();
        }

        public byte[] GetProductImage(long productId, long imageId)
        {
            // Returns the image bytes as the shop sent them. A missing image throws rather than
            // giving null.
            return Send(HttpMethod.Get, "images/products/" + productId + "/" + imageId);
        }

        /// <summary>
        /// Uploads an image file in the multipart field "image".
        /// </summary>
        public void AddProductImage(long productId, byte[] image)
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            ByteArrayContent file = new ByteArrayContent(image);
            // The part is always labeled image/jpeg with the file name image.jpg, whatever bytes
            // are passed in.
            file.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            content.Add(file, "image", "image.jpg");
            // The upload reply is read by Send but not returned. Only an error status reaches the
            // caller, as an exception.
            Send(HttpMethod.Post, "images/products/" + productId, content);
        }

        public void DeleteProductImage(long productId, long imageId)
        {
            Send(HttpMethod.Delete, "images/products/" + productId + "/" + imageId);
        }
    }
}
