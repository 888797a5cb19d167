// Stand-in for NGUI's UITable (headless, for running the game's scripts outside the engine).
using System;
using System.Collections.Generic;
using UnityEngine;

// Lays its children out in rows of `columns` (0: one row), each cell sized by the widgets under
// the child, with `padding` around each; rows go down (or up) from the table's origin.
public class UITable : MonoBehaviour {
  public enum Direction { Down, Up }

  public int columns;
  public Direction direction = Direction.Down;
  public Vector2 padding = Vector2.zero;
  public bool sorted;
  public bool hideInactive = true;
  public bool repositionNow;

  readonly List<Transform> mChildren = new List<Transform>();
  bool mStarted;

  // The child transforms, sorted by name when `sorted`, inactive ones left out when `hideInactive`.
  public List<Transform> children {
    get {
      mChildren.Clear();
      for (int i = 0; i < transform.childCount; i++) {
        Transform child = transform.GetChild(i);
        if (!hideInactive || child.gameObject.activeSelf) mChildren.Add(child);
      }
      if (sorted) mChildren.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
      return mChildren;
    }
  }

  void Start() {
    mStarted = true;
    Reposition();
  }

  void LateUpdate() {
    if (repositionNow) {
      repositionNow = false;
      Reposition();
    }
  }

  // Before Start, the layout waits for Start, as in NGUI.
  public void Reposition() {
    if (!mStarted) {
      repositionNow = true;
      return;
    }
    List<Transform> list = new List<Transform>(children);
    int n = list.Count;
    if (n == 0) return;
    int cols = columns > 0 ? columns : n;
    int rows = (n + cols - 1) / cols;
    Vector3[] mins = new Vector3[n], maxs = new Vector3[n];
    float[] colWidth = new float[cols], rowHeight = new float[rows];
    for (int i = 0; i < n; i++) {
      WidgetBounds.Calculate(list[i], list[i], out mins[i], out maxs[i]);
      colWidth[i % cols] = Math.Max(colWidth[i % cols], maxs[i].x - mins[i].x);
      rowHeight[i / cols] = Math.Max(rowHeight[i / cols], maxs[i].y - mins[i].y);
    }
    float y = 0f;
    for (int r = 0; r < rows; r++) {
      float x = 0f;
      for (int c = 0; c < cols && r * cols + c < n; c++) {
        int i = r * cols + c;
        Vector3 pos = list[i].localPosition;
        pos.x = x + padding.x - mins[i].x;
        pos.y = direction == Direction.Down ? -(y + padding.y) - maxs[i].y : y + padding.y - mins[i].y;
        list[i].localPosition = pos;
        x += colWidth[c] + padding.x * 2f;
      }
      y += rowHeight[r] + padding.y * 2f;
    }
  }
}
