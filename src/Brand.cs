namespace AddCustomizationCustomActions
{
    static class Brand
    {
        public const string BRANDFOLDERNAME = "TelroZo";
        public const string APPNAME = "WarpTuning";
        public const string APPNAME_LOWERCASE = "warptuning"; // Note: cannot use interpolated strings because such operation is not resolved at compile-time.
        /// <summary>
        /// Constant concatenation is folded at compile time, so TITLE can itself seed other
        /// constants.
        /// </summary>
        public const string TITLE = APPNAME + " Setup";
    }
}
