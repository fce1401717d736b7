namespace BaseDefine
{
    /// <summary>
    /// Checks on text typed by the player.
    /// </summary>
    public static class StringExtend
    {
        /// <summary>True for null, an empty text or a text of white space only.</summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
