namespace elbeVio.Common
{
    /// <summary>Values the Utility Setting window shares while it runs.</summary>
    public static class Global
    {
        /// <summary>The CashDrawer site's port, from the Port setting (36016 when none).</summary>
        public static string Portnumber { get; set; }
    }
}
