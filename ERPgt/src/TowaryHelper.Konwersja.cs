/*
 * Loads a goods record by id through TwManager, hands it to the overload that converts the loaded
 * object, and closes the record afterwards; any exception from loading or converting is reported
 * through Worker and produces null.
 */
using LinkerObjects;
using System;
using System.Runtime.CompilerServices;
using InsERT;
using ADODB;

namespace ERPgt
{
    public partial class TowaryHelper
    {
        public LinkerProductBase Konwertuj(int idTw, bool pobierzZdjecia = true)
        {
            InsERT.Towar tw = null;
            LinkerProductBase product = null;
            try
            {
                tw = TwManager.Wczytaj(idTw);
                product = Konwertuj(tw, pobierzZdjecia);
            }
            catch (Exception ex)
            {
                if(Worker != null)
                {
                    Worker.ReportProgress(-1, new WiadomoscLoga("Błąd podczas wczytywania towaru z Subiekta o ID=" + idTw.ToString() + ": " + ex.Message, ERodzajInfo.Blad));
                }
            }
            finally
            {
                // If Wczytaj threw, tw is still null; the empty catch absorbs that, and any
                // failure from Zamknij.
                try
                {
                    tw.Zamknij();
                }
                catch { }
                tw = null;
            }
            return product;
        }
    }
}
