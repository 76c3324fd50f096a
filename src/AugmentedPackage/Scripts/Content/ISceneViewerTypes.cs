/*
 * Empty marker interfaces that name three kinds of scene viewer.
 */
namespace Zenvoro.Content
{
	public interface ISceneViewer_Empty : ISceneViewer
	{
	}

	public interface ISceneViewer_StandardCamera : ISceneViewer
	{
	}

	public interface ISceneViewer_Vuforia : ISceneViewer
	{
	}
}
