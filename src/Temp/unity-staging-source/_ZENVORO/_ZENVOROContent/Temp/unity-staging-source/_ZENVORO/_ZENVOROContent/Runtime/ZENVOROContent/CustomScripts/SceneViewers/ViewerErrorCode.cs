namespace Zenvoro.Content
{
	/// <summary>
	/// Why a viewer could not switch: init errors are 100-199, load errors 200-299 (see ViewerErrorCodeExtensions).
	/// </summary>
	public enum ViewerErrorCode
	{
		Unknown = 0,

		Init_UnknownError = 100,
		Init_ViewerNotSupported,
		Init_NetworkNotFound,
		Init_LicenceKeyMissing,
		Init_LicenceKeyInvalid,
		Init_CameraAccessDenied,

		Load_NoConfigProvided = 200,
		Load_InvalidConfig,
		Load_NoContentFound,
		Load_ContentInvalid,
	}
}
