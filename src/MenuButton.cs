/*
 * Shows one game entry. On Start it puts the game's name in the current language into its child
 * Text, or into a TextMeshPro label if there is none. On click it hands the Scene node's arg to
 * SceneArguments and loads the named scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using XMLSystem.Xml;

public class MenuButton : MonoBehaviour
{
    public XmlDocumentNode game_node;

    private void Start()
    {
        Text txt = GetComponentInChildren<Text>();
        if (txt)
        {
            txt.text = game_node["Name"][MainController.Instance.lang.ToString()].InnerText;
        }
        else
        {
            GetComponentInChildren<TextMeshProUGUI>().text = game_node["Name"][MainController.Instance.lang.ToString()].InnerText;
        }
    }

    public void OnClick()
    {
        SceneArguments.SetArguments(game_node["Scene"].GetValue("arg"));
        SceneManager.LoadScene(game_node["Scene"].InnerText);
        
    }
}
