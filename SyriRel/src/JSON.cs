namespace SyriRel
{
    /// <summary>
    /// EVVOVAN JSON encoding / decoding tooling.
    /// </summary>
    public class JSON
    {
        /// <summary>
        /// JSON object (setup buffer).
        /// </summary>
        protected static System.Web.Script.Serialization.JavaScriptSerializer json = null;

        /// <summary>
        /// Setup the JSON codec.
        /// </summary>
        protected static void setup() { if(json == null) json = new System.Web.Script.Serialization.JavaScriptSerializer(); }

        /// <summary>
        /// Decode an encoded string.
        /// </summary>
        /// <typeparam name="T">To contain the generic type.</typeparam>
        /// <param name="input">JSON encoded string.</param>
        public static T decode<T>(string input)
        {
            setup();
            return json.Deserialize<T>(input);
        }

        /// <summary>
        /// Encode an object into a string.
        /// </summary>
        /// <param name="input">Input object to encode.</param>
        /// <returns>JSON encoded string.</returns>
        public static string encode(object input)
        {
            setup();
            return json.Serialize(input);
        }
    }
}
