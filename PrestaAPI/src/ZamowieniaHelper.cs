/*
 * Fetches orders and their related data from the shop's web service and turns them into Linker
 * objects (order, customer, address, order rows, order states). The constructor stores the shop
 * address and key and builds one factory per resource, and some helpers create extra factories per
 * call from the same two values. PobierzZamowienie calls PobierzKlienta, Klient_PobierzAdres and
 * PobierzAdres for people and addresses, then PobierzProduktyZamowienia for rows, then reads the
 * first customer message. Order states are cached in StatusyZamowien and loaded lazily by the
 * lookup methods, and every localised name is picked by Ustawienia.IdJezyka. OnPostepPrac must be
 * assigned before the ID and status fetch methods, and Worker before fetching an order with rows,
 * since both are dereferenced directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LinkerObjects;
using PrestaAPI.Entities;
using PrestaAPI.Factories;
using System.ComponentModel;

namespace PrestaAPI
{
    /// <summary>
    /// Klasa pomagająca w pobieraniu zamówień ze sklepu
    /// </summary>
    public class ZamowieniaHelper
    {
        #region Pola
        /// <summary>
        /// Shop address, kept so helpers can build their own factories (country, address, threads,
        /// messages) outside the constructor.
        /// </summary>
        private string url;
        /// <summary>
        /// API key from the constructor, passed as the second argument to every factory.
        /// </summary>
        private string user;
        /// <summary>
        /// Progress callback signature: step idx out of suma steps with a description; the methods
        /// here always report 1 of 1.
        /// </summary>
        public delegate void PostepPrac(int idx, int suma, string opisPrac = "");
        /// <summary>
        /// Event informujący o postępie prac
        /// </summary>
        public PostepPrac OnPostepPrac;
        /// <summary>
        /// BackgroundWorker do asynchronicznych powiadomień
        /// </summary>
        public BackgroundWorker Worker;
        #endregion

        #region Managery
        /// <summary>
        /// Manager danych adresów
        /// </summary>
        public AddressFactory AddressManager;
        /// <summary>
        /// Manager danych przewoźników
        /// </summary>
        public CarrierFactory CarrierManager;
        /// <summary>
        /// Manager danych wariantów
        /// </summary>
        public CombinationFactory CombinationManager;
        /// <summary>
        /// Manager danych walut
        /// </summary>
        public CurrencyFactory CurrencyManager;
        /// <summary>
        /// Manager danych klientów
        /// </summary>
        public CustomerFactory CustomerManager;
        /// <summary>
        /// Manager danych zamówień
        /// </summary>
        public OrderFactory OrdersManager;
        /// <summary>
        /// Manager danych statusu zamówień
        /// </summary>
        public OrderStateFactory OrderStatusManager;
        /// <summary>
        /// Manager danych płatności zamówień
        /// </summary>
        public OrderPaymentFactory OrderPaymentManager;
        /// <summary>
        /// Manager danych produktów
        /// </summary>
        public ProductFactory ProduktyManager;
        /// <summary>
        /// Manager danych cech produktów
        /// </summary>
        public ProductOptionFactory ProductOptionManager;
        /// <summary>
        /// Manager danych wartości cech produktów
        /// </summary>
        public ProductOptionValueFactory ProductOptionValueManager;
        #endregion

        #region Cache
        /// <summary>
        /// Cache statusu zamówień
        /// </summary>
        public List<order_state> StatusyZamowien;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Inicjalizuje klase pomocniczą
        /// </summary>
        /// <param name="adresWww">Adres WWW Presta</param>
        /// <param name="apiKlucz">Klucz uprawnień</param>        
        public ZamowieniaHelper(string adresWww, string apiKlucz)
        {
            // Both values must be stored before the factories below are built, because each
            // factory receives them.
            url = adresWww;
            user = apiKlucz;

            // Every factory gets the same address and key and an empty third argument.
            ProduktyManager = new ProductFactory(url, user, "");
            CurrencyManager = new CurrencyFactory(url, user, "");
            CustomerManager = new CustomerFactory(url, user, "");
            OrderStatusManager = new OrderStateFactory(url, user, "");
            CombinationManager = new CombinationFactory(url, user, "");
            ProductOptionManager = new ProductOptionFactory(url, user, "");
            ProductOptionValueManager = new ProductOptionValueFactory(url, user, "");
            CarrierManager = new CarrierFactory(url, user, "");
            AddressManager = new AddressFactory(url, user, "");
            OrderPaymentManager = new OrderPaymentFactory(url, user, "");
            OrdersManager = new OrderFactory(url, user, "");
        }
        #endregion

        #region Zamowienia
        /// <summary>
        /// Pobiera listę ID zamówień w sklepie
        /// </summary>
        /// <returns></returns>
        public List<int> PobierzIdZamowien()
        {
            // Invoked without a null check, so a handler must be attached first or a
            // NullReferenceException is thrown.
            OnPostepPrac(1, 1, "Pobieranie zamówień ze sklepu");
            // No filter and no limit, sorted by "id_ASC", so the whole ID list is fetched and each
            // ID is cast to int.
            return OrdersManager.GetIdsByFilter(null, "id_ASC", null).ConvertAll(i => (int)i);
        }

        /// <summary>
        /// Pobiera listę ID zamówień w sklepie od numeru ID zamówienia
        /// </summary>
        /// <returns></returns>
        public List<int> PobierzIdZamowienOd(int idZamowienOd)
        {
            OnPostepPrac(1, 1, "Pobieranie zamówień ze sklepu");
            // Filtering is done locally over all IDs and the bound is inclusive, e.g. IDs [7, 3,
            // 10] with idZamowienOd = 5 give [7, 10].
            return OrdersManager.GetIds().ConvertAll(i => (int)i)
                .Where(i => i >= idZamowienOd)
                .OrderBy(i => i).ToList();
        }

        /// <summary>
        /// Pobiera zamówienie
        /// </summary>
        /// <returns></returns>
        public LinkerOrder PobierzZamowienie(order order)
        {
            // Filled step by step: currency and carrier errors are tolerated, customer errors are
            // rethrown with a message, and state or delivery address errors reach the caller
            // unchanged.
            LinkerOrder retVal = new LinkerOrder();

            // Any error while reading the currency is swallowed, leaving Currency unset.
            try
            {
                if (order.id_currency.HasValue)
                {
                    var currency = CurrencyManager.Get(order.id_currency.Value);
                    if (currency != null)
                    {
                        retVal.Currency = currency.iso_code;
                    }
                }
            }
            catch { }

            carrier carrier = null;
            // A null id_carrier makes .Value throw, which is also caught here, so carrier stays
            // null and the carrier fields are skipped below.
            try { carrier = CarrierManager.Get(order.id_carrier.Value); }
            catch { }

            LinkerCustomer customer = null;
            try
            {
                // PobierzKlienta returns null for an unknown customer; an invoice address id above
                // zero then makes AddAddress throw, and that error is wrapped below.
                customer = PobierzKlienta(order.id_customer);

                if (order.id_address_invoice.HasValue)
                    if (order.id_address_invoice.Value > 0)
                    {
                        address address_invoice = AddressManager.Get(order.id_address_invoice.Value);
                        LinkerAddress linkerAddress = PobierzAdres(address_invoice);
                        // Added next to whatever address PobierzKlienta already attached from the
                        // customer's own address list.
                        customer.AddAddress(linkerAddress);
                    }
            }
            catch (Exception e)
            {
                // Only the message text is kept, prefixed with a Polish description; the original
                // exception is not attached.
                throw new Exception("Błąd pobierania danych klienta: " + e.Message);
            }
            // Outside any try block, and both ids need values, so a missing state or delivery
            // address stops the whole order.
            order_state order_state = OrderStatusManager.Get(order.current_state.Value);
            address address_delivery = AddressManager.Get(order.id_address_delivery.Value);

            if (carrier != null)
            {
                retVal.Carrier = carrier.name;
                retVal.CarrierCostsNetto = order.total_shipping_tax_excl;
                retVal.CarrierCostsBrutto = order.total_shipping_tax_incl;
            }

            retVal.PaymentType = order.payment;
            retVal.Customer = customer;
            // DateTime.Parse uses the current culture to read the date string.
            retVal.Date = DateTime.Parse(order.date_add);
            // dostawy = true makes a company address also show the contact person's name.
            retVal.DeliveryAddress = PobierzAdres(address_delivery, true);

            // The delivery address is used as the customer address only when the customer ended up
            // with none.
            if (customer != null && customer.Address == null && retVal.DeliveryAddress != null)
                customer.AddAddress(retVal.DeliveryAddress);

            // May return fewer rows than the order has if the Worker is cancelled partway.
            retVal.Products = PobierzProduktyZamowienia(order);

            retVal.ShopID = (int)order.id;
            retVal.ShopCartID = (int)order.id_cart;
            retVal.ShopOrderInvoiceNumber = order.invoice_number.ToString();
            retVal.ShopOrderNumber = order.reference;
            // First() throws when the state has no name entry whose id equals the configured
            // language id.
            retVal.Status = order_state.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
            retVal.OrderTotalDiscoutNetto = order.total_discounts_tax_excl;
            retVal.OrderTotalDiscoutBrutto = order.total_discounts_tax_incl;
            retVal.TotalPaidBrutto = order.total_paid_tax_incl;
            retVal.TotalPaidNetto = order.total_paid_tax_excl;

            //Pobranie wiadomości
            CustomerThreadFactory threadManager = new CustomerThreadFactory(url, user, "");
            // Message threads are looked up by order id, and only the first returned thread is
            // used.
            Dictionary<string, string> filter = new Dictionary<string, string>();
            filter.Add("id_order", order.id.Value.ToString());
            var threads = threadManager.GetByFilter(filter, null, "1");
            var thread = threads.FirstOrDefault();
            if (thread != null)
            {
                // Only the first message of that thread becomes the Note; any later messages are
                // ignored.
                var customer_message = thread.associations.customer_messages.FirstOrDefault();
                if (customer_message != null)
                {
                    CustomerMessageFactory customer_messageManager = new CustomerMessageFactory(url, user, "");
                    var message = customer_messageManager.Get(customer_message.id);
                    retVal.Note = message.message;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Pobiera listę statusów zamówień
        /// </summary>
        /// <returns></returns>
        public List<order_state> PobierzStatusyZamowien()
        {
            // Always refetches and replaces the cache, even when it is already filled.
            OnPostepPrac(1, 1, "Pobieranie statusów zamówień");
            StatusyZamowien = OrderStatusManager.GetAll();
            return StatusyZamowien;
        }

        /// <summary>
        /// Znajduje status zamówienia o podanej nazwie
        /// </summary>
        public order_state ZnajdzStatus(string nazwa)
        {
            // Loads lazily when the cache is null or empty; if the service returns no states,
            // every call fetches again.
            if (StatusyZamowien == null || (StatusyZamowien != null && StatusyZamowien.Count == 0))
                PobierzStatusyZamowien();

            // Exact, case-sensitive match on the localised name; returns null when nothing
            // matches, but throws if any state checked lacks a name in the configured language.
            return StatusyZamowien.
                Where(s => s.name.
                    Where(n => n.id == Ustawienia.IdJezyka).
                First().Value == nazwa).FirstOrDefault();
        }

        /// <summary>
        /// Pobiera nazwę statusu zamówienia o podanym Id
        /// </summary>
        /// <returns></returns>
        public string PobierzNazweStatusu(long? id)
        {
            // An empty string is returned for a null id and for an id not found in the cache.
            string result = "";
            if (id.HasValue)
            {
                if (StatusyZamowien == null || (StatusyZamowien != null && StatusyZamowien.Count == 0))
                    PobierzStatusyZamowien();

                // Lifted nullable comparison between the state id and the requested id.
                var order_state = StatusyZamowien.Where(s => s.id == id).FirstOrDefault();
                if (order_state != null)
                {
                    result = order_state.name.
                             Where(n => n.id == Ustawienia.IdJezyka).
                            First().Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Pobiera listę statusów zamówień
        /// </summary>
        /// <returns></returns>
        public List<LinkerOrderState> PobierzLinkerStatusyZamowien()
        {
            List<LinkerOrderState> retVal = new List<LinkerOrderState>();
            if (StatusyZamowien == null || (StatusyZamowien != null && StatusyZamowien.Count == 0))
                PobierzStatusyZamowien();

            // One LinkerOrderState per cached state, in cache order, with its localised name and
            // color.
            for (int i = 0; i < StatusyZamowien.Count; i++)
                retVal.Add(new LinkerOrderState(StatusyZamowien[i].name.Where(n => n.id == Ustawienia.IdJezyka).First().Value, 
                    StatusyZamowien[i].color));

            return retVal;
        }

        /// <summary>
        /// Sprawdza stan wpłaty za zamówienie
        /// </summary>
        /// <param name="orderReference"></param>
        /// <returns></returns>
        public decimal PobierzWartoscWplaty(string orderReference)
        {
            // Returns 0 when the filter finds no payments; otherwise the sum of every payment with
            // that reference, e.g. 50.00 + 25.50 gives 75.50.
            decimal wplaty = 0;
            Dictionary<string, string> filter = new Dictionary<string, string>();
            filter.Add("order_reference", orderReference);
            var payments = OrderPaymentManager.GetByFilter(filter, null, null);
            if (payments != null)
                if (payments.Count > 0)
                    wplaty = payments.Sum(p => p.amount);
            return wplaty;
        }
        #endregion

        #region Klienci
        /// <summary>
        /// Pobiera klienta o podanej Id
        /// </summary>
        public LinkerCustomer PobierzKlienta(long? id_customer)
        {
            // A null id_customer makes .Value throw; an unknown customer leads to a null result.
            customer prestaCustomer = CustomerManager.Get(id_customer.Value);
            if (prestaCustomer != null)
            {
                LinkerCustomer retVal = new LinkerCustomer();
                try
                {
                    // Any failure of the address lookup, including a customer with no address, is
                    // swallowed, and the customer is returned without an address.
                    retVal.AddAddress(Klient_PobierzAdres(prestaCustomer));
                }
                catch (Exception)
                {
                }
                // Any positive flag value maps to true, zero or less to false.
                retVal.Active = prestaCustomer.active > 0 ? true : false;
                retVal.CompanyName = prestaCustomer.company;
                retVal.Email = prestaCustomer.email;
                retVal.FirstName = prestaCustomer.firstname;
                retVal.LastName = prestaCustomer.lastname;
                retVal.Newsletter = prestaCustomer.newsletter > 0 ? true : false;
                retVal.ShopID = (int)prestaCustomer.id;
                retVal.WWW = prestaCustomer.website;
                return retVal;
            }
            return null;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Takes the first address the service returns for the customer's id and throws when there
        /// is none; PobierzKlienta catches that.
        /// </summary>
        private LinkerAddress Klient_PobierzAdres(customer prestaCustomer)
        {
            LinkerCustomer customer = new LinkerCustomer();
            customer.Active = prestaCustomer.active > 0 ? true : false;
            
            AddressFactory addressManager = new AddressFactory(url, user, "");

            Dictionary<string, string> filter = new Dictionary<string, string>();
            filter.Add("id_customer", prestaCustomer.id.Value.ToString());
            address prestaAddress = addressManager.GetByFilter(filter, null, null).FirstOrDefault();
            if (prestaAddress == null)
                throw new Exception("Brak dodanego adresu klienta o ID=" + 
                    prestaCustomer.id.Value.ToString());

            return PobierzAdres(prestaAddress);
        }

        /// <summary>
        /// Converts a shop address, loading its country on every call; dostawy only matters when
        /// the address has a company name.
        /// </summary>
        private LinkerAddress PobierzAdres(address address, bool dostawy = false)
        {
            CountryFactory countryManager = new CountryFactory(url, user, "");
            country country = countryManager.Get(address.id_country.Value);

            LinkerAddress retVal = new LinkerAddress();
            retVal.City = address.city;
            retVal.Phone = address.phone;
            retVal.PhoneMobile = address.phone_mobile;
            // First() throws if the country has no name in the configured language.
            retVal.Country = country.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
            retVal.Name1Line = address.address1;
            retVal.Name2Line = address.address2;
            retVal.PostCode = address.postcode;
            retVal.VAT_ID = address.vat_number;

            // A non-empty company becomes the Name; otherwise the first and last names are joined,
            // or Name is left unset if either is null.
            if (address.company != null && address.company != "")
            {
                retVal.Name = address.company;
                if (dostawy)
                    if (address.firstname != null && address.lastname != null)
                    {
                        // Strips at most one space at each end and changes the passed address
                        // object itself, e.g. " Jan " becomes "Jan" but "  Jan" becomes " Jan".
                        if (address.firstname.StartsWith(" ")) address.firstname = address.firstname.Substring(1, address.firstname.Length - 1);
                        if (address.lastname.StartsWith(" ")) address.lastname = address.lastname.Substring(1, address.lastname.Length - 1);
                        if (address.firstname.EndsWith(" ")) address.firstname = address.firstname.Substring(0, address.firstname.Length - 1);
                        if (address.lastname.EndsWith(" ")) address.lastname = address.lastname.Substring(0, address.lastname.Length - 1);

                        // Appended only if the person is not already in the company name, e.g.
                        // "Firma" becomes "Firma (Jan Kowalski)", while "Firma Jan Kowalski" stays
                        // as is.
                        if (!retVal.Name.Contains(address.firstname + " " + address.lastname))
                            retVal.Name = retVal.Name + " (" + address.firstname + " " + address.lastname + ")";
                    }
            }
            else
                 if (address.firstname != null && address.lastname != null)
                retVal.Name = address.firstname + " " + address.lastname;


            return retVal;
        }

        /// <summary>
        /// Builds one row per order item; the local factories here hide the fields of the same
        /// names.
        /// </summary>
        private List<LinkerOrderRow> PobierzProduktyZamowienia(order order)
        {
            CombinationFactory CombinationManager = new CombinationFactory(url, user, "");
            ProductOptionFactory ProductOptionManager = new ProductOptionFactory(url, user, "");
            ProductOptionValueFactory ProductOptionValueManager = new ProductOptionValueFactory(url, user, "");
            ProductFactory ProduktyManager = new ProductFactory(url, user, "");

            List<LinkerOrderRow> retVal = new List<LinkerOrderRow>();
            foreach (order_row order_item in order.associations.order_rows)
            {
                // Cancellation is checked before each item, and break returns the rows gathered so
                // far.
                if (Worker.CancellationPending) break;

                // Both product_id and product_attribute_id need values here; an attribute id of 0
                // means the row has no variant.
                LinkerProductOnOrder product = new LinkerProductOnOrder((int)order_item.product_id.Value,
                    (int)order_item.product_attribute_id.Value, order_item.product_reference,
                    order_item.product_name, order_item.product_ean13);

                //Pobranie wariantów produktu
                combination comb = null;
                if (order_item.product_attribute_id.HasValue)
                    if (order_item.product_attribute_id.Value > 0)
                    {
                        // Each option value of the combination is resolved to its value and then,
                        // through id_attribute_group, to its option.
                        comb = CombinationManager.Get(order_item.product_attribute_id.Value);

                        for (int i = 0; i < comb.associations.product_option_values.Count; i++)
                        {
                            product_option_value prestaOptionValue =
                                ProductOptionValueManager.Get(comb.associations.product_option_values[i].id);
                            product_option prestaOption = prestaOptionValue == null ? null :
                                ProductOptionManager.Get(prestaOptionValue.id_attribute_group.Value);

                            // Names and values are added only in pairs, so AttributeNames[i]
                            // always matches AttributeValues[i].
                            if (prestaOption != null && prestaOptionValue != null)
                            {
                                product.AttributeNames.Add(prestaOption.name
                                    .Where(n => n.id == Ustawienia.IdJezyka).First().Value);
                                product.AttributeValues.Add(prestaOptionValue.name
                                    .Where(n => n.id == Ustawienia.IdJezyka).First().Value);
                            }
                        }
                    }

                LinkerOrderRow newRow = new LinkerOrderRow(product, order_item.product_quantity);
                // The price without discount comes from product_price, while the discounted net
                // and gross prices come from the unit tax-excluded and tax-included fields.
                newRow.UnitPriceNetto_NoDiscount = order_item.product_price;
                newRow.UnitPriceNetto_WithDiscount = order_item.unit_price_tax_excl;
                newRow.UnitPriceBrutto_WithDiscount = order_item.unit_price_tax_incl;
                retVal.Add(newRow);
            }

            return retVal;
        }
        #endregion
    }
}
