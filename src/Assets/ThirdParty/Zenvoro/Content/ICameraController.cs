/*
 * Marker interface for camera controllers; it declares no members.
 */
namespace Zenvoro.Content
{
	public interface ICameraController
	{
	}
}
