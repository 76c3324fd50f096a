namespace Zenvoro.Analytics
{
	#region === Delegates ===

	/// <summary>
	/// Passes the bridge itself, so one handler can serve several bridges and still tell them
	/// apart.
	/// </summary>
	public delegate void AnalyticBridgeDelegate(IAnalyticBridge bridge);
	public delegate void AnalyticBridgeLogDelegate(IAnalyticBridge bridge, ILog log);
	/// <summary>
	/// Upload start and upload success share this shape. Failure has its own delegate so it can
	/// also carry the error text.
	/// </summary>
	public delegate void AnalyticBridgeLogUploadDelegate(IAnalyticBridge bridge, ILog log);
	public delegate void AnalyticBridgeLogUploadFailedDelegate(IAnalyticBridge bridge, ILog log, string error);

	#endregion

	/// <summary>
	/// Analytics bridge.
	/// </summary>
	public interface IAnalyticBridge
	{
		#region === Events ===

		/// <summary>
		/// Occurs when a log event is made.
		/// </summary>
		event AnalyticBridgeLogDelegate LoggedEvent;

		/// <summary>
		/// Occurs when a log is starting to be uploaded.
		/// If no instances of IAnalyticUploadOp are returned from the bridge's UploadOpFactoryFunc function, this will never be called.
		/// </summary>
		event AnalyticBridgeLogUploadDelegate LogUploadStartedEvent;

		/// <summary>
		/// Occurs when a log is successfully upload to the server - called for each log upload, even when more than one log is uploaded.
		/// If no instances of IAnalyticUploadOp are returned from the bridge's UploadOpFactoryFunc function, this will never be called.
		/// </summary>
		event AnalyticBridgeLogUploadDelegate LogUploadedEvent;

		/// <summary>
		/// Occurs when a log fails to upload to the server - each log is logged separately.
		/// If no instances of IAnalyticUploadOp are returned from the bridge's UploadOpFactoryFunc function, this will never be called.
		/// </summary>
		event AnalyticBridgeLogUploadFailedDelegate LogUploadFailedEvent;
		#endregion

		#region === Get/Set Fields ===

		/// <summary>
		/// Gets or sets the upload op factory func.
		/// If == NULL, logs will not be uploaded/sent to the server.
		/// </summary>
		/// <value>The upload op factory func.</value>
		UploadOpFactoryDelegate UploadOpFactoryFunc
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the ID of the bridge.
		/// Used by one or more IAnalyticBridgeManager instances.
		/// </summary>
		/// <value>The identifier.</value>
		string Identifier
		{
			// There is no setter, so a manager that keys bridges by this value can rely on it not
			// changing through this interface.
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is uploading.
		/// </summary>
		/// <value><c>true</c> if this instance is uploading; otherwise, <c>false</c>.</value>
		bool IsUploading
		{
			get;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance sends uploading.
		/// </summary>
		/// <value><c>true</c> if this instance sends uploading; otherwise, <c>false</c>.</value>
		bool UploadingEnabled
		{
			// This flag works apart from UploadOpFactoryFunc. With a null factory nothing is sent,
			// even while this is true.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the concurrent upload cap.
		/// </summary>
		/// <value>The concurrent upload cap.</value>
		int ConcurrentUploadCap
		{
			// This interface sets no range on the cap. What zero or a negative value means is left
			// to the implementation.
			get;
			set;
		}

		#endregion

		#region === Methods ===

		/// <summary>
		/// Log the specified log.
		/// This can later be uploaded to the server (when uploading is enabled) by IAnalyticUploadOp
		/// instances spawned by the bridge's UploadOpFactoryFunc function.
		/// </summary>
		/// <param name="log">Log.</param>
		void Log(ILog log);

		#endregion
	}
}
