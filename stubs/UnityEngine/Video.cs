// Stand-in for the Unity engine's video player (UnityEngine.Video): not the engine, just enough for the scripts to
// run. Nothing is decoded: Prepare reads the url's bytes; an image gives its size, other bytes a 640x360 picture.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Video
{
	public enum VideoRenderMode { RenderTexture }
	public enum VideoAudioOutputMode { Direct }
	public enum VideoAspectRatio { NoScaling }

	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);

		public event EventHandler prepareCompleted;
		public event ErrorEventHandler errorReceived;

		public string url;
		public VideoRenderMode renderMode;
		public RenderTexture targetTexture;
		public VideoAudioOutputMode audioOutputMode;
		public bool isLooping;
		public VideoAspectRatio aspectRatio;
		public Texture texture { get; private set; }
		public bool isPrepared { get; private set; }
		public bool isPlaying { get; private set; }
		readonly Dictionary<ushort, bool> _mute = new Dictionary<ushort, bool>();
		bool _playWhenPrepared;

		public void SetDirectAudioMute(ushort trackIndex, bool mute) { _mute[trackIndex] = mute; }

		// The bytes are read on a background task; the result is handed over at the next frame.
		public void Prepare()
		{
			var read = Task.Run(() => Net.Read(url, CancellationToken.None));
			Net.When(read, () =>
			{
				if (read.IsFaulted)
				{
					_playWhenPrepared = false;
					errorReceived?.Invoke(this, read.Exception.GetBaseException().Message);
					return;
				}
				var t = new Texture2D(640, 360);
				t.LoadImage(read.Result);
				texture = t;
				isPrepared = true;
				isPlaying = _playWhenPrepared;
				prepareCompleted?.Invoke(this);
			});
		}

		public void Play()
		{
			if (isPrepared) isPlaying = true;
			else
			{
				_playWhenPrepared = true;
				Prepare();
			}
		}

		public void Stop()
		{
			isPlaying = isPrepared = _playWhenPrepared = false;
		}
	}
}
