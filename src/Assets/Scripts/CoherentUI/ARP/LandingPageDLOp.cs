/*
 * Declares an operation that downloads the pre-landing and landing pages. Each page gets its own
 * started, failed and completed events and exposes its own cache info. The page info holds an ID,
 * a version string, a zip URL, and an optional time and size. As an ICompletionChecker the
 * operation also reports a done flag, progress and errors.
 */
using System;
using Brilarex.Bridges;
using Zenvoro.Content;
using eldalio.Operations;

namespace belmevel.Internal {
	public interface IBelmevelPageCacheInfo {
		string ID { get; }
		/// <summary>
		/// Version is a plain string here, unlike the IMajMinBuildInfo used by the other cache-info
		/// types.
		/// </summary>
		string Version { get; }
		string ZipUrl { get; }

		DateTime? LastModifiedTime { get; }
		int? Size { get; }
	}

	/// <summary>
	/// Completion carries a skipped flag alongside the page info, and failure carries an error
	/// string.
	/// </summary>
	public delegate void PageDownloadCompletedDelegate(IBelmevelPageCacheInfo cacheInfo, bool skipped);
	public delegate void PageDownloadFailedDelegate(IBelmevelPageCacheInfo cacheInfo, string error);
	public delegate void PageDownloadStartedDelegate(IBelmevelPageCacheInfo cacheInfo);

	public interface ILandingPageDLOp : ICompletionChecker {
		event PageDownloadStartedDelegate PreLandingPageDownloadStartedEvent;
		event PageDownloadFailedDelegate PreLandingPageDownloadFailedEvent;
		event PageDownloadCompletedDelegate PreLandingPageDownloadCompletedEvent;

		event PageDownloadStartedDelegate LandingPageDownloadStartedEvent;
		event PageDownloadFailedDelegate LandingPageDownloadFailedEvent;
		event PageDownloadCompletedDelegate LandingPageDownloadCompletedEvent;

		BelmevelPageBridge PageBridge { get; }

		IBelmevelPageCacheInfo PreLandingCacheInfo { get; }
		IBelmevelPageCacheInfo LandingCacheInfo { get; }
	}
}
