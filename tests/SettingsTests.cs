/*
 * Checks the XMLSettings store and the XmlDocument reader. Values of each supported type must
 * round-trip through Settings.xml under a comma-decimal culture, and components add a default only
 * when no value is stored. Keys with brackets, commas and dots must parse back, and saving and
 * reloading decide what the setup screen shows. LocalizationSystem takes labels from an asset or
 * from settings, and the two menu files describe the same 23 games. SetValue changes memory only
 * until Save; asserts after INISetupPanel.OnLoad show unsaved values replaced by the file's.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using XMLSystem.Settings;
using XMLSystem.Xml;
using Xunit;

// Issue 3: settings library (XMLSettings), XML reading (XmlDocument) and the menu's data files.
public class SettingsTests : EngineTest
{
    [Fact]
    public void EachValueTypeSurvivesSaveAndReloadInAnyCulture()
    {
        // ru-RU formats decimals with a comma, so the file check below shows floats are still
        // written with a point.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
        var rect = new Rect(1.5f, 2f, 300f, 200f);
        var color = new Color(0.1f, 0.2f, 0.3f, 1f);
        XMLSettings.SetValue("T", "bool", true);
        XMLSettings.SetValue("T", "int", 28);
        XMLSettings.SetValue("T", "float", 0.25f);
        XMLSettings.SetValue("T", "string", "a/b, c");
        // An enum, two vectors, a Rect and a Color are stored alongside the primitives and a
        // string containing a slash and a comma.
        XMLSettings.SetValue("T", "enum", DepthSourceViewNature.SaveSize.Size_100MB);
        XMLSettings.SetValue("T", "Vector2", new Vector2(2f, -3f));
        XMLSettings.SetValue("T", "Vector3", new Vector3(1f, 2.5f, -3f));
        XMLSettings.SetValue("T", "Rect", rect);
        XMLSettings.SetValue("T", "Color", color);
        XMLSettings.Save();
        // This value is set after Save and never saved, so reading 28 later shows OnLoad replaced
        // it with the file's value.
        XMLSettings.SetValue("T", "int", 99);

        new GameObject("Panel").AddComponent<INISetupPanel>().OnLoad();

        Assert.Contains("value=\"0.25\"", File.ReadAllText("Settings.xml"));
        Assert.True(XMLSettings.GetValue<bool>("T", "bool"));
        Assert.Equal(28, XMLSettings.GetValue<int>("T", "int"));
        Assert.Equal(0.25f, XMLSettings.GetValue<float>("T", "float"));
        Assert.Equal("a/b, c", XMLSettings.GetValue<string>("T", "string"));
        Assert.Equal(DepthSourceViewNature.SaveSize.Size_100MB, XMLSettings.GetValue<DepthSourceViewNature.SaveSize>("T", "enum"));
        Assert.Equal(new Vector2(2f, -3f), XMLSettings.GetValue<Vector2>("T", "Vector2"));
        Assert.Equal(new Vector3(1f, 2.5f, -3f), XMLSettings.GetValue<Vector3>("T", "Vector3"));
        Assert.Equal(rect, XMLSettings.GetValue<Rect>("T", "Rect"));
        Assert.Equal(color, XMLSettings.GetValue<Color>("T", "Color"));
    }

    static NightDayController DayNight()
    {
        var go = new GameObject("Ground", typeof(MeshRenderer));
        // The Splat shader gives the material the splat properties the night-day controller sets.
        go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Splat"));
        var c = go.AddComponent<NightDayController>();
        c.m_rend = go.GetComponent<MeshRenderer>();
        return c;
    }

    [Fact]
    public void ComponentAddsItsDefaultOnceThenTheStoredValueWins()
    {
        // The first controller finds no TextureTiling, so it uses Vector2.one on its material and
        // adds that value to the COLOURING group.
        var first = DayNight();
        Frames(1);
        Assert.Equal(Vector2.one, first.m_rend.material.GetTextureScale("_SplatDarkN"));
        Assert.Equal(Vector2.one, XMLSettings.GetValue<Vector2>("COLOURING", "TextureTiling"));

        // Once a value exists, a new controller uses it. The XML still holds a single
        // TextureTiling item, so the default was not added a second time.
        XMLSettings.SetValue("COLOURING", "TextureTiling", new Vector2(2f, 3f));
        var second = DayNight();
        Frames(1);

        Assert.Equal(new Vector2(2f, 3f), second.m_rend.material.GetTextureScale("_SplatLightD"));
        Assert.Single(XMLSettings.XML.Descendants("Item"), e => (string)e.Attribute("key") == "TextureTiling");
    }

    [Fact]
    public void ProjectorPlaneKeyAndF5TextReadBackAsVector3AndFloat()
    {
        // The key contains brackets and a comma, and the vector is stored as its F5 text. After
        // the reload, TryGetValue parses that text back into a Vector3.
        XMLSettings.SetValue("ProjectorSetting", "PlaneLeftp[0,1]", new Vector3(-1.25f, 0.5f, 10f).ToString("F5"));
        XMLSettings.SetValue("ProjectorSetting", "camera.fade_size_left", 0.125f.ToString("F5"));
        XMLSettings.Save();
        XMLSettings.ReloadXML(XMLSettings.FileName);

        Assert.True(XMLSettings.TryGetValue("ProjectorSetting", "PlaneLeftp[0,1]", out Vector3 p));
        Assert.Equal(new Vector3(-1.25f, 0.5f, 10f), p);
        // The mirrored index was never stored, so TryGetValue returns false.
        Assert.False(XMLSettings.TryGetValue("ProjectorSetting", "PlaneLeftp[1,0]", out p));
        // GetValueWithAdd returns the stored 0.125; the default 9 applies only when the key is
        // missing.
        Assert.Equal(0.125f, XMLSettings.GetValueWithAdd<float>("ProjectorSetting", "camera.fade_size_left", 9f));
    }

    [Fact]
    public void InvertToggleWritesTheFileAtOnceAndTheSetupScreenShowsIt()
    {
        var ground = new GameObject("Ground");
        ground.SetActive(false);
        // The object stays inactive, so the component's Awake never runs and only the toggle call
        // touches settings.
        ground.AddComponent<DepthSourceViewNature>().GroundInvertByX(true);
        // threshold is set but never saved: the full XML shown after the reload must leave it out
        // while containing the toggle's value, which was written at once.
        XMLSettings.SetValue("Volcano", "threshold", 30);

        new GameObject("Panel").AddComponent<INISetupPanel>().OnLoad();
        var setup = new GameObject("Setup").AddComponent<Setup>();
        setup.ifield_FullXML = new GameObject("Full", typeof(InputField)).GetComponent<InputField>();
        setup.ShowFullXML();

        Assert.Contains("<Item key=\"GroundScaleInvertX\" value=\"True\" />", setup.ifield_FullXML.text);
        Assert.DoesNotContain("threshold", setup.ifield_FullXML.text);
    }

    [Fact]
    public void LabelTakesItsTextFromTheAssetOrFromTheSettings()
    {
        // With Lang Ru, labels use the key path followed by /Ru, as the menu/start and menu/exit
        // keys show.
        XMLSettings.SetValue("LOCALIZATION", "Lang", "Ru");
        XMLSettings.SetValue("LOCALIZATION", "menu/start/Ru", "Начать");
        // The asset holds the title in En and Ru and is registered as resource Texts so
        // Resources.Load can return it.
        Engine.RegisterResource("Texts", new TextAsset("<LOCALIZATION><menu><title><En>Menu</En><Ru>Меню</Ru></title></menu></LOCALIZATION>"));
        var fromAsset = new GameObject("Title").AddComponent<LocalizationSystem>();
        fromAsset.localizationTexts = Resources.Load<TextAsset>("Texts");
        fromAsset.path = "menu/title";
        var fromSettings = new GameObject("Start").AddComponent<LocalizationSystem>();
        fromSettings.path = "menu/start";
        fromSettings.GetComponent<Text>().text = "Start";
        // No translation exists for menu/exit, so the label keeps Exit and that text is stored
        // under menu/exit/Ru.
        var kept = new GameObject("Exit").AddComponent<LocalizationSystem>();
        kept.path = "menu/exit";
        kept.GetComponent<Text>().text = "Exit";
        Frames(1);

        Assert.Equal("Меню", fromAsset.GetComponent<Text>().text);
        Assert.Equal("Начать", fromSettings.GetComponent<Text>().text);
        Assert.Equal("Exit", kept.GetComponent<Text>().text);
        Assert.Equal("Exit", XMLSettings.GetValue<string>("LOCALIZATION", "menu/exit/Ru"));
    }

    [Fact]
    public void MenuFilesGiveTitleGamesNamesScenesAndArgs()
    {
        // Both menu files are read from streaming assets with the project's XmlDocument.
        var docs = new[] { "Games.xml", "GamesU.xml" }.Select(f => new XmlDocument(Path.Combine(Application.streamingAssetsPath, f))).ToArray();
        foreach (var doc in docs)
        {
            Assert.False(string.IsNullOrEmpty(doc["Title"].GetInnerTextValue(MainController.Language.Ru.ToString())));
            // Each file lists 23 games. Game 3 is the second colouring scene opened with arg 2,
            // while game 0's scene has no arg.
            Assert.Equal(23, doc["Games"].Count);
            Assert.Equal("Раскраска 2", doc["Games"][3]["Name"]["Ru"].InnerText);
            Assert.Equal("Colouring", doc["Games"][3]["Scene"].InnerText);
            Assert.Equal("2", doc["Games"][3]["Scene"].GetValue("arg"));
            Assert.Null(doc["Games"][0]["Scene"].GetValue("arg"));
        }
        Assert.Equal("Interactive sandbox", docs[0]["Title"].GetInnerTextValue("En"));
        // The two files must open the same scenes in the same order.
        Assert.Equal(Enumerable.Range(0, 23).Select(i => docs[0]["Games"][i]["Scene"].InnerText),
            Enumerable.Range(0, 23).Select(i => docs[1]["Games"][i]["Scene"].InnerText));
    }
}
