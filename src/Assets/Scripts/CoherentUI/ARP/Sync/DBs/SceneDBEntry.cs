/*
 * Describes a stored scene that points to its manifest by an ID string instead of holding it.
 */
using System;
using belmevel.Internal;
using Zenvoro.Content;

namespace belmevel.Internal {
	public interface ISceneDBEntry {
		string ID { get; }
		string Name { get; }
        IMajMinBuildInfo Version { get; }

		string ManifestID { get; }

		DateTime? LastModified { get; }
	}
}
