/*
 * Declares a sharing contract that takes a message alone, or a message with a URL, an image path
 * or both.
 */
using UnityEngine;
using Brilarex.Bridges;

namespace Brilarex.Utils {
    public interface ISharer {
        void Share(string msg);
        void Share(string msg, string url, string photoPath);
        void ShareUrl(string msg, string url);
        void ShareImage(string msg, string photoPath);
    }
}
