using System.Collections.Generic;

/// <summary>
/// Orders lobbies by a weight of 1 for quick and 2 for private. The result is the second weight
/// minus the first, so heavier lobbies sort first: private before quick before plain.
/// </summary>
public class GameComparer : Comparer<MultiplayerLobby>
{
  /// <summary>
  /// Initializes a new instance of the <see cref="GameComparer"/> class.
  /// </summary>
  public GameComparer()
  {
  }
  /// <summary>
  /// Compares the specified one.
  /// </summary>
  /// <param name="one">One.</param>
  /// <param name="two">Two.</param>
  public override int Compare(MultiplayerLobby one, MultiplayerLobby two)
  {
    int firstWeight = 0;
    if( one.isQuick )
      firstWeight += 1;
    if( one.isPrivate )
      firstWeight += 2;
    
    int secondWeight = 0;
    if( two.isQuick )
      secondWeight += 1;
    if( two.isPrivate )
      secondWeight += 2;
    
    // Example: a private lobby (2) against a quick one (1) gives 1 - 2 = -1, so the private one
    // sorts ahead.
    return secondWeight - firstWeight;
  }
}
