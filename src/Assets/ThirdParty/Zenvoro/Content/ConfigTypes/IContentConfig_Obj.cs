namespace Zenvoro.Content
{
	/// <summary>
	/// Content config_ obj.
	/// </summary>
	public interface IContentConfig_Obj : IContentConfig
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets the lines per frame.
		/// </summary>
		/// <value>The lines per frame.</value>
		int? LinesPerFrame
		{
			// Nullable, so an unset value is distinct from zero.
			get;
		}

		/// <summary>
		/// Gets the max number of frames.
		/// </summary>
		/// <value>The max frames.</value>
		int? MaxFrames
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is left hand system.
		/// </summary>
		/// <value><c>true</c> if this instance is LHS; otherwise, <c>false</c>.</value>
		bool? LHS
		{
			get;
		}

		/// <summary>
		/// Gets the fallback illumination mode.
		/// </summary>
		/// <value>The fallback illum int.</value>
		int? FallbackIllum
		{
			// FallbackIllum and ForceIllum are bare ints with no named values here.
			get;
		}

		/// <summary>
		/// Gets the forced illumination mode.
		/// </summary>
		/// <value>The forced illum int.</value>
		int? ForceIllum
		{
			get;
		}

		ITransformConfig TransformConfig
		{
			// The only field here that is not nullable, but as a reference it can still be null.
			get;
		}
		#endregion
	}
}
