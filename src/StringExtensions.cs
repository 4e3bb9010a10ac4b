namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        ///     Determines whether the text holds '+' or '=', which are unsafe on a command line.
        ///     The trailing '=' padding of Base64 is left out, as the text's length fixes it.
        /// </summary>
        /// <param name="text">The text to check</param>
        /// <returns>true if the text holds '+' or a '=' before its padding, otherwise false.</returns>
        public static bool ContainsCmdUnsafeCharacters(this string text)
        {
            return text.TrimEnd('=').IndexOfAny(new[] { '+', '=' }) >= 0;
        }
    }
}
