/*
 * Turns any object BinaryFormatter can handle into a Base64 string and back, using in-memory
 * streams. The throwing Serialize and Deserialize do the work. The Try variants wrap them, turning
 * any exception into a false result plus a log line that lists the message of every exception
 * along the InnerException chain.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Zenvoro.Content
{
	public class Base64Serializer
	{
		public Base64Serializer()
		{ }
		
		/// <summary>
		/// Runs once before the class is first used, so the MONO_REFLECTION_SERIALIZER variable is
		/// already set in the environment when any formatter here is created.
		/// </summary>
		static Base64Serializer()
		{
			Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		}

        /// <summary>
        /// A null object gives a null string instead of an exception.
        /// </summary>
        public static string Serialize(object obj)
        {
            string retVal = null;
            if (obj != null)
            {
                using(var outputStream = new MemoryStream())
                {
                    var bf = new BinaryFormatter();
                    bf.Serialize(outputStream, obj);
                    retVal = Convert.ToBase64String(outputStream.GetBuffer());
                }
            }
            return retVal;
        }

        public static object Deserialize(string b64Str)
        {
            return Deserialize<object>(b64Str);
        }
        /// <summary>
        /// A null or empty string returns default(T) without touching the formatter. Base64 and
        /// formatter failures are rethrown wrapped in an exception with the message Failed to
        /// deserialize, and the stream is disposed in finally either way. A payload of the wrong
        /// type only fails at the final cast, with an InvalidCastException.
        /// </summary>
        public static T Deserialize<T>(string b64Str)
        {
			if (!string.IsNullOrEmpty(b64Str))
			{
				MemoryStream inputStream = null;
				object obj = null;
				try
				{
					inputStream = new MemoryStream(Convert.FromBase64String(b64Str));
					var bf = new BinaryFormatter();
					obj = bf.Deserialize(inputStream);
				}
				catch (System.Exception ex)
				{
					throw new System.Exception("Failed to deserialize", ex);
				}
				finally
				{
					if (inputStream != null)
					{
						inputStream.Dispose();
					}
				}
				return (T)obj;
            }
			return default(T);
        }
        public static bool TrySerialize(object obj, out string b64String)
        {
            bool success;
            try
            {
                b64String = Base64Serializer.Serialize(obj);
                success = true;
            }
            catch (Exception ex)
            {
                b64String = null;
				var exMsg = string.Empty;
				while(ex != null)
				{
					exMsg += "---\n" + ex.Message + "\n";
					ex = ex.InnerException;
				}
                Debug.Log("Base64Serializer.TrySerialize: fail: \n" + exMsg);
                success = false;
            }
            return success;
        }
        public static bool TryDeserialize(string b64Str, out object obj)
        {
            return TryDeserialize<object>(b64Str, out obj);
        }
        /// <summary>
        /// Goes through the non-generic Deserialize and then casts, so a payload of the wrong type
        /// is caught here and reported as false with default(T).
        /// </summary>
        public static bool TryDeserialize<T>(string b64Str, out T obj)
        {
            bool success;
            try
            {
                obj = (T)Base64Serializer.Deserialize(b64Str);
                success = true;
            }
            catch (Exception ex)
            {
                obj = default(T);
				var exMsg = string.Empty;
				while(ex != null)
				{
					exMsg += "---\n" + ex.Message + "\n";
					ex = ex.InnerException;
				}
                Debug.Log("Base64Serializer.TryDeserialize: fail: \n" + exMsg);
                success = false;
            }
            return success;
        }
	}
}
