// Stand-in for the ZenvoroSaveToCameraRoll native plugin: it adds the image at a path to the device's camera roll
// (a folder, setting ZENVORO_CAMERA_ROLL_PATH) and answers the game object at gameObjectPath through SendMessage
// with an empty string on success or the error, as the plugin does through UnitySendMessage.
using System;
using System.IO;
using UnityEngine;

public static class ZenvoroSaveToCameraRoll
{
	public static string CameraRollPath = Engine.Setting("ZENVORO_CAMERA_ROLL_PATH", Path.Combine(Path.GetTempPath(), "zenvoro", "cameraroll"));

	public static void SaveToCameraRoll(string path, string gameObjectPath, string callbackMethod)
	{
		string error = string.Empty;
		try
		{
			byte[] data = File.ReadAllBytes(path);
			if (!new Texture2D(2, 2).LoadImage(data)) throw new Exception("Not an image: " + path);
			Directory.CreateDirectory(CameraRollPath);
			string name = string.Format("IMG_{0:D4}{1}", Directory.GetFiles(CameraRollPath).Length + 1, Path.GetExtension(path));
			File.WriteAllBytes(Path.Combine(CameraRollPath, name), data);
		}
		catch (Exception e)
		{
			error = e.Message;
		}
		GameObject receiver = GameObject.Find(gameObjectPath);
		if (receiver != null) receiver.SendMessage(callbackMethod, error);
	}
}
