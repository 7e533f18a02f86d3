/*
 * Plain field classes that mirror the shop web service resources: products, combinations, stock,
 * prices, orders, customers and related records. Each resource derives from PrestaEntity, whose
 * constructor passes the new instance to PrestaXml.Init, so its lists, association objects and
 * strings are ready before use. Multilingual fields are lists of language entries. Associations
 * point to other resources through the AuxEntities classes, which carry only ids.
 */
using System.Collections.Generic;
using PrestaAPI.Lib;
using language = PrestaAPI.Entities.AuxEntities.language;

namespace PrestaAPI.Entities
{
    /// <summary>
    /// Base of the shop resources: a new instance has its lists and associations created and
    /// its strings set to "".
    /// </summary>
    public abstract class PrestaEntity
    {
        protected PrestaEntity()
        {
            // Runs for every resource, so a new product already has its name list and associations
            // object, and AddName works right after new product().
            PrestaXml.Init(this);
        }
    }

    public class product : PrestaEntity
    {
        /// <summary>
        /// The ids and references are nullable longs, while counts, flags and amounts are value
        /// types that default to 0.
        /// </summary>
        public long? id;
        public long? id_manufacturer;
        public long? id_supplier;
        public long? id_category_default;
        public long? id_default_image;
        public long? id_default_combination;
        public long? id_tax_rules_group;
        public string reference;
        public string supplier_reference;
        public string ean13;
        /// <summary>
        /// Flags are held as int, not bool.
        /// </summary>
        public int active;
        public int available_for_order;
        public int show_price;
        public int is_virtual;
        public int on_sale;
        public int online_only;
        public string condition;
        public long minimal_quantity;
        public decimal price;
        public decimal wholesale_price;
        public string unity;
        public decimal width;
        public decimal height;
        public decimal depth;
        public decimal weight;
        /// <summary>
        /// Dates are plain strings, not DateTime.
        /// </summary>
        public string date_add;
        public string date_upd;
        /// <summary>
        /// Each multilingual field holds one language entry per language: the language id and the
        /// text in Value.
        /// </summary>
        public List<language> name;
        public List<language> link_rewrite;
        public List<language> description;
        public List<language> description_short;
        public List<language> meta_description;
        public List<language> meta_keywords;
        public List<language> meta_title;
        public AssociationsProduct associations;

        /// <summary>
        /// Appends to the name list, which the base constructor created. Nothing checks for an
        /// existing entry with the same language id.
        /// </summary>
        public void AddName(language name)
        {
            this.name.Add(name);
        }
    }

    /// <summary>
    /// Each list holds AuxEntities references that carry ids only, not full resources.
    /// </summary>
    public class AssociationsProduct : PrestaEntity
    {
        public List<AuxEntities.category> categories;
        public List<AuxEntities.image> images;
        public List<AuxEntities.combinations> combinations;
        public List<AuxEntities.product_option_value> product_option_values;
        public List<AuxEntities.product_feature> product_features;
        public List<AuxEntities.stock_available> stock_availables;
    }

    /// <summary>
    /// A product variant, linked to its product by id_product. Its associations list the option
    /// values and images it uses.
    /// </summary>
    public class combination : PrestaEntity
    {
        public long? id;
        public long? id_product;
        public string reference;
        public string supplier_reference;
        public string ean13;
        public decimal wholesale_price;
        public decimal price;
        public decimal unit_price_impact;
        public long minimal_quantity;
        /// <summary>
        /// default_on is nullable, unlike the int flags of product.
        /// </summary>
        public int? default_on;
        public AssociationsCombination associations;
    }

    public class AssociationsCombination : PrestaEntity
    {
        public List<AuxEntities.product_option_value> product_option_values;
        public List<AuxEntities.image> images;
    }

    /// <summary>
    /// Stock for a product, narrowed to one combination by id_product_attribute. The quantity is a
    /// decimal.
    /// </summary>
    public class stock_available : PrestaEntity
    {
        public long? id;
        public long? id_product;
        public long? id_product_attribute;
        public decimal quantity;
    }

    public class manufacturer : PrestaEntity
    {
        public long? id;
        public string name;
        public int active;
    }

    public class supplier : PrestaEntity
    {
        public long? id;
        public string name;
        public int active;
    }

    /// <summary>
    /// Holds both an active flag and a deleted flag as ints.
    /// </summary>
    public class tax_rule_group : PrestaEntity
    {
        public long? id;
        public string name;
        public int active;
        public int deleted;
    }

    public class category : PrestaEntity
    {
        public long? id;
        /// <summary>
        /// id_parent links categories into a tree, and associations list the products in the
        /// category.
        /// </summary>
        public long? id_parent;
        public List<language> name;
        public AssociationsCategory associations;
    }

    public class AssociationsCategory : PrestaEntity
    {
        public List<AuxEntities.product> products;
    }

    /// <summary>
    /// Holds only the feature's name; its values are product_feature_value records that point back
    /// to it through id_feature.
    /// </summary>
    public class product_feature : PrestaEntity
    {
        public long? id;
        public int position;
        public List<language> name;
    }

    public class product_feature_value : PrestaEntity
    {
        public long? id;
        public long? id_feature;
        public List<language> value;
    }

    public class product_option : PrestaEntity
    {
        public long? id;
        public string group_type;
        public int position;
        public List<language> name;
        public List<language> public_name;
    }

    public class product_option_value : PrestaEntity
    {
        public long? id;
        /// <summary>
        /// id_attribute_group ties the value to its product_option group.
        /// </summary>
        public long? id_attribute_group;
        public string color;
        public List<language> name;
    }

    /// <summary>
    /// The scope ids are plain longs, so an unset scope is 0 rather than null. The from and to
    /// bounds are strings.
    /// </summary>
    public class specific_price : PrestaEntity
    {
        public long? id;
        public long id_shop_group;
        public long id_shop;
        public long id_cart;
        public long id_product;
        public long id_product_attribute;
        public long id_currency;
        public long id_country;
        public long id_group;
        public long id_customer;
        public long id_specific_price_rule;
        public decimal price;
        public int from_quantity;
        public decimal reduction;
        public int reduction_tax;
        public string reduction_type;
        public string from;
        public string to;
    }

    /// <summary>
    /// Totals are stored both with and without tax, and the associations carry the order's rows.
    /// </summary>
    public class order : PrestaEntity
    {
        public long? id;
        public long? id_address_delivery;
        public long? id_address_invoice;
        public long? id_cart;
        public long? id_currency;
        public long? id_customer;
        public long? id_carrier;
        public long? current_state;
        public long invoice_number;
        public string payment;
        public string reference;
        public string date_add;
        public decimal total_discounts_tax_incl;
        public decimal total_discounts_tax_excl;
        public decimal total_paid_tax_incl;
        public decimal total_paid_tax_excl;
        public decimal total_shipping_tax_incl;
        public decimal total_shipping_tax_excl;
        public AssociationsOrder associations;
    }

    public class AssociationsOrder : PrestaEntity
    {
        public List<order_row> order_rows;
    }

    public class order_row : PrestaEntity
    {
        public long? product_id;
        /// <summary>
        /// product_attribute_id names the ordered combination alongside product_id. The row carries
        /// no id of its own.
        /// </summary>
        public long? product_attribute_id;
        public int product_quantity;
        public string product_name;
        public string product_reference;
        public string product_ean13;
        public decimal product_price;
        public decimal unit_price_tax_incl;
        public decimal unit_price_tax_excl;
    }

    public class order_state : PrestaEntity
    {
        public long? id;
        public string color;
        public List<language> name;
    }

    public class order_payment : PrestaEntity
    {
        /// <summary>
        /// Only the payment amount is mapped.
        /// </summary>
        public decimal amount;
    }

    public class customer : PrestaEntity
    {
        public long? id;
        public string firstname;
        public string lastname;
        public string email;
        public string company;
        public string website;
        public int newsletter;
        public int active;
    }

    public class address : PrestaEntity
    {
        public long? id_country;
        public string company;
        public string lastname;
        public string firstname;
        public string vat_number;
        public string address1;
        public string address2;
        public string postcode;
        public string city;
        public string phone;
        public string phone_mobile;
    }

    public class country : PrestaEntity
    {
        public List<language> name;
    }

    public class currency : PrestaEntity
    {
        public string iso_code;
    }

    public class carrier : PrestaEntity
    {
        public string name;
    }

    public class customer_thread : PrestaEntity
    {
        /// <summary>
        /// The thread reaches its messages by id through associations; the text itself is in
        /// customer_message.
        /// </summary>
        public AssociationsCustomerThread associations;
    }

    public class AssociationsCustomerThread : PrestaEntity
    {
        public List<AuxEntities.customer_message> customer_messages;
    }

    public class customer_message : PrestaEntity
    {
        public string message;
    }
}

namespace PrestaAPI.Entities.AuxEntities
{
    /// <summary>
    /// One language entry of a multilingual field.
    /// </summary>
    public class language
    {
        public long id;
        public string Value;
    }

    public class product
    {
        public long id;
    }

    public class category
    {
        public long id;
    }

    public class combinations
    {
        public long id;
    }

    public class image
    {
        public long id;
    }

    /// <summary>
    /// Besides the feature id, it names the chosen feature value.
    /// </summary>
    public class product_feature
    {
        public long id;
        public long id_feature_value;
    }

    public class product_option_value
    {
        public long id;
    }

    public class stock_available
    {
        public long id;
    }

    public class customer_message
    {
        public long id;
    }
}

namespace PrestaAPI.Entities.FilterEntities
{
    /// <summary>
    /// One image id of a product's image list.
    /// </summary>
    public class declination
    {
        public long id;
    }
}
