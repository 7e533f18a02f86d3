/// <summary>
/// Carries a log message text with its kind, which is fixed at construction. Also contains
/// ArrayTraverse, which walks every index tuple of an array of any rank.
/// </summary>
public class WiadomoscLoga
{
    public string Wiadomosc { get; private set; }
    public ERodzajInfo RodzajInfo { get; private set; }
    public WiadomoscLoga(string wiadomosc, ERodzajInfo rodzajInfo)
    {
        this.Wiadomosc = wiadomosc;
        this.RodzajInfo = rodzajInfo;
    }
}
/// <summary>
/// The numeric values are set explicitly, so reordering the members does not change them.
/// </summary>
public enum ERodzajInfo : int
{
    Blad = 0,
    Ostrzezenie = 1,
    Sukces = 2,
    Naglowek = 3,
    Informacja = 4
}

namespace System.ArrayExtensions
{
    internal class ArrayTraverse
    {
        /// <summary>
        /// Starts at all zeros, so a caller handles the starting position before the first call to
        /// Step.
        /// </summary>
        public int[] Position;
        private int[] maxLengths;

        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                // Stores the highest valid index per dimension. A zero-length dimension gives -1,
                // and then Step returns false straight away.
                maxLengths[i] = array.GetLength(i) - 1;
            }
            Position = new int[array.Rank];
        }

        /// <summary>
        /// Works like an odometer with the first dimension moving fastest: each call advances the
        /// lowest dimension that can still grow and resets the ones below it. For a 2x3 array the
        /// order is [0,0], [1,0], [0,1], [1,1] and so on, and the call after [1,2] returns false.
        /// </summary>
        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
