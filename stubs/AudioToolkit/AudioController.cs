// Stands in for the Audio Toolkit plug-in's AudioController: plays sounds and music by audio id.
// There is no sound device: a played sound is an AudioObject that lasts as long as its clip
// (Resources/<id> when such a clip exists, else nothing to play, so it ends at once); music plays
// until it is stopped or other music starts. The music playlist is empty here.
using System.Collections.Generic;
using UnityEngine;

public static class AudioController
{
    private static readonly List<AudioObject> playing = new List<AudioObject>();
    private static AudioObject music;

    public static AudioObject Play(string audioID)
    {
        AudioClip clip = Resources.Load<AudioClip>(audioID);
        AudioObject audio = new AudioObject(audioID, clip != null ? clip.length : 0f, false);
        playing.RemoveAll(a => !a.IsPlaying);
        playing.Add(audio);
        return audio;
    }

    public static AudioObject PlayMusic(string audioID)
    {
        StopMusic();
        music = new AudioObject(audioID, 0f, true);
        playing.Add(music);
        return music;
    }

    /// <summary>Plays the configured music playlist; it has no entries here, so the music stops.</summary>
    public static AudioObject PlayMusicPlaylist()
    {
        StopMusic();
        return null;
    }

    public static bool IsPlaying(string audioID)
    {
        playing.RemoveAll(a => !a.IsPlaying);
        return playing.Exists(a => a.audioID == audioID);
    }

    public static void Stop(string audioID)
    {
        foreach (AudioObject audio in playing)
        {
            if (audio.audioID == audioID)
            {
                audio.Stop();
            }
        }
        playing.RemoveAll(a => !a.IsPlaying);
    }

    private static void StopMusic()
    {
        if (music != null)
        {
            music.Stop();
            music = null;
        }
    }
}
