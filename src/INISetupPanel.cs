/*
 * Holds prefab references for the parts of a settings panel and reloads the XML settings file from
 * disk when OnLoad is called.
 */
using UnityEngine;
using UnityEngine.UI;
using XMLSystem.Settings;

public class INISetupPanel : MonoBehaviour
{
    public GroupBox groupBoxPref;
    public Toggle togglePref;
    public SliderEx sliderPref;
    public InputFieldEx inputFieldPref;

    /// <summary>
    /// Load from XML data. 
    /// </summary>
    public void OnLoad()
    {
        XMLSettings.ReloadXML(XMLSettings.FileName);
    }
 
}
