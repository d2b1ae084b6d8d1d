/*
 * Kick reasons with fixed integer values from 0 to 3, None being 0.
 */
using UnityEngine;

public enum KickReason
{
  None = 0,
  Host = 1,
  Full = 2,
  Timeout = 3
}
