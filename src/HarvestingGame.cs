/*
 * A MushroomGarden variant whose only change is the settings section it reads from.
 */
using UnityEngine;
using UnityEngine.UI;

public class HarvestingGame : MushroomGarden
{
	/// <summary>
	/// Reads the depth range, debug view, threshold, collider visibility and flower count under the
	/// HARVESTINGGAME section, each falling back to the inherited field's current value.
	/// </summary>
	protected override void LoadSettings()
    {
        kinectData.ShowDebugView = XMLSystem.Settings.XMLSettings.GetValueWithAdd("HARVESTINGGAME", "kinectData.ShowDebugView", false);
        kinectData.MinDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("HARVESTINGGAME", "kinectData.MinDepth", kinectData.MinDepth);
        kinectData.MaxDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("HARVESTINGGAME", "kinectData.MaxDepth", kinectData.MaxDepth);
        this.threshold = XMLSystem.Settings.XMLSettings.GetValueWithAdd("HARVESTINGGAME", "threshold", this.threshold);
        IsShowColliders = XMLSystem.Settings.XMLSettings.GetValueWithAdd("HARVESTINGGAME", "IsShowColliders", IsShowColliders);
        this.countVisibleFlowers = XMLSystem.Settings.XMLSettings.GetValueWithAdd("HARVESTINGGAME", "countVisibleFlowers", this.countVisibleFlowers);
    }
}
