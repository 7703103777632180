// Stand-in for AVPro Video's MediaPlayer (RenderHeads.Media.AVProVideo): no video output here; it checks the file exists
// under StreamingAssets and logs what it plays.
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation { RelativeToStreamingAssetsFolder }
        public bool m_Loop;
        string path;

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
        {
            this.path = null;
            if (!File.Exists(Path.Combine(Application.streamingAssetsPath, path)))
            {
                Engine.Log("[AVProVideo] file not found: " + path);
                return false;
            }
            this.path = path;
            if (autoPlay) Play();
            return true;
        }

        public void Play()
        {
            if (path != null) Engine.Log("[AVProVideo] playing " + path + (m_Loop ? " (loop)" : ""));
        }
    }
}
