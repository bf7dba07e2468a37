/*
 * Wraps JavaScriptSerializer with its length limit raised to Int32.MaxValue. Serialising registers
 * NonNullSerializedConverter and lets errors propagate, while deserialising uses no converter and
 * turns any failure into default(T).
 */
using System;
using System.Web.Script.Serialization;

namespace SelsaRix.GarmeTia
{
    public class JSONSerializaer
    {
        public static string Serialize(object obj)
        {
            System.Web.Script.Serialization.JavaScriptSerializer seriaizer = null;
            try
            {
                seriaizer = new System.Web.Script.Serialization.JavaScriptSerializer();
                seriaizer.MaxJsonLength = Int32.MaxValue;

                seriaizer.RegisterConverters(new[] { new NonNullSerializedConverter() });
                return seriaizer.Serialize(obj);

            }
            catch (Exception)
            {
                throw;
            }
        }

        public static T Deserialize<T>(string input)
        {
            JavaScriptSerializer seriaizer = null;
            T result = default(T);

            try
            {
                seriaizer = new JavaScriptSerializer();
                seriaizer.MaxJsonLength = Int32.MaxValue;

                // Any exception here, such as malformed JSON or a type mismatch, is caught below
                // and default(T) is returned, so a reference-type caller gets null and cannot tell
                // a parse failure from a JSON null.
                result = seriaizer.Deserialize<T>(input);

                return result;
            }
            catch (Exception )
            {
                return result;
            }
        }
    }
}
