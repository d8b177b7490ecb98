// Stand-in for the SWorker social-sharing plugin: not the plugin. There is no share sheet: every call is recorded
// as (service, message) and answered through onResult at the next frame with Answer, the user's answer, which the
// host or a test sets.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SWorker
{
	public enum SocialWorkerResult { Success = 0, NotAvailable, Error, Cancel }

	public static class SocialWorker
	{
		public static SocialWorkerResult Answer = SocialWorkerResult.Success;
		public static readonly List<(string service, string message)> Posts = new List<(string, string)>();

		public static void PostTwitter(string message, string url, string imagePath, Action<SocialWorkerResult> onResult = null)
		{
			Post("twitter", message, onResult);
		}

		public static void PostFacebook(string imagePath, Action<SocialWorkerResult> onResult = null)
		{
			Post("facebook", null, onResult);
		}

		public static void PostLine(string message, string imagePath, Action<SocialWorkerResult> onResult = null)
		{
			Post("line", message, onResult);
		}

		public static void PostInstagram(string imagePath, Action<SocialWorkerResult> onResult = null)
		{
			Post("instagram", null, onResult);
		}

		public static void CreateChooser(string message, string imagePath, Action<SocialWorkerResult> onResult = null)
		{
			Post("chooser", message, onResult);
		}

		public static void CreateMail(string[] to, string[] cc, string[] bcc, string subject, string message, string imagePath, bool isHTML, Action<SocialWorkerResult> onResult = null)
		{
			Post("mail", message, onResult);
		}

		static void Post(string service, string message, Action<SocialWorkerResult> onResult)
		{
			Posts.Add((service, message));
			SocialWorkerResult answer = Answer;
			EngineHost.Later(() =>
			{
				if (onResult != null)
				{
					onResult(answer);
				}
			});
		}
	}
}
