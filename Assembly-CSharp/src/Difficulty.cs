/// <summary>
/// Enumerations for fade direction, side, scoring mode and difficulty level, including Survival.
/// </summary>
public enum Fade
{
  None,
  Out,
  In,
  Phase
}

public enum Side
{
  None,
  Left,
  Right,
  Both
}

public enum ScoringMode
{
  Distance,
  Survival
}

public enum Difficulty
{
  Practice,
  Easy,
  Medium,
  Hard,
  Hardest,
  Survival,
}
