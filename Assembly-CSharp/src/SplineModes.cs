/// <summary>
/// Spline enumerations for orientation (node or tangent), wrapping (once or loop) and end-point
/// handling.
/// </summary>
public enum eOrientationMode { NODE = 0, TANGENT };
public enum eWrapMode { ONCE, LOOP };
public enum eEndPointsMode { AUTO, AUTOCLOSED, EXPLICIT };
