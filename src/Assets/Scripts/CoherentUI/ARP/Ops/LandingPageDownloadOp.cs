/*
 * Declares three simple ops. The first downloads a page and reports whether it was skipped. The
 * second refreshes the landing pages and reports page info, analytics configs, clear flags and
 * whether a download is required. The third requests text from a URL.
 */
using Zenvoro.Content.ARP;
using eldalio.Operations;

namespace belmevel.Internal {
	public interface IBelmevelPageDLOp : ISimpleOp {
		bool Skipped { get; }
	}
	
	public interface ILandingPageRefreshOp : ISimpleOp {
		bool PageJSONRequestSucceeded { get; }

		AnalyticsConfig[] BelmevelAnalyticConfigs { get; }
		AnalyticsConfig[] ClientAnalyticConfigs { get; }

		BelmevelPageCacheInfo LandingPageCacheInfo { get; }
		BelmevelPageCacheInfo PrelandingPageCacheInfo { get; }
        bool ShouldClearCustomLandingPage { get; }
        bool ShouldClearCustomPrelandingPage { get; }

		bool DownloadRequired { get; }
	}
	
	public interface ITextRequestOp : ISimpleOp {
		string URL { get; }
		string ResponseText { get; }
	}
}
