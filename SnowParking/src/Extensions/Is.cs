/*
 * Extension that treats a null sequence and a sequence with no elements the same way, both as
 * empty.
 */
namespace SnowParking.Extensions
{
    using System.Collections.Generic;
    using System.Linq;

    public static class Is
    {
        #region Public Methods

        public static bool NullOrEmpty<TSource>(this IEnumerable<TSource> source)
        {
            if (source == null)
            {
                return true;
            }

            // ToList enumerates the whole source once, so a lazy or expensive query runs in full
            // just to test emptiness.
            var asList = source.ToList();

            return asList == null || asList.Count() == 0;
        }

        #endregion
    }
}
