/*
 * Holds one key/value system setting, with static strings naming known keys.
 */
namespace DorriVan.BL
{
    public class SysProperty
    {
        private long _id;
        private string _prop_key;
        private string _prop_val;

        public long Id { get => _id; set => _id = value; }
        public string propKey { get => _prop_key; set => _prop_key = value; }
        public string propVal { get => _prop_val; set => _prop_val = value; }

        /// <summary>
        /// Each key string equals its own field name, for matching against propKey.
        /// </summary>
        public static string TAX_NR = "TAX_NR";
        public static string TEL_NR = "TEL_NR";
        public static string MACHINE_NR = "MACHINE_NR";

    }
}
