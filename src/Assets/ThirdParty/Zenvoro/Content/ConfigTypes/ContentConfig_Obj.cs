namespace Zenvoro.Content
{
	public class ContentConfig_Obj : ContentConfig, IContentConfig_Obj
	{
		public ContentConfig_Obj(ContentConfig from) : base(from, ContentType.Obj)
		{
		} // End of ContentConfig_Obj.ContentConfig_Obj

		public int? LinesPerFrame { get; set; }
		public int? MaxFrames { get; set; }
		public bool? LHS { get; set; }
		public int? FallbackIllum { get; set; }
		public int? ForceIllum { get; set; }
		public ITransformConfig TransformConfig { get; set; }
	} // End of ContentConfig_Obj
} // End of namespace Zenvoro.Content
