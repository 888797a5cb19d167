// Stand-in for Unity's ParticleSystem (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

// Play state only, no particles. A non-looping system stops by itself once duration plus
// startLifetime seconds of scaled time have run while playing (its last particles have died).
public class ParticleSystem : Component {
  bool playing, paused;
  float elapsed, lastTime;
  float duration = 5f, lifetime = 5f, speed = 5f, size = 1f;
  bool looping = true;
  Color colour = Color.white;

  public struct MinMaxCurve {
    public float constant;
    public MinMaxCurve(float constant) { this.constant = constant; }
    public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
  }

  public struct MinMaxGradient {
    public Color color;
    public MinMaxGradient(Color color) { this.color = color; }
    public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
  }

  public struct MainModule {
    readonly ParticleSystem ps;
    internal MainModule(ParticleSystem ps) { this.ps = ps; }
    public float duration { get => ps.duration; set { ps.Advance(); ps.duration = value; } }
    public bool loop { get => ps.looping; set { ps.Advance(); ps.looping = value; } }
    public MinMaxCurve startLifetime { get => ps.lifetime; set { ps.Advance(); ps.lifetime = value.constant; } }
    public MinMaxCurve startSpeed { get => ps.speed; set => ps.speed = value.constant; }
    public MinMaxCurve startSize { get => ps.size; set => ps.size = value.constant; }
    public MinMaxGradient startColor { get => ps.colour; set => ps.colour = value.color; }
  }

  public MainModule main => new MainModule(this);

  void Advance() {
    float now = Time.time;
    if (playing && !paused) {
      elapsed += now - lastTime;
      if (!looping && elapsed >= duration + lifetime) {
        playing = false;
        elapsed = 0f;
      }
    }
    lastTime = now;
  }

  public bool isPlaying { get { Advance(); return playing && !paused; } }

  ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

  public void Play(bool withChildren = true) {
    foreach (ParticleSystem ps in Systems(withChildren)) {
      ps.Advance();
      ps.playing = true;
      ps.paused = false;
    }
  }

  public void Pause(bool withChildren = true) {
    foreach (ParticleSystem ps in Systems(withChildren)) {
      ps.Advance();
      ps.paused = ps.playing;
    }
  }

  public void Clear(bool withChildren = true) {
    foreach (ParticleSystem ps in Systems(withChildren)) ps.Advance();
  }
}
