// Stand-in for Unity's script attributes (headless, for running the game's scripts outside the engine).
using System;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute { }

/// <summary>
/// In this stub SpaceAttribute, RangeAttribute and TextAreaAttribute derive straight from
/// Attribute. In Unity they derive from PropertyAttribute, so a search for PropertyAttribute finds
/// none of them here.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class SpaceAttribute : Attribute {
  public readonly float height;
  public SpaceAttribute() { height = 8f; }
  public SpaceAttribute(float height) { this.height = height; }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class RangeAttribute : Attribute {
  public readonly float min, max;
  public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class TextAreaAttribute : Attribute {
  public readonly int minLines, maxLines;
  public TextAreaAttribute() { minLines = 3; maxLines = 3; }
  public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute {
  public Type m_Type0, m_Type1, m_Type2;
  public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
  public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
  public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) {
    m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3;
  }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ExecuteInEditMode : Attribute { }
