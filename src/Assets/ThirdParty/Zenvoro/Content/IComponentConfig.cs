namespace Zenvoro.Content
{
	/* A part of a viewer or of a content item that is set up from the manifest (camera, gyro, marker, ...) */
	public interface IComponentConfig
	{
	}
}
