/*
 * Converts objects to and from JSON with DataContractJsonSerializer, which follows the
 * data-contract attributes on the types. Serialization uses the object's runtime type, so a null
 * object fails at GetType. ToJson and ToObj are extension shortcuts, and ToObj always uses the
 * default serializer settings.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Lanrafen.Commons
{
    public static class JsonUtility
    {
        /// <summary>
        /// Object型のデータをJSON文字列にする
        /// </summary>
        /// <returns></returns>
        public static string SerializeToString(object targetObj)
        {
            using (var ms = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(targetObj.GetType());
                ser.WriteObject(ms, targetObj);
                // The serializer writes UTF-8 by default, so decoding with UTF-8 gives the same
                // JSON text that SerializeToByte returns as bytes.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
        /// <summary>
        /// Object型のデータをJSON文字列にして、バイト配列にする
        /// </summary>
        /// <returns></returns>
        public static byte[] SerializeToByte(object targetObj)
        {
            using (var ms = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(targetObj.GetType());
                ser.WriteObject(ms, targetObj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// JSON文字列をオブジェクトに変換する
        /// </summary>
        /// <typeparam name="T">変換後の型</typeparam>
        /// <param name="jsonStr"></param>
        /// <param name="settings">変換設定情報</param>
        public static T DeserializeFromJsonString<T>(this string jsonStr, DataContractJsonSerializerSettings settings = null)
        {
            // The string is encoded as UTF-8, which is one of the encodings the serializer detects
            // when reading.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr)))
            {
                // Passed settings are used as given; with null, serializer defaults apply.
                var serializer = new DataContractJsonSerializer(typeof(T), settings);
                return (T)serializer.ReadObject(ms);
            }
        }

        public static string ToJson(this object obj) => SerializeToString(obj);

        public static T ToObj<T>(this string str) => DeserializeFromJsonString<T>(str);

    }
}
