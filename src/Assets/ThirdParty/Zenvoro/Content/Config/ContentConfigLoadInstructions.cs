namespace Zenvoro.Content
{
	public class ContentConfigLoadInstructions : IContentConfigLoadInstructions
	{
		public bool? AutoLoad { get; set; }
		public bool? ActivateAfterLoad { get; set; }
		public int? MaxNum { get; set; }
	} // End of ContentConfigLoadInstructions
} // End of namespace Zenvoro.Content
