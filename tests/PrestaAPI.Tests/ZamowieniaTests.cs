/*
 * Integration tests that run ZamowieniaHelper against a live shop. NoweZamowienie writes a full
 * order as raw XML through Sklep.Wstaw, and each insert feeds its id into the next. The customer
 * goes into both addresses, the addresses and carrier into the order, the order into the customer
 * thread, and the thread into its messages. Payments are linked by the order reference instead.
 * The tests then read the data back through the helper: order id listings, conversion to
 * LinkerOrder, order states and summed payments. Tests that need an order create their own with a
 * unique reference.
 */
using System.Collections.Generic;
using System.Linq;
using LinkerObjects;
using PrestaAPI.Entities;
using Xunit;

namespace PrestaAPI.Tests
{
    public class ZamowieniaTests
    {
        /// <summary>
        /// An order as the shop holds it: customer, two addresses, carrier, two rows (one of a
        /// combination), two payments and a customer thread with a message.
        /// </summary>
        private static (long id, string reference, product p) NoweZamowienie()
        {
            // The order's first row uses combination index 1, whose attribute names and values are
            // asserted after conversion.
            product p = Sklep.WyslijProdukt(Sklep.Produkty(), Sklep.NowyProdukt(Sklep.Unikalny("ZAM")));
            long kombinacja = p.associations.combinations[1].id;
            // Payments find the order only through this reference, so it must be unique to each
            // created order.
            string reference = Sklep.Unikalny("REF").ToUpper();
            long klient = Sklep.Wstaw("customers", "<customer><firstname>Jan</firstname><lastname>Kowalski</lastname><email>jan@example.com</email><company>Firma Jana</company><website>www.jan.pl</website><newsletter>1</newsletter><active>1</active></customer>");
            long faktura = Sklep.Wstaw("addresses", "<address><id_customer>" + klient + "</id_customer><id_country>1</id_country><company>Firma Jana</company><firstname>Jan</firstname><lastname>Kowalski</lastname><vat_number>PL5260001246</vat_number><address1>ul. Długa 1</address1><address2>lok. 2</address2><postcode>00-001</postcode><city>Warszawa</city><phone>221234567</phone><phone_mobile>600100200</phone_mobile></address>");
            // The delivery first and last names carry stray spaces. The expected delivery name,
            // with the company followed by the person in parentheses, shows they are trimmed and
            // joined.
            long dostawa = Sklep.Wstaw("addresses", "<address><id_customer>" + klient + "</id_customer><id_country>1</id_country><company>Magazyn</company><firstname> Anna</firstname><lastname>Nowak </lastname><address1>ul. Krótka 5</address1><postcode>30-001</postcode><city>Kraków</city></address>");
            long przewoznik = Sklep.Wstaw("carriers", "<carrier><name>Kurier</name><active>1</active></carrier>");
            // The second row has an empty reference and combination 0. The conversion is expected
            // to use the product id as reference, product_price as the price before discount and
            // unit_price_tax_excl as the price after it.
            string wiersze = "<order_row><product_id>" + p.id + "</product_id><product_attribute_id>" + kombinacja + "</product_attribute_id><product_quantity>2</product_quantity><product_name>Kubek niebieski</product_name><product_reference>KUB-N</product_reference><product_ean13>5901234123457</product_ean13><product_price>40.00</product_price><unit_price_tax_incl>43.20</unit_price_tax_incl><unit_price_tax_excl>40.00</unit_price_tax_excl></order_row>"
                + "<order_row><product_id>" + p.id + "</product_id><product_attribute_id>0</product_attribute_id><product_quantity>1</product_quantity><product_name>Kubek</product_name><product_reference></product_reference><product_ean13></product_ean13><product_price>49.99</product_price><unit_price_tax_incl>48.60</unit_price_tax_incl><unit_price_tax_excl>45.00</unit_price_tax_excl></order_row>";
            // Each tax-included total is the excluded one times 1.23, e.g. 120.00 becomes 147.60,
            // 15.00 becomes 18.45 and 5.00 becomes 6.15. current_state 2 and currency 1 are read
            // back as names.
            long id = Sklep.Wstaw("orders", "<order><id_address_delivery>" + dostawa + "</id_address_delivery><id_address_invoice>" + faktura + "</id_address_invoice><id_cart>7</id_cart><id_currency>1</id_currency><id_customer>" + klient + "</id_customer><id_carrier>" + przewoznik
                + "</id_carrier><current_state>2</current_state><payment>Przelew bankowy</payment><reference>" + reference + "</reference><invoice_number>15</invoice_number><date_add>2026-12-01 10:30:00</date_add><total_discounts_tax_incl>6.15</total_discounts_tax_incl><total_discounts_tax_excl>5.00</total_discounts_tax_excl>"
                + "<total_paid_tax_incl>147.60</total_paid_tax_incl><total_paid_tax_excl>120.00</total_paid_tax_excl><total_shipping_tax_incl>18.45</total_shipping_tax_incl><total_shipping_tax_excl>15.00</total_shipping_tax_excl><associations><order_rows>" + wiersze + "</order_rows></associations></order>");
            // The two payments, 100.00 and 47.60, add up to the order's tax-included total of
            // 147.60.
            Sklep.Wstaw("order_payments", "<order_payment><order_reference>" + reference + "</order_reference><amount>100.00</amount><payment_method>Przelew</payment_method></order_payment>");
            Sklep.Wstaw("order_payments", "<order_payment><order_reference>" + reference + "</order_reference><amount>47.60</amount><payment_method>Przelew</payment_method></order_payment>");
            long watek = Sklep.Wstaw("customer_threads", "<customer_thread><id_order>" + id + "</id_order><id_customer>" + klient + "</id_customer><status>open</status></customer_thread>");
            // Only the first message of the thread is expected as the order note; this second one
            // must not appear there.
            Sklep.Wstaw("customer_messages", "<customer_message><id_customer_thread>" + watek + "</id_customer_thread><message>Proszę o fakturę</message></customer_message>");
            Sklep.Wstaw("customer_messages", "<customer_message><id_customer_thread>" + watek + "</id_customer_thread><message>Druga wiadomość</message></customer_message>");
            return (id, reference, p);
        }

        [Fact]
        public void ListujeIdZamowienWszystkieIOdNumeru()
        {
            // Two orders guarantee a known id that has at least one order before it in the full
            // listing.
            long pierwsze = NoweZamowienie().id;
            long drugie = NoweZamowienie().id;
            ZamowieniaHelper z = Sklep.Zamowienia();

            List<int> wszystkie = z.PobierzIdZamowien();
            List<int> od = z.PobierzIdZamowienOd((int)drugie);

            Assert.Contains((int)pierwsze, wszystkie);
            Assert.Equal(wszystkie.OrderBy(i => i), wszystkie);
            // The listing from a given id is inclusive and keeps ascending order, so its first
            // element is that id.
            Assert.Equal(wszystkie.Where(i => i >= drugie), od);
            Assert.Equal((int)drugie, od.First());
        }

        [Fact]
        public void PobieraZamowienieJakoLinkerOrder()
        {
            (long id, string reference, product p) = NoweZamowienie();
            ZamowieniaHelper z = Sklep.Zamowienia();

            // OrdersManager.Get fetches the raw shop order, which PobierzZamowienie maps into a
            // LinkerOrder.
            LinkerOrder o = z.PobierzZamowienie(z.OrdersManager.Get(id));

            // The cart id is kept as a number, while the invoice number 15 becomes the text "15"
            // and the reference becomes the order number.
            Assert.Equal(((int)id, 7, "15", reference), (o.ShopID, o.ShopCartID, o.ShopOrderInvoiceNumber, o.ShopOrderNumber));
            // Currency and carrier ids resolve to names; shipping net and gross come straight from
            // the order totals.
            Assert.Equal(("PLN", "Kurier", 15m, 18.45m), (o.Currency, o.Carrier, o.CarrierCostsNetto, o.CarrierCostsBrutto));
            Assert.Equal(("Płatność zaakceptowana", "Przelew bankowy", "Proszę o fakturę"), (o.Status, o.PaymentType, o.Note));
            Assert.Equal((5m, 6.15m, 120m, 147.60m), (o.OrderTotalDiscoutNetto, o.OrderTotalDiscoutBrutto, o.TotalPaidNetto, o.TotalPaidBrutto));
            Assert.Equal(new System.DateTime(2026, 12, 1, 10, 30, 0), o.Date);
            Assert.Equal(("Jan", "Kowalski", "jan@example.com", "Firma Jana", true), (o.Customer.FirstName, o.Customer.LastName, o.Customer.Email, o.Customer.CompanyName, o.Customer.Newsletter));
            // Customer address fields come from the invoice address; country id 1 resolves to its
            // name and the VAT number to VatID.
            Assert.Equal(("ul. Długa 1", "lok. 2", "00-001", "Warszawa", "Polska", "PL5260001246"), (o.Customer.Address.Name1Line, o.Customer.Address.Name2Line, o.Customer.Address.PostCode, o.Customer.Address.City, o.Customer.Address.Country, o.Customer.VatID));
            Assert.Equal(("Magazyn (Anna Nowak)", "Kraków"), (o.DeliveryAddress.Name, o.DeliveryAddress.City));
            Assert.Equal(2, o.Products.Count);
            LinkerOrderRow wariant = o.Products[0];
            Assert.Equal(((int)p.id.Value, (int)p.associations.combinations[1].id, "KUB-N", "Kubek niebieski", "5901234123457"), (wariant.Product.IdProduct, wariant.Product.IdCombination, wariant.Product.Reference, wariant.Product.Name, wariant.Product.Ean));
            Assert.Equal(new[] { "Kolor", "Rozmiar" }, wariant.Product.AttributeNames);
            Assert.Equal(new[] { "Niebieski", "42" }, wariant.Product.AttributeValues);
            Assert.Equal((2m, 40m, 40m, 43.20m), (wariant.Quantity, wariant.UnitPriceNetto_NoDiscount, wariant.UnitPriceNetto_WithDiscount, wariant.UnitPriceBrutto_WithDiscount));
            LinkerOrderRow produkt = o.Products[1];
            // With an empty row reference the product id is used instead, and a row without a
            // combination carries no attributes.
            Assert.Equal((p.id.ToString(), 0, 1m, 49.99m, 45m), (produkt.Product.Reference, produkt.Product.IdCombination, produkt.Quantity, produkt.UnitPriceNetto_NoDiscount, produkt.UnitPriceNetto_WithDiscount));
            Assert.Empty(produkt.Product.AttributeNames);
        }

        [Fact]
        public void StatusyZamowien()
        {
            ZamowieniaHelper z = Sklep.Zamowienia();

            List<order_state> statusy = z.PobierzStatusyZamowien();

            Assert.True(statusy.Count >= 4);
            // Lookup by name returns the matching state, or null when no state has that name.
            Assert.Equal(4, z.ZnajdzStatus("Wysłane").id);
            Assert.Null(z.ZnajdzStatus("Nie ma takiego"));
            Assert.Equal("Płatność zaakceptowana", z.PobierzNazweStatusu(2));
            // A null state id yields an empty string.
            Assert.Equal("", z.PobierzNazweStatusu(null));
            List<LinkerOrderState> linker = z.PobierzLinkerStatusyZamowien();
            // Each shop state converts to one LinkerOrderState, in the same order as
            // PobierzStatusyZamowien.
            Assert.Equal(statusy.Count, linker.Count);
            Assert.Equal(("Wysłane", "#8A2BE2"), (linker[3].StateName, linker[3].ColorCode));
        }

        [Fact]
        public void SumaWplatZaZamowienie()
        {
            string reference = NoweZamowienie().reference;
            ZamowieniaHelper z = Sklep.Zamowienia();

            Assert.Equal(147.60m, z.PobierzWartoscWplaty(reference));
            // A reference with no payments sums to 0.
            Assert.Equal(0m, z.PobierzWartoscWplaty("BRAK-WPLAT"));
        }
    }
}
