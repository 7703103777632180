/*
 * Drives the CuriousSound singleton through its public API in an empty Harness world. Results are
 * checked through the engine's "[sound]" output lines, logged messages, and AudioSource and mixer
 * state. Each test gets a fresh instance from Sound() and loads the SFX, VO or music sets it
 * needs. It then advances simulated time with Engine.Run or Engine.Step so that fades, VO lengths
 * and chain delays play out. Clearing Engine.Lines before a step limits the later line checks to
 * output written after it. The last test serves a rebuilt VO bundle from a local HTTP listener to
 * exercise download, saving and fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public class SoundTests
{
    /// <summary>
    /// VO set shared by the playback tests; its clip "3.1" is expected to last between 1.5 and 4
    /// seconds.
    /// </summary>
    const CuriousSoundVO LevelSelectVO = CuriousSoundVO.Tutorials__LevelSelect;

    // CuriousSound set up from the real settings, mixer and bundles in an empty world.
    static CuriousSound Sound()
    {
        Harness.Empty();
        return CuriousSound.instance;
    }

    /// <summary>
    /// The music tests read the first AudioSource on the sound object as the music channel, through
    /// its volume and isPlaying.
    /// </summary>
    static AudioSource Music(CuriousSound s) => s.GetComponents<AudioSource>()[0];

    [Fact]
    public void LoadedSetsPlayAndUnloadedSetsSaySo()
    {
        var s = Sound();
        // Before LoadSFXSet, playing from the set only logs that it is not loaded and writes no
        // sound line.
        s.PlaySound("level-select", CuriousSoundSFX.LevelSelect);
        Assert.True(Harness.Logged("SFX Set Not Loaded: LevelSelect"));
        s.LoadSFXSet(CuriousSoundSFX.LevelSelect);
        s.LoadSFXSet(CuriousSoundSFX.All);
        s.PlaySound("level-select", CuriousSoundSFX.LevelSelect);
        // BackButton is named without a set and plays once All is loaded.
        s.PlaySound("BackButton");
        // Only the played sounds reach the engine, so exactly these two lines appear, in call
        // order.
        Assert.Equal(new[] { "[sound] SFX level-select", "[sound] SFX BackButton" }, Engine.Lines.Where(l => l.StartsWith("[sound]")));
        s.UnloadSFXSet(CuriousSoundSFX.LevelSelect);
        // Cleared so the check below sees only lines written after the unload.
        Engine.Lines.Clear();
        s.PlaySound("level-select", CuriousSoundSFX.LevelSelect);
        Assert.True(Harness.Logged("SFX Set Not Loaded: LevelSelect"));
        Assert.False(Harness.Logged("[sound]"));
    }

    [Fact]
    public void VOCompletesAfterItsLengthAndChainsPlayInOrder()
    {
        var s = Sound();
        s.LoadVOSet(LevelSelectVO);
        float length = s.GetVOTime("3.1", LevelSelectVO);
        Assert.InRange(length, 1.5f, 4f);

        var completed = new List<string>();
        bool resumed = false;
        // Local coroutine, run on the sound object, that records when the wait for VO completion
        // returns.
        IEnumerator Waiter() { yield return s.WaitForCuriousSoundVOComplete(); resumed = true; }
        s.StartCoroutine(Waiter());
        s.OnVOComplete += completed.Add;
        s.PlayVO("3.1", LevelSelectVO).SetID("clocksworth_continue");
        // Stopping 0.05 s short of the clip length shows the VO still playing and no completion
        // yet; the next 0.1 s crosses its end.
        Engine.Run(length - 0.05f);
        Assert.True(s.IsVOPlaying("3.1", LevelSelectVO));
        Assert.Empty(completed);
        Engine.Run(0.1f);
        // The completion event carries the ID given by SetID, not the clip key.
        Assert.Equal(new[] { "clocksworth_continue" }, completed);
        Assert.True(resumed);

        var chained = new List<string>();
        s.OnVOChainComplete += chained.Add;
        Engine.Lines.Clear();
        string[] keys = { "0.7", "0.8", "0.9" };
        float chain = s.GetVOChainTime(keys, LevelSelectVO);
        s.PlayVOChain(keys, LevelSelectVO, 1, 0.5f);
        // This stops 0.1 s before the chain length plus 1.5 s of delays, so the last clip is still
        // playing; the 0.2 s after passes its end.
        Engine.Run(chain + 1.4f); // three delays of 0.5 s
        Assert.True(s.IsVOPlaying("0.9", LevelSelectVO));
        Engine.Run(0.2f);
        Assert.Equal(new[] { "[sound] VO 0.7", "[sound] VO 0.8", "[sound] VO 0.9" }, Engine.Lines.Where(l => l.StartsWith("[sound]")));
        // The chain event fires once, with the final key.
        Assert.Equal(new[] { "0.9" }, chained);
        // The chained clips add nothing to the OnVOComplete list, which keeps its single earlier
        // entry.
        Assert.Single(completed);
    }

    [Fact]
    public void MusicCrossFadesInOnceAndFadesOut()
    {
        var s = Sound();
        s.LoadMusicSet(CuriousSoundMusic.All);
        s.PlayMusicCrossFade("menu-bg-loop", 1, 2, 2); // the silent channel fades out for half a second first
        Engine.Run(0.5f);
        Assert.False(s.IsMusicPlaying("menu-bg-loop"));
        // At 0.75 s the fade-in is about halfway, with volume near 0.5; by 1.05 s it is at full.
        Engine.Run(0.25f);
        Assert.True(s.IsMusicPlaying("menu-bg-loop"));
        Assert.InRange(Music(s).volume, 0.4f, 0.6f);
        Engine.Run(0.3f);
        Assert.Equal(1f, Music(s).volume);

        // Cross-fading to the track already playing only logs a message and leaves the volume
        // untouched.
        s.PlayMusicCrossFade("menu-bg-loop");
        Assert.True(Harness.Logged("No Crossfade. Already playing music: All/menu-bg-loop"));
        Assert.Equal(1f, Music(s).volume);

        // Stopped or faded out, the same track cross-fades in again.
        s.StopMusic();
        s.PlayMusicCrossFade("menu-bg-loop", 1, 2, 2);
        Engine.Run(1.1f);
        Assert.True(s.IsMusicPlaying("menu-bg-loop"));
        // Fade out partway, then cross-fade the same track back in; 0.6 s later it is at full
        // volume again.
        s.PlayMusicFadeOut(2);
        Engine.Run(0.6f);
        s.PlayMusicCrossFade("menu-bg-loop", 1, 2, 2);
        Engine.Run(0.6f);
        Assert.Equal(1f, Music(s).volume);

        // An empty name cross-fades to no track: the current music fades down, about halfway after
        // 0.25 s, and ends stopped at volume 0.
        s.PlayMusicCrossFade(string.Empty, 1, 2, 2);
        Engine.Run(0.25f);
        Assert.InRange(Music(s).volume, 0.4f, 0.6f);
        Engine.Run(60f); // past the clip's length: it loops until the fade stops it
        Assert.False(Music(s).isPlaying);
        Assert.Equal(0f, Music(s).volume);
    }

    [Fact]
    public void LoopingVolumesAndChannelVolumes()
    {
        var s = Sound();
        s.LoadSFXSet(CuriousSoundSFX.Draw);
        // The level set right after starting the loop is still read back after 5 s of running.
        s.PlaySoundLooping("free-draw-draw", CuriousSoundSFX.Draw, 0f, 0f, 1f);
        s.SetSoundLoopingVolume("free-draw-draw", CuriousSoundSFX.Draw, 0.7f);
        Engine.Run(5f);
        Assert.True(s.IsSoundLoopPlaying("free-draw-draw", CuriousSoundSFX.Draw));
        Assert.Equal(0.7f, s.GetSoundLoopingVolume("free-draw-draw", CuriousSoundSFX.Draw));
        // Muting SFX makes the loop read as not playing; turning master mute off makes it read as
        // playing again.
        s.SetMuteSFX(true);
        Assert.False(s.IsSoundLoopPlaying("free-draw-draw", CuriousSoundSFX.Draw));
        s.SetMuteMaster(false);
        Assert.True(s.IsSoundLoopPlaying("free-draw-draw", CuriousSoundSFX.Draw));
        s.StopSoundLooping("free-draw-draw", CuriousSoundSFX.Draw);
        Assert.False(s.IsSoundLoopPlaying("free-draw-draw", CuriousSoundSFX.Draw));
        // After the stop the loop reads as not playing with volume 0, and the not-looping message
        // has been logged.
        Assert.Equal(0f, s.GetSoundLoopingVolume("free-draw-draw", CuriousSoundSFX.Draw));
        Assert.True(Harness.Logged("SFX Not Looping: free-draw-draw"));

        s.SetMusicChannelVolume(0.5f);
        s.SetVOChannelVolume(0.25f);
        Assert.Equal(0.5f, s.GetMusicChannelVolume(), 4);
        Assert.Equal(0.25f, s.GetVOChannelVolume(), 4);
        // The SFX channel was never set and stays at 1.
        Assert.Equal(1f, s.GetSFXChannelVolume(), 4);
        var mixer = (UnityEngine.Audio.AudioMixer)Resources.Load("Mixers/CuriousSoundMixer");
        mixer.GetFloat("musicVolume", out float db);
        // The mixer holds decibels as 40 * log10 of the channel volume: 0.5 gives about -12.04 dB,
        // checked to three places.
        Assert.Equal(40 * Math.Log10(0.5), db, 3);

        // A muted VO channel plays nothing, and the VO is over at once.
        s.LoadVOSet(CuriousSoundVO.All);
        var completed = new List<string>();
        s.OnVOComplete += completed.Add;
        // With VO muted, PlayVO writes no sound line, and completion has fired after a single
        // step.
        s.SetMuteVO(true);
        Engine.Lines.Clear();
        s.PlayVO("0.1");
        Engine.Step();
        Assert.Equal(new[] { "0.1" }, completed);
        Assert.False(Harness.Logged("[sound]"));
    }

    [Fact]
    public void LocalizedBundleIsDownloadedSavedAndFallsBackWhenTheFetchFails()
    {
        var s = Sound();
        s.LoadVOSet(CuriousSoundVO.All);
        float shipped = s.GetVOTime("0.1", CuriousSoundVO.All);
        // The language code is used both in the rewritten entry paths and in the one bundle path
        // the server accepts.
        string lang = CuriousLocalization.GetLanguage(true);
        var settings = (CuriousSound_Settings)Resources.Load("CuriousSoundSettings");

        // The server's bundle: the shipped VO bundle moved to the language, with a 1.25 s "0.1".
        string shippedDir = Path.Combine(Application.streamingAssetsPath, "AssetBundles/1/Android/en_vo");
        // Zips every file of the shipped VO bundle, replacing "/en/" with the language in entry
        // paths. It patches four bytes at offset 40 of All/0.1.wav with the int 10000, which the
        // test later reads back as a 1.25 s clip.
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (var file in Directory.GetFiles(shippedDir, "*", SearchOption.AllDirectories))
            {
                string entry = Path.GetRelativePath(shippedDir, file).Replace("/en/", "/" + lang + "/");
                byte[] bytes = File.ReadAllBytes(file);
                if (entry.EndsWith("All/0.1.wav")) BitConverter.GetBytes(10000).CopyTo(bytes, 40);
                using (var e = archive.CreateEntry(entry).Open()) e.Write(bytes);
            }
        byte[] served = zip.ToArray();

        // Binding a TcpListener to port 0 picks a free loopback port; it is released at once so
        // HttpListener can take it.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
        port.Stop();
        var server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        bool fail = false;
        // Answers 200 with the zip only for the exact language bundle path and only while fail is
        // false; every other request gets 404. The loop ends when server.Close makes GetContext
        // throw.
        var thread = new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var c = server.GetContext();
                    c.Response.StatusCode = !fail && c.Request.Url.AbsolutePath == "/sound/AssetBundles/1/Android/" + lang + "_vo" ? 200 : 404;
                    if (c.Response.StatusCode == 200) c.Response.OutputStream.Write(served);
                    c.Response.Close();
                }
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
        });
        thread.Start();

        // Starts the download coroutine and steps the engine up to 5000 times, sleeping 2 ms each
        // so the server thread can answer. Returns the reported result, or null if none arrived.
        bool? Download()
        {
            bool? ok = null;
            s.OnAssetBundleComplete += r => ok = r;
            s.StartCoroutine(s.DownloadAssetBundle());
            for (int i = 0; i < 5000 && ok == null; i++) { Engine.Step(); Thread.Sleep(2); }
            return ok;
        }

        try
        {
            settings.UseLocalizedVO = true;
            settings.DownloadURL = url + "sound";
            // The download succeeds, is saved under persistentDataPath and replaces the loaded VO,
            // so "0.1" now reports the patched length.
            Assert.True(Download());
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "AssetBundles/1/Android", lang + "_vo")));
            Assert.Equal(1.25f, s.GetVOTime("0.1", CuriousSoundVO.All));

            // Another device (fresh data) whose fetch fails keeps the shipped VO.
            s = Sound();
            s.LoadVOSet(CuriousSoundVO.All);
            // After the fresh setup the settings asset is loaded and configured again before the
            // second download.
            settings = (CuriousSound_Settings)Resources.Load("CuriousSoundSettings");
            settings.UseLocalizedVO = true;
            settings.DownloadURL = url + "sound";
            fail = true;
            // With fail set the server answers 404 and the download reports false; the shipped
            // clip length and its playback stay in place.
            Assert.False(Download());
            Assert.Equal(shipped, s.GetVOTime("0.1", CuriousSoundVO.All));
            s.PlayVO("0.1");
            Assert.True(s.IsVOPlaying("0.1"));
        }
        finally
        {
            // Closing the listener also ends the server thread through its caught exceptions.
            server.Close();
        }
    }
}
