namespace Zenvoro.Content.Cache
{
	/* A group of string values kept under keys, saved together or rolled back */
	public interface IPrefsBridge
	{
		string Group { get; }
		string[] GetAllKeys();
		bool HasValue(string forKey);
		string GetValue(string forKey);
		string GetValue(string forKey, string defaultVal);
		bool RemoveKey(string key);
		void SetValue(string forKey, string val);
		void Save();
		void Rollback();
	}
}
