/*
 * Shows a paged menu of games read from an XML file, four per page. Start loads the document, sets
 * the localized title and maps each page to its first game index. Update rebuilds the grid
 * whenever pageIndex differs from the page on screen. It then turns arrow keys into moves of
 * gameIndex or pageIndex, which the next Update reflects. The notice button opens newInfo and
 * stores its id in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using XMLSystem.Xml;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class Menu : MonoBehaviour
{
    public bool IsRaldetecBuild = true;
    public RectTransform menuGrid;
    public Text titleText;
    public TextMeshProUGUI tmp_titleText;
    public MenuButton buttonPref;
    public Button newInfoBtn;
    [SerializeField]
    private AudioSource click_source;
    [SerializeField]
    private AudioClip click;
    [SerializeField]
    private AudioClip nextPage_click;
    /// <summary>
    /// Starts at -1 so the first Update differs from pageIndex and builds page 0.
    /// </summary>
    private int shownPageIndex = -1;
    public static string newInfo;
    public static string newInfoID;

    private Dictionary<int, int> pageStarts = new Dictionary<int, int>();
    int pageIndex = 0, gameIndex = 0;
    XmlDocument doc = null;

    IEnumerator Start()
    {
        // This runs before the first yield, so doc and pageStarts are ready before the first
        // Update reads them.
        doc = new XmlDocument(Path.Combine(Application.streamingAssetsPath, IsRaldetecBuild ? "Games.xml" : "GamesU.xml"));
        if (tmp_titleText)
        {
            tmp_titleText.text = doc["Title"].GetInnerTextValue(MainController.Instance.lang.ToString());
        }
        else
        {
            titleText.text = doc["Title"].GetInnerTextValue(MainController.Instance.lang.ToString());
        }
        // One entry per started block of four, so a partial last page still gets a key; with no
        // entries page 0 is kept, empty.
        for (int i = 0, j = 0; j < doc["Games"].Count || i == 0; i++, j += 4)
        {
            pageStarts.Add(i, j);
        }
        // The notice button is shown or hidden only after a one-second wait.
        yield return new WaitForSeconds(1);
        newInfoBtn.gameObject.SetActive(!string.IsNullOrEmpty(newInfo));
    }

    void Update()
    {
        if (pageIndex != shownPageIndex)
        {
            shownPageIndex = pageIndex;
            // DestroyImmediate makes childCount drop at once. With a deferred destroy the count
            // would not fall and this loop would never end.
            while (menuGrid.childCount > 0)
            {
                DestroyImmediate(menuGrid.GetChild(0).gameObject);
            }
            // With 10 games, pageStarts holds 0, 4 and 8, so page 2 builds entries 8 and 9 before
            // the count check stops the loop.
            for (int i = pageStarts[pageIndex]; i < pageStarts[pageIndex] + 4; i++)
            {
                if (i >= doc["Games"].Count)
                    break;
                MenuButton button = Instantiate(buttonPref, menuGrid);
                button.game_node = doc["Games"][i];
                // This reselects the current game after a rebuild, so the highlight survives a
                // page change.
                if (i == gameIndex)
                {
                    Select(button.gameObject);
                }
            }
        }
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.L))
        {
            LoadWizard();
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {

            // Mathf.Repeat wraps the index. With 10 games, moving up from 0 gives 9, which is on
            // page 2.
            gameIndex = (int)Mathf.Repeat(gameIndex - 1, doc["Games"].Count);
            pageIndex = gameIndex / 4;
            // The grid is rebuilt only on the next Update, so this child still belongs to the page
            // shown before the move, which may hold fewer children; the rebuild selects the entry.
            if (gameIndex % 4 < menuGrid.childCount)
                Select(menuGrid.GetChild(gameIndex % 4).gameObject);
            click_source.PlayOneShot(click);
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            // With 10 games, moving down from 9 wraps to 0 and page 0.
            gameIndex = (int)Mathf.Repeat(gameIndex + 1, doc["Games"].Count);
            pageIndex = gameIndex / 4;
            Select(menuGrid.GetChild(gameIndex % 4).gameObject);
            click_source.PlayOneShot(click);
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            LoadNextMenuGames();
            click_source.PlayOneShot(nextPage_click);
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            LoadPrevMenuGames();
            click_source.PlayOneShot(nextPage_click);
        }


    }
    public void LoadNextMenuGames()
    {
        // This wraps over the pages, so with three pages the next page after 2 is 0. The selection
        // jumps to the first game of the new page.
        pageIndex = (int)Mathf.Repeat(pageIndex + 1, pageStarts.Count);
        gameIndex = pageStarts[pageIndex];
        Select(menuGrid.GetChild(gameIndex % 4).gameObject);
    }
    public void LoadPrevMenuGames()
    {
        pageIndex = (int)Mathf.Repeat(pageIndex - 1, pageStarts.Count);
        gameIndex = pageStarts[pageIndex];
        Select(menuGrid.GetChild(gameIndex % 4).gameObject);
    }

    void Select(GameObject gameObject)
    {
        // Selection is skipped when there is no event system or one is already mid-selection,
        // since the event system refuses nested selection.
        if (UnityEngine.EventSystems.EventSystem.current == null || UnityEngine.EventSystems.EventSystem.current.alreadySelecting)
            return;
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public void LoadWizard()
    {
        SceneManager.LoadScene("SetupWizard");
    }

    public void ShowInfo()
    {
        // newInfo is split at its ">>" marker into the two texts passed to InfoBox. The button
        // that calls this is only shown when newInfo is non-empty.
        InfoBox.Show(newInfo.Before(">>"), newInfo.After(">>", true), null);
        newInfoBtn.gameObject.SetActive(false);
        PlayerPrefs.SetString("Info", newInfoID);
    }
}
