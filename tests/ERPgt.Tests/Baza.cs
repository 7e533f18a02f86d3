/*
 * Test helpers that build an SGTHelperCore on a new SQLite file in the temp folder, wire a
 * BackgroundWorker whose progress reports are gathered into a log list, and create sample
 * LinkerProductBase and LinkerCustomer objects with fixed prices, tax rate and address. Sql opens
 * its own connection to the same file, so a test can change rows between calls on the core.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ERPgt;
using LinkerObjects;
using Microsoft.Data.Sqlite;

namespace ERPgt.Tests
{
    /// <summary>
    /// Each test opens the part on a new stand-in database file of its own.
    /// </summary>
    internal static class Baza
    {
        /// <summary>
        /// Drops the file path, for tests that never touch the database file directly.
        /// </summary>
        public static SGTHelperCore NowyRdzen() => NowyRdzen(out string plik);

        public static SGTHelperCore NowyRdzen(out string plik)
        {
            // A GUID in "N" form (32 hex digits, no dashes) gives each call its own file name, so
            // tests do not share a database.
            plik = Path.Combine(Path.GetTempPath(), "erpgt-" + Guid.NewGuid().ToString("N") + ".db");
            SGTHelperCore core = new SGTHelperCore("(local)", plik, "Szef", "");
            // Every core gets sale price level 1 before any test code runs.
            core.Ustawienia.PoziomCenSprzedazy = new PoziomCenowy(1, "Detaliczna");
            return core;
        }

        public static BackgroundWorker Pracownik(List<WiadomoscLoga> log)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // Only progress reports whose UserState is a WiadomoscLoga are kept; any other report
            // is ignored.
            worker.ProgressChanged += (s, e) => { if (e.UserState is WiadomoscLoga w) log.Add(w); };
            return worker;
        }

        public static TowaryHelper Towary(SGTHelperCore core, List<WiadomoscLoga> log = null)
        {
            TowaryHelper towary = new TowaryHelper(core);
            // A null log gets a throwaway list, so the worker always has a target.
            towary.Worker = Pracownik(log ?? new List<WiadomoscLoga>());
            towary.OnPostepPracZOpisem = (i, max, opis) => { };
            return towary;
        }

        /// <summary>
        /// Runs SQL straight on the stand-in's file, for data that no call of the part writes.
        /// </summary>
        public static void Sql(string plik, string sql)
        {
            // This connection is separate from the core's own and is closed by the using block
            // once the statement has run.
            using (SqliteConnection c = new SqliteConnection("Data Source=" + plik))
            {
                c.Open();
                SqliteCommand cmd = c.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        public static LinkerProductBase Produkt(string symbol, string nazwa)
        {
            // Fixed values: tax 23, sale 100, purchase 60. Tests compare products read back
            // against these numbers.
            return new LinkerProductBase { Reference = symbol, Name = nazwa, TaxRate = 23, PriceSell = 100m, PriceBuy = 60m };
        }

        public static LinkerCustomer Klient(int shopId, string firma, string nip, string email)
        {
            LinkerCustomer k = new LinkerCustomer { ShopID = shopId, FirstName = "Jan", LastName = "Kowalski", CompanyName = firma, Email = email };
            // The trailing arguments 5 and 7 show up in the stored street, which KlienciTests
            // expects as "Polna 5 7". Phone 221234567 and mobile 600100200 are different numbers.
            k.AddAddress(new LinkerAddress("Polna", "Polna", "00-950", "Warszawa", "221234567", "5", "7") { Name = firma, VAT_ID = nip, Country = "Polska", PhoneMobile = "600100200" });
            return k;
        }
    }
}
