/*
 * Plays an aircraft's engine, landing-gear, tire-skid and ground-roll sounds and shapes them each
 * frame from AircraftPhysics state. ExplicitInit creates the audio sources through
 * Useful.AddSoundEffect, Awake starts the engine loops, and OnDestroy removes every source that
 * was created. Update first refreshes the Doppler state, then sets pitch and volume on up to two
 * engine sources from the active-engine ratio and thrust acceleration, then scales the ground-roll
 * loop by forward speed. ToggleGroundRollSound and Update share the fadeGroundRollSound flag, and
 * EnableDisableDoppler and UpdateDoppler share the dopplerEnabled counter.
 */
using UnityEngine;

public class AircraftSounds : ExplicitInitBehaviour
{
  private const float DopplerLevelEngines = 0.5f; // range: [0, 5]
  private const float DopplerMaxDist = 1500f;

  [Range(0f, 1f)]
  public float EngineVolume = 0.5f;
  public float EngineVolumeMinDist = 30f;
  public float EngineVolumeMaxDist = 1000f;
  public float EngineMinThrottlePitch = 0.5f;
  public float EngineMaxThrottlePitch = 1f;
  public float EngineIdleVolumeFraction = 0.2f;
  public AudioClip EngineClip;
  [Range(0f, 1f)]
  public float EngineVolume2 = 0.5f;
  public float EngineVolumeMinDist2 = 30f;
  public float EngineVolumeMaxDist2 = 1000f;
  public float EngineMinThrottlePitch2 = 0.5f;
  public float EngineMaxThrottlePitch2 = 1f;
  public float EngineIdleVolumeFraction2 = 0.5f;
  [Space(6f)]
  public AudioClip EngineClip2;
  [Range(0f, 1f)]
  public float GearVolume = 0.5f;
  [Space(6f)]
  public AudioClip GearClip;
  [Range(0f, 1f)]
  public float TireSkidVolume = 0.5f;
  public float TireSkidPitch = 1f;
  [Space(6f)]
  public AudioClip TireSkidClip;
  [Range(0f, 1f)]
  public float GroundRollVolume = 0.5f;
  [Space(6f)]
  public AudioClip GroundRollClip;
  [Space(6f)]
  public float GeneralVolumeMinDist = 30f;
  public float GeneralVolumeMaxDist = 100f;

  private AircraftPhysics aircraft;
  private AudioSource engineSoundSource;
  private AudioSource engineSoundSource2;
  private AudioSource gearSoundSource;
  private AudioSource groundRollSoundSource;
  private bool fadeGroundRollSound;
  // int: 0 = disabled, 1 = enabled + distance > enable distance, 2 = enabled + distance < enable distance
  // 3+: decrement
  private int dopplerEnabled;
  /// <summary>
  /// Squared distances, so UpdateDoppler can compare them with sqrMagnitude without taking a square
  /// root; the enable threshold is the smaller one.
  /// </summary>
  private float dopplerEnableDistSq;
  private float dopplerDisableDistSq;

  public override void ExplicitInit()
  {
    // Awake calls ExplicitInit as well, and this flag makes a second call do nothing, so sources
    // are never added twice.
    if (initialized) {
      return;
    }

    aircraft = GetComponent<AircraftPhysics>();
    engineSoundSource = Useful.AddSoundEffect(
        gameObject, EngineClip, true, 0f, 1f, false, -99f,
        0f, EngineVolumeMinDist, EngineVolumeMaxDist);
    // The second engine source exists only when a clip is assigned, and every later use
    // null-checks engineSoundSource2.
    if (EngineClip2) {
      engineSoundSource2 = Useful.AddSoundEffect(
          gameObject, EngineClip2, true, 0f, 1f, false, -99f,
          0f, EngineVolumeMinDist2, EngineVolumeMaxDist2);
    }
    gearSoundSource = Useful.AddSoundEffect(
        gameObject, GearClip, false, GearVolume, 1f, false, -99f,
        0f, GeneralVolumeMinDist, GeneralVolumeMaxDist);
    groundRollSoundSource = Useful.AddSoundEffect(
        gameObject, GroundRollClip, true, 0f, 1f, false, -99f,
        0f, GeneralVolumeMinDist, GeneralVolumeMaxDist);
    // With the default max distances of 1000 this gives 1000, so Doppler turns on inside about 707
    // m (squared 500000) and off beyond about 775 m (squared 600000). The gap keeps it from
    // toggling every frame near a single threshold.
    float dopplerMaxDist = Mathf.Min(DopplerMaxDist, Mathf.Max(EngineVolumeMaxDist, EngineVolumeMaxDist2));
    dopplerEnableDistSq = dopplerMaxDist * dopplerMaxDist * 0.5f;
    dopplerDisableDistSq = dopplerMaxDist * dopplerMaxDist * 0.6f;

    initialized = true;
  }

  private void Awake()
  {
    ExplicitInit();
    engineSoundSource.Play();
    if (engineSoundSource2 != null) {
      engineSoundSource2.Play();
    }
  }

  private void OnDestroy()
  {
    Useful.RemoveSoundSource(engineSoundSource);
    if (engineSoundSource2 != null) {
      Useful.RemoveSoundSource(engineSoundSource2);
    }
    Useful.RemoveSoundSource(gearSoundSource);
    Useful.RemoveSoundSource(groundRollSoundSource);
  }

  private void Update()
  {
    UpdateDoppler();

    float enginesOnFrac = aircraft.GetEnginesActiveRatio(true);
    float enginesOn = Mathf.Clamp01(enginesOnFrac);
    // Scales engine volume with the active-engine fraction: all engines off gives 0.5, half of
    // them on gives 0.75, and all on gives 1.
    float dopplerVolumeFactor = Mathf.Lerp(1f - DopplerLevelEngines, 1f, enginesOn);
    // Idle RPM is read only when no engine is active; it drives the second sound in the zero-ratio
    // branch below.
    float enginesIdleRPM = (enginesOnFrac == 0f)? aircraft.GetEnginesIdleRPMFraction() : 0f;
    // This is the share of the current maximum thrust acceleration in use. Unity's InverseLerp
    // returns 0 when enginesOn is 0 and the range collapses.
    float accelerationPitchFrac = Mathf.InverseLerp(0f, enginesOn * aircraft.MaxThrustAcc, aircraft.ThrustAcc);

    // Index 0 uses the first set of fields and index 1 the "2" fields; a missing second source is
    // skipped.
    for (int iEngineSound = 0; iEngineSound < 2; ++iEngineSound) {
      AudioSource audioEngine;
      float volumeEngine, pitchEngineMinThrottle, pitchEngineMaxThrottle, volumeEngineIdle;
      if (iEngineSound == 0) {
        audioEngine = engineSoundSource;
        volumeEngine = EngineVolume * dopplerVolumeFactor;
        pitchEngineMinThrottle = EngineMinThrottlePitch;
        pitchEngineMaxThrottle = EngineMaxThrottlePitch;
        volumeEngineIdle = EngineIdleVolumeFraction;
      } else {
        audioEngine = engineSoundSource2;
        volumeEngine = EngineVolume2 * dopplerVolumeFactor;
        pitchEngineMinThrottle = EngineMinThrottlePitch2;
        pitchEngineMaxThrottle = EngineMaxThrottlePitch2;
        volumeEngineIdle = EngineIdleVolumeFraction2;
      }
      if (audioEngine == null) {
        continue;
      }

      if (enginesOnFrac > 0) {
        // Pitch follows the square of the thrust fraction, so 0.5 gives t = 0.25 and, with pitches
        // from 0.5 to 1, a pitch of 0.625. Volume runs from volumeEngine times the idle fraction
        // at zero thrust up to the full volumeEngine at full thrust. With engine 1 defaults, zero
        // thrust gives 0.5 × 0.2 = 0.1.
        audioEngine.pitch = Mathf.Lerp(pitchEngineMinThrottle, pitchEngineMaxThrottle, accelerationPitchFrac * accelerationPitchFrac);
        Useful.ChangeSoundSourceVolumeSelf(audioEngine, volumeEngine * (1f + (1f - accelerationPitchFrac) * (volumeEngineIdle - 1f)));
      }
      else if (enginesOnFrac == 0) {
        // With all engines off, only the second sound follows idle RPM. Its pitch rises to the max
        // at an RPM fraction of 0.125 and is back at the min from 0.25 up, while its volume ramps
        // from 0 to full between RPM 0 and 0.05. The first sound keeps its last pitch and volume.
        if (iEngineSound == 1) {
          audioEngine.pitch = Mathf.Lerp(pitchEngineMinThrottle, pitchEngineMaxThrottle, Mathf.Sin(Mathf.Clamp01(4f * enginesIdleRPM) * Mathf.PI));
          volumeEngine *= Mathf.InverseLerp(0f, 0.05f, enginesIdleRPM);
          Useful.ChangeSoundSourceVolumeSelf(audioEngine, volumeEngine);
        }
        if (!audioEngine.isPlaying) {
          audioEngine.Play();
        }
      }
      else if (audioEngine.isPlaying) {
        // A negative ratio fades the sound out: each frame the volume moves deltaTime of the way
        // toward 0, and the source stops once it drops below 0.01.
        audioEngine.pitch = Mathf.Lerp(pitchEngineMinThrottle, pitchEngineMaxThrottle, accelerationPitchFrac * accelerationPitchFrac);
        volumeEngine = Useful.GetSoundSourceVolumeSelf(audioEngine);
        if (volumeEngine < 0.01f) {
          audioEngine.Stop();
        }
        else {
          Useful.ChangeSoundSourceVolumeSelf(audioEngine, Mathf.Lerp(volumeEngine, 0, Time.deltaTime));
        }
      }
    }

    // ToggleGroundRollSound sets fadeGroundRollSound. Otherwise the volume scales linearly from 0
    // at rest to GroundRollVolume at TakeOffSpeed and stays there at higher speeds.
    if (groundRollSoundSource.isPlaying) {
      if (fadeGroundRollSound) {
        Useful.FadeOutSoundSourceVolumeSelf(groundRollSoundSource, 0.1f);
      }
      else {
        Useful.ChangeSoundSourceVolumeSelf(groundRollSoundSource, Mathf.Lerp(0, GroundRollVolume,
            Mathf.InverseLerp(0, aircraft.TakeOffSpeed, aircraft.ForwardSpeed)));
      }
    }
  }

  /// <summary>
  /// Enabling doesn't switch Doppler on at once: the counter starts at 10, and UpdateDoppler picks
  /// on or off after seven frames. Disabling clears it immediately.
  /// </summary>
  public void EnableDisableDoppler(bool enable)
  {
    if (enable) {
      dopplerEnabled = 10;
    }
    else {
      dopplerEnabled = 0;
      SetDoppler(false);
    }
  }

  private void SetDoppler(bool on)
  {
    // Only the engine sources get a Doppler level; the gear and ground-roll sources are left as
    // they are.
    float level = (on? DopplerLevelEngines : 0);
    if (engineSoundSource != null) {
      engineSoundSource.dopplerLevel = level;
    }
    if (engineSoundSource2 != null) {
      engineSoundSource2.dopplerLevel = level;
    }
  }

  private void UpdateDoppler()
  {
    if (dopplerEnabled > 0) {
      float distSq = (Camera.main.transform.position - transform.position).sqrMagnitude;
      // During the countdown, 10 decrements to 3 over seven calls, and then the camera distance
      // picks state 2 (on) or state 1 (off).
      if (dopplerEnabled > 2) {
        dopplerEnabled--;
        if (dopplerEnabled <= 3) {
          dopplerEnabled = (distSq < dopplerEnableDistSq? 2 : 1);
          SetDoppler(dopplerEnabled == 2);
        }
      }
      else if (dopplerEnabled == 2) {
        // In state 2, Doppler stays on until the camera passes the larger disable distance; in
        // state 1, it returns only inside the smaller enable distance.
        if (distSq > dopplerDisableDistSq) {
          SetDoppler(false);
          dopplerEnabled = 1;
        }
      }
      else {
        if (distSq < dopplerEnableDistSq) {
          SetDoppler(true);
          dopplerEnabled = 2;
        }
      }
    }
  }

  private void PlayGearSound()
  {
    // The gear clip is not restarted while it is still playing.
    if (!gearSoundSource.isPlaying) {
      gearSoundSource.Play();
    }
  }

  private void PlayTireSkidSound(GameObject parentObj)
  {
    // Nothing plays when no skid clip is assigned.
    if (TireSkidClip != null) {
      Useful.PlayOneSoundEffect(TireSkidClip, parentObj, Vector3.zero, TireSkidVolume, TireSkidPitch,
          -99f, 0, GeneralVolumeMinDist, GeneralVolumeMaxDist);
    }
  }

  private void ToggleGroundRollSound(int numWheelsOnGround)
  {
    // With no wheels down, or below 4 units of forward speed, Update fades the loop. Exactly one
    // wheel at speed changes nothing, so it neither starts nor fades the sound.
    if (numWheelsOnGround == 0 || aircraft.ForwardSpeed < 4) {
      fadeGroundRollSound = true;
    }
    else if (numWheelsOnGround > 1) {
      if (!groundRollSoundSource.isPlaying) {
        groundRollSoundSource.Play();
      }
      // On leaving the fade state the volume is set right away, so the loop doesn't sit at its
      // faded level until the next Update.
      if (fadeGroundRollSound) {
        fadeGroundRollSound = false;
        Useful.ChangeSoundSourceVolumeSelf(groundRollSoundSource, Mathf.Lerp(0, GroundRollVolume,
            Mathf.InverseLerp(0, aircraft.TakeOffSpeed, aircraft.ForwardSpeed)));
      }
    }
  }
}
