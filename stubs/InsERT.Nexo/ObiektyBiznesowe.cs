// Stand-in of the InsERT nexo API for tests and tries: the entity base, business objects and the
// one generic manager that every manager of this stand-in is made from. Not the real nexo.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using InsERT.Moria.API;

namespace InsERT.Mox.Core
{
    /// <summary>
    /// One stored row. Its key (symbol or name) must be filled, short enough and unique in its table.
    /// </summary>
    public abstract class Encja
    {
        public int Id { get; internal set; }

        internal Baza Baza;

        /// <summary>The key that must be filled and unique, or null for a type without one.</summary>
        internal virtual string Klucz => null;
        internal virtual string NazwaKlucza => "Symbol";
        internal virtual int DlugoscKlucza => 64;

        internal virtual void Sprawdz(List<string> bledy)
        {
            string nazwaTypu = GetType().Name;
            if (Klucz == null)
            {
                return;
            }
            if (Klucz.Trim() == "")
            {
                bledy.Add(nazwaTypu + ": pole " + NazwaKlucza + " jest wymagane.");
            }
            else if (Klucz.Length > DlugoscKlucza)
            {
                bledy.Add(nazwaTypu + ": pole " + NazwaKlucza + " może mieć najwyżej " + DlugoscKlucza + " znaków.");
            }
            else if (Baza.Tabela(GetType()).Cast<Encja>().Any(e => e != this && string.Equals(e.Klucz, Klucz, StringComparison.OrdinalIgnoreCase)))
            {
                bledy.Add(nazwaTypu + ": " + NazwaKlucza + " \"" + Klucz + "\" jest już używany.");
            }
        }

        internal virtual void PoUtworzeniu() { }

        internal virtual void PoOtwarciu() { }

        internal virtual void PoZapisie(bool nowy) { }
    }

    /// <summary>
    /// A collection of an entity: adding an element that is already in it changes nothing.
    /// </summary>
    public class Kolekcja<T> : Collection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            if (!Contains(item))
            {
                base.InsertItem(index, item);
            }
        }
    }
}

namespace InsERT.Mox.ObiektyBiznesowe
{
    using InsERT.Mox.Core;

    public interface IObiektBiznesowy : IDisposable
    {
        bool Zapisz();

        /// <summary>Why the last Zapisz() was refused.</summary>
        IList<string> Bledy { get; }
    }

    public interface IObiektBiznesowy<T> : IObiektBiznesowy
    {
        T Dane { get; }
    }

    /// <summary>
    /// A business object edits its entity in place; Zapisz checks it, gives a new one its Id and
    /// stores it. Disposing it twice is harmless and its entity stays readable.
    /// </summary>
    public class ObiektBiznesowy<T> : IObiektBiznesowy<T> where T : Encja
    {
        public T Dane { get; private set; }
        public IList<string> Bledy { get; } = new List<string>();

        internal ObiektBiznesowy<T> Otworz(T dane)
        {
            Dane = dane;
            dane.PoOtwarciu();
            return this;
        }

        public bool Zapisz()
        {
            List<string> bledy = new List<string>();
            Dane.Sprawdz(bledy);
            Bledy.Clear();
            foreach (string blad in bledy)
            {
                Bledy.Add(blad);
            }
            if (bledy.Count > 0)
            {
                return false;
            }
            bool nowy = Dane.Id < 1;
            if (nowy)
            {
                Dane.Baza.Dodaj(Dane);
            }
            Dane.PoZapisie(nowy);
            return true;
        }

        public void Dispose() { }
    }

    /// <summary>The rows of one entity type as queries.</summary>
    public class Zbior<T> where T : Encja
    {
        private readonly Baza baza;

        internal Zbior(Baza baza)
        {
            this.baza = baza;
        }

        public IQueryable<T> Wszystkie()
        {
            return new Zapytanie<T>(baza.Tabela<T>().ToList());
        }

        /// <summary>Nothing in this stand-in deactivates a row, so this is always empty.</summary>
        public IQueryable<T> Nieaktywne()
        {
            return new Zapytanie<T>(new List<T>());
        }
    }

    /// <summary>
    /// The manager of one entity type: its rows (Dane), new business objects (Utworz) and
    /// business objects of stored rows (Znajdz, by entity or by key; null when absent).
    /// </summary>
    public interface IMenedzer<T, TObiekt> where T : Encja
    {
        Zbior<T> Dane { get; }
        TObiekt Utworz();
        TObiekt Znajdz(T encja);
        TObiekt Znajdz(string klucz);
    }

    public class Menedzer<T, TObiekt, TImpl> : IMenedzer<T, TObiekt>
        where T : Encja, new() where TObiekt : class where TImpl : ObiektBiznesowy<T>, TObiekt, new()
    {
        internal Baza Baza;

        public Zbior<T> Dane => new Zbior<T>(Baza);

        public TObiekt Utworz()
        {
            return Otworz(Baza.Nowy<T>());
        }

        public TObiekt Znajdz(T encja)
        {
            return encja == null ? null : Otworz(encja);
        }

        public TObiekt Znajdz(string klucz)
        {
            return Znajdz(Baza.Tabela<T>().FirstOrDefault(e => e.Klucz != null && string.Equals(e.Klucz, klucz, StringComparison.OrdinalIgnoreCase)));
        }

        private TObiekt Otworz(T encja)
        {
            TImpl obiekt = new TImpl();
            obiekt.Otworz(encja);
            return obiekt;
        }
    }
}
