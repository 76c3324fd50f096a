using System;
using Zenvoro.Utility;
using System.Globalization;

namespace Zenvoro.Content
{
	/// <summary>
	/// A major number with an optional minor. A missing minor sorts below any present minor at the
	/// same major, so 2 &lt; 2.0 &lt; 2.1 &lt; 3.
	/// </summary>
	public class MajMinBuildInfo : IMajMinBuildInfo
	{
		#region Public Constructors

		public MajMinBuildInfo(int major)
			: this(major, null)
		{ }

		public MajMinBuildInfo(int major, int? minor)
		{
			MajorNumber = major;
			MinorNumber = minor;
		} // End of MajMinBuildInfo.MajMinBuildInfo

		#region Utility Constructors

		/// <summary>
		/// A null source leaves major -1 and no minor. Parse never yields a negative number because
		/// NumberStyles.None rejects a sign.
		/// </summary>
		public MajMinBuildInfo(IMajMinBuildInfo other) : this(-1, null)
		{
			if (other != null)
			{
				MajorNumber = other.MajorNumber;
				MinorNumber = other.MinorNumber;
			}
		} // End of MajMinBuildInfo.MajMinBuildInfo

		#endregion

		#endregion

		#region Properties

		public int MajorNumber { get; set; }
		public int? MinorNumber { get; set; }

		#endregion

		#region Statics

		/// <summary>
		/// Empty or null input throws ArgumentNullException. Parsing stops at the first non-digit
		/// after the dot, so "1.2a" gives 1.2 and "1.a" gives major 1 with no minor.
		/// </summary>
		public static MajMinBuildInfo Parse(string str)
		{
			if (string.IsNullOrEmpty(str)) throw new ArgumentNullException("str");

			var dotIndex = str.IndexOf('.');
			// None allows digits only: no sign, whitespace or separators. "-1" and " 1" throw
			// FormatException, and too many digits throw OverflowException.
			NumberStyles numStyle = NumberStyles.None;

			if (dotIndex != -1)
			{
				var majorVal = str.Substring(0, dotIndex);
				string minorVal;

				int minorEnd = -1;

				var minorStart = dotIndex + 1;

				// "1." is rejected rather than read as major 1.
				if (minorStart == str.Length)
				{
					throw new ArgumentException
						("Provided input string should have a defined minor version", "str");
				}

				if (char.IsWhiteSpace(str[minorStart]))
				{
					throw new ArgumentException
						("Provided input string should not have leading whitespace on the minor input", "str");
				}

				for (int i = minorStart; i < str.Length; i++)
				{
					if (!char.IsDigit(str[i]))
					{
						if (char.IsWhiteSpace(str[i]))
						{
							throw new ArgumentException
								("Provided input string should not have any trailing whitespace on the minor input", "str");
						}

						// Length of the digit run; 0 means a non-digit directly follows the dot.
						minorEnd = i - minorStart;
						break;
					}
				}

				if (minorEnd == -1)
				{
					minorVal = str.Substring(minorStart);
				}
				else if (minorEnd == 0)
				{
					minorVal = null;
				}
				else
				{
					minorVal = str.Substring(minorStart, minorEnd);
				}

				return minorVal == null ? new MajMinBuildInfo(int.Parse(majorVal, numStyle)) :
					new MajMinBuildInfo(int.Parse(majorVal, numStyle), int.Parse(minorVal, numStyle));
			} // End of if(dotIndex != -1)

			return new MajMinBuildInfo(int.Parse(str, numStyle));
		} // End of MajMinBuildInfo.Parse

		/// <summary>
		/// Swallows every exception from Parse, including format and overflow errors, and reports
		/// only false.
		/// </summary>
		public static bool TryParse(string str, out MajMinBuildInfo val)
		{
			bool parseSuccess;
			try
			{
				val = MajMinBuildInfo.Parse(str);
				parseSuccess = true;
			}
			catch
			{
				val = null;
				parseSuccess = false;
			}

			return parseSuccess;
		} // End of MajMinBuildInfo.TryParse

		/// <summary>
		/// A MajMinBuildInfo is returned as is; other implementations are copied so the class
		/// operators can be used.
		/// </summary>
		private static MajMinBuildInfo ConvertOrClone(IMajMinBuildInfo fromOther)
		{
			if (fromOther == null) return null;

			var asType = fromOther as MajMinBuildInfo;

			return asType != null ? asType : new MajMinBuildInfo(fromOther);
		} // End of MajMinBuildInfo.ConvertOrClone

		#endregion

		#region Comparison

		public bool Compare(IMajMinBuildInfo other, ComparisonOperator cmp)
		{
			return Compare(this, other as MajMinBuildInfo, cmp);
		} // End of MajMinBuildInfo.Compare

		public bool Compare(MajMinBuildInfo other, ComparisonOperator cmp)
		{
			return Compare(this, other, cmp);
		} // End of MajMinBuildInfo.Compare

		public bool LooseCompare(IMajMinBuildInfo other, ComparisonOperator cmp)
		{
			return LooseCompare(this, other as MajMinBuildInfo, cmp);
		} // End of MajMinBuildInfo.LooseCompare

		public bool LooseCompare(MajMinBuildInfo other, ComparisonOperator cmp)
		{
			return LooseCompare(this, other, cmp);
		} // End of MajMinBuildInfo.LooseCompare

		/// <summary>
		/// With a null operand, only EqualTo and NotEqualTo can be true; the ordering operators
		/// return false. An unknown operator returns false.
		/// </summary>
		public static bool Compare(MajMinBuildInfo a, MajMinBuildInfo b, ComparisonOperator cmp)
		{
			switch (cmp)
			{
				case ComparisonOperator.EqualTo:
					return a == b;
				case ComparisonOperator.NotEqualTo:
					return a != b;
				case ComparisonOperator.GreaterThan:
					return a > b;
				case ComparisonOperator.GreaterThanOrEqualTo:
					return a >= b;
				case ComparisonOperator.LessThan:
					return a < b;
				case ComparisonOperator.LessThanOrEqualTo:
					return a <= b;
			}

			return false;
		} // End of MajMinBuildInfo.Compare

		public static bool Compare(IMajMinBuildInfo a, IMajMinBuildInfo b, ComparisonOperator cmp)
		{
			return Compare(
				ConvertOrClone(a),
				ConvertOrClone(b),
				cmp
			);
		} // End of MajMinBuildInfo.Compare

		/// <summary>
		/// Falls back to strict comparison when either side is null or both minors are known.
		/// Otherwise only majors count, so LooseCompare(2, 2.5, EqualTo) is true.
		/// </summary>
		public static bool LooseCompare(MajMinBuildInfo a, MajMinBuildInfo b, ComparisonOperator cmp)
		{
			if (a == null || b == null || a.MinorNumber.HasValue && b.MinorNumber.HasValue)
			{
				return Compare(a, b, cmp);
			}
			
			// If we're here it means that we need to loosely compare and 
			// at least one of them has an unknown minor number
			switch (cmp)
			{
				case ComparisonOperator.EqualTo:
					return a.MajorNumber == b.MajorNumber;
				case ComparisonOperator.NotEqualTo:
					return a.MajorNumber != b.MajorNumber;
				case ComparisonOperator.GreaterThan:
					return a.MajorNumber > b.MajorNumber;
				case ComparisonOperator.GreaterThanOrEqualTo:
					return a.MajorNumber >= b.MajorNumber;
				case ComparisonOperator.LessThan:
					return a.MajorNumber < b.MajorNumber;
				case ComparisonOperator.LessThanOrEqualTo:
					return a.MajorNumber <= b.MajorNumber;
			}

			return false;
		} // End of MajMinBuildInfo.LooseCompare

		public static bool LooseCompare(IMajMinBuildInfo a, IMajMinBuildInfo b, ComparisonOperator cmp)
		{
			return LooseCompare(
				ConvertOrClone(a),
				ConvertOrClone(b),
				cmp
			);
		} // End of MajMinBuildInfo.LooseCompare

		#endregion

		#region Overrides

		public override bool Equals(object obj)
		{
			var objConv = obj as MajMinBuildInfo;

			return objConv != null && this == objConv;
		} // End of MajMinBuildInfo.Equals

		/// <summary>
		/// Uses the same fields as ==, so equal values hash alike. A missing minor hashes as 0, so
		/// 2 gives 794 and 2.3 gives 794 ^ 3.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				return (MajorNumber * 397) ^ MinorNumber.GetHashCode();
			}
		} // End of MajMinBuildInfo.GetHashCode

		/// <summary>
		/// Gives "2" or "2.3", the form Parse reads back for non-negative values.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}{1}", MajorNumber, MinorNumber == null ? 
				string.Empty : "." + MinorNumber.Value);
		} // End of MajMinBuildInfo.ToString

		#endregion

		#region Operators

		/// <summary>
		/// Defined through &gt;= with the operands swapped, so both share one null rule: either
		/// side null gives false.
		/// </summary>
		public static bool operator <=(MajMinBuildInfo a, MajMinBuildInfo b)
		{
			return b >= a;
		} // End of MajMinBuildInfo.(<=)

		public static bool operator >=(MajMinBuildInfo a, MajMinBuildInfo b)
		{
			if (a == null) return false;
			if (b == null) return false;
			
			if (a.MajorNumber < b.MajorNumber) return false;
			if (a.MajorNumber > b.MajorNumber) return true;

			// If we've got this far then a.MajorNumber == b.MajorNumber

			var aMinorVal = a.MinorNumber;
			var bMinorVal = b.MinorNumber;

			// Handle if they're both "null"
			if (aMinorVal == bMinorVal) return true;

			var aMinorHasVal = aMinorVal != null;
			var bMinorHasVal = bMinorVal != null;

			// If only one has a "null" minor number, then whichever one
			// doesn't is considered the greater value.
			if (!aMinorHasVal) return false;
			if (!bMinorHasVal) return true;

			// If we've got this far then aMinorHasVal == true 
			// *AND* bMinorHasVal == true.
			// (N.B. Since they can either be considered "Null" or "HasValue".
			// so no other possibilities)

			if (aMinorVal.Value > bMinorVal.Value) return true;
			else return false;
		} // End of MajMinBuildInfo.(>=)

		/// <summary>
		/// Defined as b &gt; a, so a null operand gives false here too.
		/// </summary>
		public static bool operator <(MajMinBuildInfo a, MajMinBuildInfo b)
		{
			return b > a;
		} // End of MajMinBuildInfo.(<)

		public static bool operator >(MajMinBuildInfo a, MajMinBuildInfo b)
		{
			if (a == null) return false;
			if (b == null) return false;
			
			if (a.MajorNumber < b.MajorNumber) return false;
			if (a.MajorNumber > b.MajorNumber) return true;

			// If we've got this far then a.MajorNumber == b.MajorNumber

			var aMinorVal = a.MinorNumber;
			var bMinorVal = b.MinorNumber;

			// Handle if they're both "null"
			if (aMinorVal == bMinorVal) return false;

			var aMinorHasVal = aMinorVal != null;
			var bMinorHasVal = bMinorVal != null;

			// If only one has a "null" minor number, then whichever one
			// doesn't is considered the greater value.
			if (!aMinorHasVal) return false;
			if (!bMinorHasVal) return true;

			// If we've got this far then aMinorHasVal == true 
			// *AND* bMinorHasVal == true.
			// (N.B. Since they can either be considered "Null" or "HasValue".
			// so no other possibilities)

			if (aMinorVal.Value > bMinorVal.Value) return true;
			else return false;
		} // End of MajMinBuildInfo.(>)

		public static bool operator !=(MajMinBuildInfo a, MajMinBuildInfo b)
		{
			return !(a == b);
		} // End of MajMinBuildInfo.(!=)

		public static bool operator ==(MajMinBuildInfo a, MajMinBuildInfo b)
		{
			// ReferenceEquals avoids recursing into this operator when checking for null.
			if (object.ReferenceEquals(a, null)) return object.ReferenceEquals(b, null);
			if (object.ReferenceEquals(b, null)) return false;

			if (a.MajorNumber != b.MajorNumber) return false;

			var aMinorVal = a.MinorNumber;
			var bMinorVal = b.MinorNumber;
			
			// Nullable comparison: two missing minors are equal, and a missing minor never equals
			// a present one.
			if (aMinorVal != bMinorVal) return false;

			return true;
		} // End of MajMinBuildInfo.(==)

		#endregion
	} // End of MajMinBuildInfo
} // End of namespace Zenvoro.Content
