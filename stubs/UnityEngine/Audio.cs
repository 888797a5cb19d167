// Stand-in for Unity's AudioSource, AudioClip and AudioListener (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

public class AudioClip : Object {
  public int samples { get; private set; }
  public int channels { get; private set; }
  public int frequency { get; private set; }
  public float length => frequency > 0 ? (float)samples / frequency : 0f;

  public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
    return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
  }
}

public class AudioListener : Behaviour {
  public static float volume { get; set; } = 1f;
}

// Keeps play state only. The play position advances with scaled time (Time.time) times pitch,
// and is brought up to date lazily whenever it is read or the pitch changes; a non-looping
// source stops once the position reaches the clip's length.
public class AudioSource : Behaviour {
  bool playing;
  float position, lastTime;
  float pitchValue = 1f;

  public AudioClip clip { get; set; }
  public float volume { get; set; } = 1f;
  public bool loop { get; set; }
  public bool playOnAwake { get; set; } = true;
  public bool mute { get; set; }
  public float spatialBlend { get; set; }
  public float dopplerLevel { get; set; } = 1f;
  public float minDistance { get; set; } = 1f;
  public float maxDistance { get; set; } = 500f;
  public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
  public int priority { get; set; } = 128;

  public float pitch {
    get => pitchValue;
    set { Advance(); pitchValue = value; }
  }

  void Advance() {
    float now = Time.time;
    if (playing) {
      if (clip == null || !Active) {
        playing = false;
      } else {
        position += (now - lastTime) * pitchValue;
        float len = clip.length;
        if (loop) {
          if (len > 0f) position = Mathf.Repeat(position, len);
        } else if (position >= len || position < 0f) {
          playing = false;
          position = 0f;
        }
      }
    }
    lastTime = now;
  }

  bool Active => enabled && gameObject.activeInHierarchy;

  public bool isPlaying {
    get { Advance(); return playing; }
  }

  public float time {
    get { Advance(); return position; }
    set { Advance(); position = value; }
  }

  public void Play() {
    Advance();
    if (clip == null || !Active) return;
    if (playing || position >= clip.length) position = 0f;
    playing = true;
  }

  public void Stop() {
    Advance();
    playing = false;
    position = 0f;
  }
}
