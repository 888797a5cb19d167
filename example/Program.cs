/*
 * Runs the game from a script. Execute reads the first word of each line as the command and the
 * rest as its arguments. It then simulates NGUI touch messages or input, steps frames, or prints
 * the state of labels and objects. A failing command is reported and the loop goes on. Held keeps
 * touches pressed from a hold command until a release command. When input ends, every object gets
 * OnApplicationQuit and the prefs are saved. The exit code reflects only EngineLoop's exception
 * count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

// The start: builds the scene, then reads commands from standard input, one a line, until its end.
public static class Program {
  /// <summary>
  /// Parsing and formatting use the invariant culture, so "0.5" reads as a half on any machine.
  /// </summary>
  static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

  public static int Main(string[] args) {
    string prefs = Environment.GetEnvironmentVariable("GAME_PREFS");
    if (string.IsNullOrEmpty(prefs))
      prefs = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "flightgame", "prefs.txt");
    // The full path gives a bare file name a directory too, and CreateDirectory does nothing when
    // the directory exists.
    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(prefs)));
    PlayerPrefs.Open(prefs);
    // Each flag counts wherever it stands among the arguments.
    Scene.Build(Array.IndexOf(args, "touch") >= 0, Array.IndexOf(args, "gunship") >= 0);
    string line;
    while ((line = Console.In.ReadLine()) != null) {
      try {
        Execute(line.Trim(), Console.Out);
      } catch (Exception e) {
        // Parse errors, unknown commands and missing objects all land here, and none of them
        // changes the exit code.
        Console.Error.WriteLine("error: " + line + ": " + e.Message);
      }
    }
    // As the engine does on quit.
    foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
      go.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
    // Prefs are saved after the quit messages, so whatever their handlers write is kept.
    PlayerPrefs.Save();
    return EngineLoop.ExceptionCount == 0 ? 0 : 1;
  }

  public static void Execute(string line, TextWriter output) {
    if (line.Length == 0 || line.StartsWith("#"))
      return;
    // A null separator splits on any whitespace, and empty entries are dropped, so a run of spaces
    // counts as one.
    string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
    // A path may hold spaces: it is the rest of the line but for the trailing numbers.
    string PathArg(int numbersAfter) { return string.Join(" ", w, 1, w.Length - 1 - numbersAfter); }
    switch (w[0]) {
      case "frames":
        EngineLoop.RunFrames(int.Parse(w[1], Inv));
        break;
      case "click":
        Click(Find(PathArg(0)));
        break;
      case "slider":
        // For "slider UI/Settings/Master Volume 0.5" the words are slider, UI/Settings/Master,
        // Volume and 0.5. PathArg(1) joins the middle two into the path, and the last word is the
        // value.
        Find(PathArg(1)).GetComponent<UISlider>().sliderValue = float.Parse(w[w.Length - 1], Inv);
        break;
      case "axis":
        Input.SetAxis(PathArg(1), float.Parse(w[w.Length - 1], Inv));
        break;
      case "key":
        // The word is matched against the KeyCode names without regard to case; any other word is
        // taken as a button name.
        if (Enum.TryParse(w[1], true, out KeyCode code))
          Input.SimulateKeyDown(code);
        else
          Input.SimulateButtonDown(w[1]);
        break;
      case "drag":
        Drag(Find(PathArg(2)), new Vector2(float.Parse(w[w.Length - 2], Inv), float.Parse(w[w.Length - 1], Inv)));
        break;
      case "hold":
        Hold(Find(PathArg(2)), new Vector2(float.Parse(w[w.Length - 2], Inv), float.Parse(w[w.Length - 1], Inv)));
        break;
      case "release":
        Release(Find(PathArg(0)));
        break;
      case "screen":
        Screen(output);
        break;
      case "print":
        Print(Find(PathArg(0)), output);
        break;
      default:
        throw new ArgumentException("unknown command");
    }
  }

  // NGUI's camera hits no disabled button.
  static bool Disabled(GameObject go) {
    UIButton bttn = go.GetComponent<UIButton>();
    // An object without a UIButton never counts as disabled.
    return bttn != null && !bttn.isEnabled;
  }

  // As NGUI's camera does for a touch that goes down and up on the same object.
  public static void Click(GameObject go) {
    if (Disabled(go))
      return;
    go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
    go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
    go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
  }

  /// <summary>
  /// One command performs a whole press, a single drag by delta and a release.
  /// </summary>
  public static void Drag(GameObject go, Vector2 delta) {
    if (Disabled(go))
      return;
    go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
    go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
    go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
  }

  // A touch that stays down until released: pressed once, then each hold drags it on.
  static readonly HashSet<GameObject> Held = new HashSet<GameObject>();

  static void Hold(GameObject go, Vector2 delta) {
    if (Disabled(go))
      return;
    // Add returns false for an object already held, so only the first hold on it sends the press.
    if (Held.Add(go))
      go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
    go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
  }

  static void Release(GameObject go) {
    // OnPress false is sent whether or not a hold came first; after a release, the next hold on
    // the object presses it again.
    Held.Remove(go);
    go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
  }

  public static GameObject Find(string path) {
    // GameObject.Find sees only active objects, and a path such as "UI/MainMenu" has the same form
    // PathOf prints.
    GameObject go = GameObject.Find(path);
    if (go == null)
      throw new ArgumentException("no active object at " + path);
    return go;
  }

  public static string PathOf(Transform t) {
    // Builds the path root first: a Wings object under MainMenu under UI gives
    // "UI/MainMenu/Wings".
    return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
  }

  static void Screen(TextWriter output) {
    output.WriteLine("screen at frame " + Time.frameCount + ", " + Time.time.ToString("0.00", Inv) + " s");
    foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>()) {
      // Newlines in a label are escaped, so each label prints on one line.
      if (label.enabled && label.gameObject.activeInHierarchy)
        output.WriteLine(PathOf(label.transform) + ": " + label.text.Replace("\n", "\\n"));
    }
  }

  static void Print(GameObject go, TextWriter output) {
    Rigidbody body = go.GetComponent<Rigidbody>();
    Camera cam = go.GetComponent<Camera>();
    // Velocity reads as zero without a Rigidbody, and the field of view is printed only for a
    // Camera.
    output.WriteLine(PathOf(go.transform) + ": position " + go.transform.position + " euler " + go.transform.eulerAngles
      + " velocity " + (body != null ? body.velocity : Vector3.zero) + (cam != null ? " field of view " + cam.fieldOfView.ToString("0.0", Inv) : ""));
  }
}
