namespace Zenvoro.Content
{
	/// <summary>
	/// Scene player shutdown request delegate.
	/// </summary>
	public delegate void ARPScenePlayerShutdownRequestDelegate();

	/// <summary>
	/// Scene player animation delegate.
	/// </summary>
	public delegate void ARPScenePlayerAnimationDelegate(string animName);
}
