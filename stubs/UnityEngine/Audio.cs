// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, AudioMixer), AssetBundle and WWW: silent playback timed
// in unscaled time from the clips' WAV headers; bundles are folders (or zip files once downloaded); WWW does a real GET.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        // A clip's length is its data size over its byte rate, both read from the WAV header (the file may hold no samples).
        internal static AudioClip FromWav(string name, byte[] wav)
        {
            int byteRate = 0, dataSize = 0;
            for (int at = 12; at + 8 <= wav.Length; at += 8 + BitConverter.ToInt32(wav, at + 4))
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, at, 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(wav, at + 16);
                if (id == "data") { dataSize = BitConverter.ToInt32(wav, at + 4); break; }
            }
            return new AudioClip { name = name, length = byteRate > 0 ? (float)dataSize / byteRate : 0 };
        }

        public bool UnloadAudioData() => true;
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;
        public AudioMixerGroup outputAudioMixerGroup;
        bool playing;
        float end;

        // Audio runs in real time (a paused game, timeScale 0, does not hold it); a delayed play counts as playing.
        public bool isPlaying => playing && enabled && clip != null && (loop || Time.unscaledTime < end);

        public void Play() => PlayDelayed(0);

        public void PlayDelayed(float delay)
        {
            playing = enabled && clip != null;
            if (!playing) return;
            end = Time.unscaledTime + delay + clip.length / Mathf.Abs(pitch);
            Say(clip);
        }

        public void PlayOneShot(AudioClip oneShot) { if (enabled && oneShot != null) Say(oneShot); }

        public void Stop() => playing = false;

        void Say(AudioClip played) =>
            Engine.Log("[sound] " + (outputAudioMixerGroup != null ? outputAudioMixerGroup.name : "") + " " + played.name + (loop && played == clip ? " (loop)" : ""));
    }

    public class AssetBundle : Object
    {
        Dictionary<string, byte[]> assets;

        // A bundle is a folder holding its assets at their asset paths, or the same as a zip file (a downloaded bundle).
        public static AssetBundle LoadFromFile(string path)
        {
            if (Directory.Exists(path))
                return new AssetBundle { name = Path.GetFileName(path), assets = Directory.GetFiles(path, "*", SearchOption.AllDirectories)
                    .ToDictionary(f => Path.GetRelativePath(path, f).Replace('\\', '/').ToLowerInvariant(), File.ReadAllBytes) };
            if (File.Exists(path)) return FromZip(Path.GetFileName(path), File.ReadAllBytes(path));
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }

        internal static AssetBundle FromZip(string name, byte[] zip)
        {
            try
            {
                using (var archive = new ZipArchive(new MemoryStream(zip)))
                    return new AssetBundle { name = name, assets = archive.Entries.Where(e => e.Name != "").ToDictionary(e => e.FullName.ToLowerInvariant(), e =>
                    {
                        var bytes = new MemoryStream();
                        using (var s = e.Open()) s.CopyTo(bytes);
                        return bytes.ToArray();
                    }) };
            }
            catch (InvalidDataException) { Debug.LogError("Failed to decompress data for the AssetBundle '" + name + "'."); return null; }
        }

        // Asset names are asset paths, matched without regard to case as Unity does.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (assets == null || !assets.TryGetValue(name.ToLowerInvariant(), out byte[] bytes)) return null;
            string shortName = Path.GetFileNameWithoutExtension(name);
            if (typeof(T) == typeof(AudioClip)) return AudioClip.FromWav(shortName, bytes) as T;
            if (typeof(T) == typeof(TextAsset)) return new TextAsset(System.Text.Encoding.UTF8.GetString(bytes)) { name = shortName } as T;
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects) => assets = null;
    }

    // A GET of a file: or http(s): URL, done in the background; a coroutine waits on it.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<byte[]> request;
        string failure;

        public WWW(string url)
        {
            var uri = new Uri(url);
            request = uri.IsFile ? Task.Run(() => File.ReadAllBytes(uri.LocalPath)) : Task.Run(async () =>
            {
                using (var response = await client.GetAsync(uri))
                {
                    if (!response.IsSuccessStatusCode) { failure = (int)response.StatusCode + " " + response.ReasonPhrase; return null; }
                    return await response.Content.ReadAsByteArrayAsync();
                }
            });
        }

        public bool isDone => request.IsCompleted;
        public float progress => isDone ? 1 : 0;
        public override bool keepWaiting => !isDone;
        public string error => !isDone ? null : request.IsFaulted ? request.Exception.InnerException.Message : failure;
        public byte[] bytes => isDone && error == null ? request.Result : new byte[0];
        public AssetBundle assetBundle => isDone && error == null ? AssetBundle.FromZip("WWW", bytes) : null;
        public void Dispose() { } // no native buffer here to free
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    // A mixer from its settings file: its group paths ("Master/Music") and its exposed parameters, each starting at 0 dB.
    public class AudioMixer : Object
    {
        public string[] groups;
        public string[] exposedParameters;
        AudioMixerGroup[] made;
        Dictionary<string, float> values;

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            made ??= groups.Select(g => new AudioMixerGroup { name = g.Substring(g.LastIndexOf('/') + 1) }).ToArray();
            return made.Where((g, i) => groups[i].Contains(subPath)).ToArray();
        }

        Dictionary<string, float> Values => values ??= exposedParameters.ToDictionary(p => p, p => 0f);

        public bool SetFloat(string name, float value)
        {
            if (!Values.ContainsKey(name)) return false;
            Values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => Values.TryGetValue(name, out value);
    }
}
