/*
 * Converts Unity vectors, quaternions, colors and simple values to and from text. Export methods
 * write comma-separated floats in en-US form through FloatsToString. Import methods split that
 * text back with StringToFloats and throw when there are too few fields or a number is malformed.
 * Get methods wrap Import and return a fallback value on any exception, while TryImport methods
 * return false with a zero or default value. ImportObject picks an Import method from its type
 * argument.
 */
using System;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Zenvoro.Misc
{
	public class StringConverter
	{
		/// <summary>
		/// Builds a new en-US culture on every access. Fixing the decimal point as '.' keeps it
		/// from clashing with the comma separator, whatever the device culture is.
		/// </summary>
		private static CultureInfo EnglishCultureInfo { get { return CultureInfo.CreateSpecificCulture("en-US"); } }
		private static string SeparaterStr { get { return ","; } }
		private static string[] SplitStr { get { return new string[] { SeparaterStr }; } }

		public static string ExportVector(Vector2 vec)
		{
			return FloatsToString(new float[]
				{
					vec.x, vec.y
				});
		}
        public static string ExportVector(Vector3 vec)
        {
            return FloatsToString(new float[]
                {
                    vec.x, vec.y, vec.z
                });
        }
        public static string ExportVector(Vector4 vec)
        {
            return FloatsToString(new float[]
                {
                    vec.x, vec.y, vec.z, vec.w
                });
        }
		public static string ExportQuaternion(Quaternion q)
        {
            return FloatsToString(new float[]
                {
                    q.x, q.y, q.z, q.w
                });
        }
        public static string ExportColor(Color c)
        {
            return FloatsToString(new float[]
                {
                    c.r, c.g, c.b, c.a
                });
        }
		/// <summary>
		/// Writes each channel as two uppercase hex digits, so Color32(255,128,0,255) gives
		/// #FF8000, or #FF8000FF with alpha; ImportColor's # branch reads both forms back.
		/// </summary>
		public static string ExportColorToHex(Color32 c)
		{
			return ExportColorToHex(c, false);
		}
		public static string ExportColorToHex(Color32 c, bool alpha)
		{
			var radix = "X2";
			return string.Format("#{0}{1}{2}{3}", c.r.ToString(radix), c.g.ToString(radix), c.b.ToString(radix), (alpha) ? c.a.ToString(radix) : string.Empty);
		}
		
		/// <summary>
		/// This and every TryImport method below catch any exception from the matching Import
		/// method and return false with a zero or default value, so null, empty, short or malformed
		/// text never throws from them.
		/// </summary>
		public static bool TryImportVector2(string str, out Vector2 vec)
		{
			bool success;
			try
			{
				vec = ImportVector2(str);
				success = true;
			}
			catch
			{
				vec = Vector2.zero;
				success = false;
			}
			return success;
		}
        public static bool TryImportVector3(string str, out Vector3 vec)
        {
            bool success;
            try
            {
                vec = ImportVector3(str);
                success = true;
            }
            catch
            {
                vec = Vector3.zero;
                success = false;
            }
            return success;
        }
        public static bool TryImportVector4(string str, out Vector4 vec)
        {
            bool success;
            try
            {
                vec = ImportVector4(str);
                success = true;
            }
            catch
            {
                vec = Vector4.zero;
                success = false;
            }
            return success;
        }
		public static bool TryImportQuaternion(string str, out Quaternion vec)
        {
            bool success;
            try
            {
                vec = ImportQuaternion(str);
                success = true;
            }
            catch
            {
                vec = default(Quaternion);
                success = false;
            }
            return success;
        }
        public static bool TryImportColor(string str, out Color vec)
        {
            bool success;
            try
            {
                vec = ImportColor(str);
                success = true;
            }
            catch
            {
                vec = default(Color);
                success = false;
            }
            return success;
        }
		public static bool TryImportBool(string str, out bool b)
		{
			bool success;
			try
			{
				b = ImportBool(str);
				success = true;
			}
			catch
			{
				b = false;
				success = false;
			}
			return success;
		}
		public static bool TryImportInt(string str, out int i)
		{
			bool success;
			try
			{
				i = ImportInt(str);
				success = true;
			}
			catch
			{
				i = 0;
				success = false;
			}
			return success;
		}
		public static bool TryImportFloat(string str, out float f)
		{
			bool success;
			try
			{
				f = ImportFloat(str);
				success = true;
			}
			catch
			{
				f = 0;
				success = false;
			}
			return success;
		}
		public static bool TryImportObject<T>(string str, out T o)
		{
			bool success;
			try
			{
				o = ImportObject<T>(str);
				success = true;
			}
			catch
			{
				o = default(T);
				success = false;
			}
			return success;
		}
		public static bool TryImportEnum<TEnum>(string str, out TEnum val) where TEnum : struct, IConvertible
		{
			return TryImportEnum<TEnum>(str, false, out val);
		}
		public static bool TryImportEnum<TEnum>(string str, bool ignoreCasing, out TEnum val) where TEnum : struct, IConvertible
		{
			bool success;
			try
			{
				val = ImportEnum<TEnum>(str, ignoreCasing);
				success = true;
			}
			catch
			{
				val = default(TEnum);
				success = false;
			}
			return success;
		}
		
		
		/// <summary>
		/// [Optional] lets callers leave out defaultVal, which then arrives as the struct's
		/// default: Vector2.zero here, and transparent black (0,0,0,0) for GetColor.
		/// </summary>
		public static Vector2 GetVector2(string str, [Optional] Vector2 defaultVal)
		{
			try
			{
				return ImportVector2(str);
			}
			catch
			{
				return defaultVal;
			}
		}
		public static Vector3 GetVector3(string str, [Optional] Vector3 defaultVal)
		{
			try
			{
				return ImportVector3(str);
			}
			catch
			{
				return defaultVal;
			}
		}
		public static Vector4 GetVector4(string str, [Optional] Vector4 defaultVal)
		{
			try
			{
				return ImportVector4(str);
			}
			catch
			{
				return defaultVal;
			}
		}
		/// <summary>
		/// Falls back to Quaternion.identity because default(Quaternion) has all four components
		/// zero and is not a rotation.
		/// </summary>
		public static Quaternion GetQuaternion(string str)
		{
			return GetQuaternion(str, Quaternion.identity);
		}
		public static Quaternion GetQuaternion(string str, Quaternion defaultVal)
		{
			try
			{
				return ImportQuaternion(str);
			}
			catch
			{
				return defaultVal;
			}
		}
		public static Color GetColor(string str, [Optional] Color defaultVal)
		{
			try
			{
				return ImportColor(str);
			}
			catch
			{
				return defaultVal;
			}
		}
		
		public static bool GetBool(string str, bool defaultVal = false)
		{
			try
			{
				return ImportBool(str);
			}
			catch
			{
				return defaultVal;
			}
		}
		public static int GetInt(string str, int defaultVal = 0)
		{
			try
			{
				return ImportInt(str);
			}
			catch
			{
				return defaultVal;
			}
		}
		public static float GetFloat(string str, float defaultVal = 0.0f)
		{
			try
			{
				return ImportFloat(str);
			}
			catch
			{
				return defaultVal;
			}
		}
		/// <summary>
		/// Parses case-sensitively; unlike TryImportEnum, it has no ignoreCasing overload.
		/// </summary>
		public static TEnum GetImportEnum<TEnum>(string str, TEnum defaultVal) where TEnum : struct, IConvertible
		{
			try
			{
				return ImportEnum<TEnum>(str);
			}
			catch
			{
				return defaultVal;
			}
		}
		
		/// <summary>
		/// Needs at least two fields and ignores any beyond the second, so "1,2,3" gives (1,2).
		/// </summary>
		public static Vector2 ImportVector2(string str)
		{
			var floats = StringToFloats(str);
			if (floats.Length < 2)
			{
				throw new ArgumentException("Not enough fields present in string: " + str);
			}
			var output = new Vector2();
			if (floats.Length > 0)
			{
				output.x = floats[0];
			}
			if (floats.Length > 1)
			{
				output.y = floats[1];
			}
			return output;
		}
        /// <summary>
        /// Needs only two fields, so "1,2" gives (1,2,0) with z left at zero; fields after the
        /// third are ignored.
        /// </summary>
        public static Vector3 ImportVector3(string str)
        {
            var floats = StringToFloats(str);
            if (floats.Length < 2)
            {
                throw new ArgumentException("Not enough fields present in string: " + str);
            }
            var output = new Vector3();
            if (floats.Length > 0)
            {
                output.x = floats[0];
            }
            if (floats.Length > 1)
            {
                output.y = floats[1];
            }
            if (floats.Length > 2)
            {
                output.z = floats[2];
            }
            return output;
        }
        public static Vector4 ImportVector4(string str)
        {
            var floats = StringToFloats(str);
            if (floats.Length < 4)
            {
                throw new ArgumentException("Not enough fields present in string: " + str);
            }
            var output = new Vector4();
            if (floats.Length > 0)
            {
                output.x = floats[0];
            }
            if (floats.Length > 1)
            {
                output.y = floats[1];
            }
            if (floats.Length > 2)
            {
                output.z = floats[2];
            }
            if (floats.Length > 3)
            {
                output.w = floats[3];
            }
            return output;
        }
        /// <summary>
        /// Three fields are read as Euler angles in degrees through Quaternion.Euler, so "0,90,0"
        /// is a 90 degree turn about y. Four or more are taken as raw x,y,z,w components without
        /// normalising, and any extra fields are ignored.
        /// </summary>
        public static Quaternion ImportQuaternion(string str)
        {
            var floats = StringToFloats(str);
            if (floats.Length < 3)
            {
                throw new ArgumentException("Not enough fields present in string: " + str);
            }
            Quaternion q;
            if (floats.Length == 3)
            {
                q = Quaternion.Euler(floats[0], floats[1], floats[2]);
            }
            else
            {
				q = new Quaternion(floats[0], floats[1], floats[2], floats[3]);
            }
            return q;
        }
        /// <summary>
        /// First compares a lowercased copy against 0/1, no/yes and false/true, so "YES" gives
        /// true. Anything else goes to Boolean.Parse, which allows surrounding whitespace and
        /// throws FormatException otherwise.
        /// </summary>
        public static bool ImportBool(string str)
        {
            if (str == null) { throw new ArgumentException("Provided string was null."); }
			var lowerStr = str.ToLower();
			if (lowerStr == "0") { return false; }
			if (lowerStr == "1") { return true; }
			if (lowerStr == "no") { return false; }
			if (lowerStr == "yes") { return true; }
			if (lowerStr == "false") { return false; }
			if (lowerStr == "true")  { return true; }
            return System.Boolean.Parse(str);
        }
        /// <summary>
        /// Parses with the current culture, unlike ImportFloat, which always uses en-US.
        /// </summary>
        public static int ImportInt(string str)
        {
            if (str == null) { throw new ArgumentException("Provided string was null."); }
            return int.Parse(str);
        }
        public static float ImportFloat(string str)
        {
            if (str == null) { throw new ArgumentException("Provided string was null."); }
            return float.Parse(str, EnglishCultureInfo);
        }
		/// <summary>
		/// A leading # selects hex: "#FF8000" gives r=255, g=128, b=0 and alpha 255, and alpha is
		/// read only when the string has at least nine characters. Otherwise the text must be at
		/// least three comma-separated floats, and alpha defaults to 1 when the fourth is missing.
		/// The Color32 built by the hex branch is converted to Color on return, dividing each byte
		/// by 255.
		/// </summary>
		public static Color ImportColor(string str)
        {
			if(String.IsNullOrEmpty(str))
			{
				throw new ArgumentException("Provided string appears to be empty: " + str);
			}
			if(str[0] == '#')
			{				
				if (str.Length < 7)
				{
					throw new ArgumentException("Not enough fields present in string: " + str);
				}
				var color = new Color32();
				if(str.Length > 2)
				{
					color.r = System.Convert.ToByte(str.Substring(1, 2), 16);
				}
				if(str.Length > 4)
				{
					color.g = System.Convert.ToByte(str.Substring(3, 2), 16);
				}
				if(str.Length > 6)
				{
					color.b = System.Convert.ToByte(str.Substring(5, 2), 16);
				}
				if(str.Length > 8)
				{
					color.a = System.Convert.ToByte(str.Substring(7, 2), 16);
				}
				else
				{
					color.a = 255;
				}
				return color;
			}
			else
			{
				var color = new Color();
				var floats = StringToFloats(str);
				if (floats.Length < 3)
				{
					throw new ArgumentException("Not enough fields present in string: " + str);
				}
				if (floats.Length > 0)
				{
					color.r = floats[0];
				}
				if (floats.Length > 1)
				{
					color.g = floats[1];
				}
				if (floats.Length > 2)
				{
					color.b = floats[2];
				}
				if (floats.Length > 3)
				{
					color.a = floats[3];
				}
				else
				{
					color.a = 1.0f;
				}
				return color;
			}
        }

        public static TEnum ImportEnum<TEnum>(string str) where TEnum : struct, IConvertible
        {
            return ImportEnum<TEnum>(str, false);
        }
        public static TEnum ImportEnum<TEnum>(string str, bool ignoreCasing) where TEnum : struct, IConvertible
        {
            return (TEnum)ImportEnum(str, ignoreCasing, typeof(TEnum));
        }
        /// <summary>
        /// Enum.Parse also accepts comma-separated member names and plain numbers, so "3" parses
        /// even when no member has that value.
        /// </summary>
        private static object ImportEnum(string str, bool ignoreCasing, Type enumType)
        {
            if (String.IsNullOrEmpty(str))
            {
                throw new ArgumentException("Provided string appears to be empty: " + str);
            }
            if (enumType == null)
            {
                throw new ArgumentNullException("No enumType provided");
            }
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("TEnum must be an enumerated type");
            }
            return Enum.Parse(enumType, str, ignoreCasing);
        }
		/// <summary>
		/// Checks for an enum first, then for exact matches of the listed types. Color32 goes
		/// through ImportColor and Unity's Color-to-Color32 conversion, and any other type throws
		/// NotSupportedException.
		/// </summary>
		public static T ImportObject<T>(string str)
		{
			var type = typeof(T);
            if (type.IsEnum) { return (T)ImportEnum(str, false, type); }
			if (type == typeof(float)) { return (T)(object)ImportFloat(str); }
			if (type == typeof(int)) { return (T)(object)ImportInt(str); }
			if (type == typeof(bool)) { return (T)(object)ImportBool(str); }
			if (type == typeof(Vector4)) { return (T)(object)ImportVector4(str); }
			if (type == typeof(Vector3)) { return (T)(object)ImportVector3(str); }
			if (type == typeof(Vector2)) { return (T)(object)ImportVector2(str); }
			if (type == typeof(Quaternion)) { return (T)(object)ImportQuaternion(str); }
			if (type == typeof(Color)) { return (T)(object)ImportColor(str); }
			if (type == typeof(Color32)) { return (T)(object)(Color32)ImportColor(str); }
			throw new NotSupportedException("StringConverter.ImportObject cannot handle type: " + type);
		}

		/// <summary>
		/// Formats each value with the round-trip specifier "R" under en-US and puts a comma only
		/// between values, so (1, 0.5) gives "1,0.5"; null or empty input gives an empty string.
		/// </summary>
		public static string FloatsToString(params float[] vals)
        {
            var stringSerializer = new StringBuilder();
			if (vals != null)
			{
				for (int i = 0; i < vals.Length; i++)
				{
					stringSerializer.Append(vals[i].ToString("R", EnglishCultureInfo));
					if (i < vals.Length - 1)
					{
						stringSerializer.Append(SeparaterStr);
					}
				}
			}
            return stringSerializer.ToString();
        }
            
        /// <summary>
        /// Null or empty text gives an empty array, which the Import methods reject as too few
        /// fields. StringSplitOptions.None keeps empty entries, so "1,,2" fails with a
        /// FormatException at the empty middle field. "1, 2" still parses because the default float
        /// styles allow surrounding whitespace.
        /// </summary>
        public static float[] StringToFloats(string str)
        {
            var strs = PerformStringSplit(str, SplitStr, StringSplitOptions.None);
            var floats = new float[strs.Length];
			for (int i = 0; i < floats.Length; i++)
			{
				floats[i] = float.Parse(strs[i], EnglishCultureInfo);
			}
            return floats;
        }

        /// <summary>
        /// Splits and uses the culture the same way as StringToFloats, but parses at double
        /// precision.
        /// </summary>
        public static double[] StringToDoubles(string str)
        {
            var strs = PerformStringSplit(str, SplitStr, StringSplitOptions.None);
            var doubles = new double[strs.Length];
			for (int i = 0; i < doubles.Length; i++)
			{
				doubles[i] = double.Parse(strs[i], EnglishCultureInfo);
			}
            return doubles;
        }

        private static string[] PerformStringSplit(string str, string[] separator, StringSplitOptions options)
        {
            if (string.IsNullOrEmpty(str))
            {
                return new string[0];
            }
            return str.Split(separator, options);
        }
	}
}
