/*
 * Sets the attached Text's content at startup to a localized string, using a language read once
 * per type, in the static constructor, from settings; the string comes from the assigned XML asset
 * or else the settings store.
 */
using UnityEngine;
using UnityEngine.UI;
using XMLSystem.Xml;

[RequireComponent(typeof(Text))]
public class LocalizationSystem : MonoBehaviour
{
    Text component;
    static string language;
    public TextAsset localizationTexts;
    public string path;

    static LocalizationSystem()
    {
        language = XMLSystem.Settings.XMLSettings.GetValue<string>("LOCALIZATION", "Lang");
    }

    private void Start()
    {
        component = GetComponent<Text>();
        if (localizationTexts != null)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(localizationTexts.text);
            component.text = xml.SelectNode("LOCALIZATION/" + path + "/" + language).InnerText;
        }
        else
        {
            // Without an asset, the path/language key is looked up in settings, passing the Text's
            // current content as its default value.
            component.text = XMLSystem.Settings.XMLSettings.GetValueWithAdd<string>("LOCALIZATION", path + "/" + language, component.text);
        }
    }
}
