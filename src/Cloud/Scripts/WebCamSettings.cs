/*
 * Plain serializable holder for a requested camera device name, resolution and frame rate.
 */
using System;

namespace belmevel
{
    [Serializable]
	public class WebCamSettings
	{
		public string WebCamToUse = string.Empty;
		public int DesiredWebCamWidth;
		public int DesiredWebCamHeight;
		public int DesiredWebCamFramerate;	
	}
}
