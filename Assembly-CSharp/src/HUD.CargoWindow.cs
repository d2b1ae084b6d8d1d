/*
 * Draws the cargo meter: a "Cargo" label and a bar filled by current cargo times 0.0001 (5000
 * cargo gives 0.5).
 */
using UnityEngine;

public partial class HUD : MonoBehaviour
{
  public void CargoWindow(int id) {
    if (ShipManager.Instance) {
      Rect labelRect = new Rect(10, 0, 96, 32);
      GUI.Label(labelRect, "Cargo");
      Rect meterRect = new Rect(100, 12, 390, 8);

      MuseWidgets.LifeBar (meterRect, ShipManager.Instance.cargo.currentCargo * .0001f,
        cargoFull, cargoEmpty);
    }
  }
}
