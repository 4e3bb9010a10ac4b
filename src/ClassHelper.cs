namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class ClassHelper
    {
        /// <summary>
        ///     Generates a Quick Hash code for any array of parameters passed to it.
        /// </summary>
        /// <param name="input">An array of parameters to Hash together</param>
        /// <returns>A Hash code</returns>
        public static int QuickHashCode(params object[] input)
        {
            // Unchecked lets the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                int result = 0;
                const int prime = 378551;
                var seed = 63689;
                for (int i = 0; i < input.Length; i++)
                {
                    // Null entries are skipped and do not advance the seed, so (a, null, b) hashes
                    // the same as (a, b). An empty input gives 0.
                    if (input[i] != null)
                    {
                        result = (result * seed) + input[i].GetHashCode();
                        seed *= prime;
                    }
                }
                return result;
            }
        }
    }
}
