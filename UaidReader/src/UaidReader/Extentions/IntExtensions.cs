/*
 * Adds an inclusive range check to int, so min and max both count as inside.
 */
namespace UaidReader.Extentions
{
    public static class IntExtensions
    {
        public static bool InBetween(this int self, int min, int max)
        {
            return self.CompareTo(min) >= 0 && self.CompareTo(max) <= 0;
        }
    }
}
