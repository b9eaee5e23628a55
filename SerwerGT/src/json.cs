/*
 * Converts objects to and from byte buffers and strings, using ProtoBuf for the binary form and
 * Newtonsoft.Json for text. It also converts between DateTime and Unix millisecond timestamps.
 * json turns deserialization errors into a null result, while json2 lets them reach the caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;

namespace SerwerGT
{
    public class json
    {
        /// <summary>
        /// Any ProtoBuf failure, including a malformed buffer, yields null.
        /// </summary>
        public T Deserialize<T>(byte[] bufor) where T : class
        {
            try
            {
                return ProtoBuf.Serializer.Deserialize<T>(new MemoryStream(bufor));
            }
            catch
            {
                return null;
            }

        }

        public T JsonDeserialize<T>(byte[] bufor) where T : class
        {
            try
            {
                // The bytes are decoded as UTF-8 before parsing; bad JSON returns null.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bufor));
            }
            catch
            {
                return default(T);
            }
        }

        public string JsonSerializerStr<T>(T t)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(t);
        }

        public byte[] Serialize<T>(T t)
        {
            MemoryStream ms = new MemoryStream();
            ProtoBuf.Serializer.Serialize(ms, t);
            return ms.ToArray();
        }



    }

    public class json2
    {
        public string Serialize<T>(T t) where T: class
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(t);
        }

        /// <summary>
        /// There is no catch, so malformed input throws to the caller.
        /// </summary>
        public T Deserialize<T>(string s) where T : class
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(s);
        }
    }

    public class Unix
    {
        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            // Unix timestamp is milliseconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Unspecified);
            // ToLocalTime treats the Unspecified epoch as UTC. For example, 86400000 becomes one
            // day after the epoch in UTC, shown in local time.
            dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        public static long DateTimeToUnixTimestamp(DateTime dateTime)
        {

            // ConvertTimeToUtc reads Unspecified and Local values as local time and leaves Utc
            // ones unchanged. The cast drops fractions, so a UTC value 1.5 ms after the epoch
            // gives 1.
            return (long)(TimeZoneInfo.ConvertTimeToUtc(dateTime) - new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Unspecified)).TotalMilliseconds;
        }
    }

}
