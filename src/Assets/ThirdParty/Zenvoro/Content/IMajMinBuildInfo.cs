/*
 * A build number with a major part and a nullable minor part. It is compared with another through
 * a ComparisonOperator, either by Compare or by LooseCompare.
 */
using eldalio.Ext;

namespace Zenvoro.Content
{
	/// <summary>
	/// Maj min build info.
	/// </summary>
	public interface IMajMinBuildInfo
	{
		#region === Get/Set Fields ===
		int MajorNumber
		{
			get;
		}
		int? MinorNumber
		{
			get;
		}
		#endregion

		#region === Methods ===
		bool Compare(IMajMinBuildInfo other, ComparisonOperator cmp);
		bool LooseCompare(IMajMinBuildInfo other, ComparisonOperator cmp);
		#endregion
	}
}
