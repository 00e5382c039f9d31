/*
 * Tests small UI widgets and helper methods: a repeating button driven by simulated frames, a
 * slider label component, a circular line path and its points, grouping points into sub-lines, and
 * string, file-name and Rect helpers. Child builds a named child object carrying one component, so
 * a widget can find its parts by name.
 */
using System.Linq;
using StandartHelperLibrary.FileHelper;
using StandartHelperLibrary.TextHelper;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class WidgetsAndHelpersTests : EngineTest
{
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(T));
        go.transform.SetParent(parent.transform);
        return go.GetComponent<T>();
    }

    [Fact]
    public void HeldRepeateButtonFiresAtItsFequencyAndSubmitsTheButton()
    {
        var go = new GameObject("Plus", typeof(Button));
        var repeat = go.AddComponent<RepeateButton>();
        // The button is held for 40 frames of 0.03 s, about 1.2 s at a 0.1 s frequency, and the
        // test expects exactly 10 clicks in total, with the 10 frames before and after the hold
        // adding none.
        repeat.fequency = 0.1f;
        // With SubmitOnButton each repeat also invokes the Button's onClick, so submits must equal
        // clicks.
        repeat.SubmitOnButton = true;
        int clicks = 0, submits = 0;
        repeat.OnClick.AddListener(() => clicks++);
        go.GetComponent<Button>().onClick.AddListener(() => submits++);
        Frames(10);
        repeat.OnPointerDown(new PointerEventData(null));
        Frames(40, 0.03f);
        repeat.OnPointerUp(new PointerEventData(null));
        Frames(10);
        Assert.Equal(10, clicks);
        Assert.Equal(clicks, submits);
    }

    [Fact]
    public void SliderExShowsItsTitleAndTheSlidersValue()
    {
        var root = new GameObject("Sensitivity");
        // The root stays inactive while its children and SliderEx are added, so SliderEx starts
        // only once its parts exist and Title is set.
        root.SetActive(false);
        var slider = Child<Slider>(root, "Slider");
        var title = Child<Text>(root, "Text");
        var value = Child<Text>(root, "TextValue");
        var ex = root.AddComponent<SliderEx>();
        ex.Title = "Sensitivity";
        root.SetActive(true);
        Frames(1);
        // The value changes after a frame has run, and the value text must follow as "0.25".
        slider.value = 0.25f;
        Assert.Equal("Sensitivity", title.text);
        Assert.Equal("0.25", value.text);
    }

    [Fact]
    public void CircleOfRadiusTwoHasFourPointsAtTheRadiusAndClosesALoop()
    {
        var circle = new GameObject("Circle").AddComponent<CircleLine>();
        circle.Radius = 2;
        circle.Init();
        Assert.True(circle.IsClosed);
        Assert.Equal(4, circle.points.Length);
        Assert.All(circle.points, p => Assert.Equal(2f, p.transform.localPosition.magnitude, 4));
        // Four points at radius 2 form a square of side 2√2, so the closed loop measures 8√2 ≈
        // 11.31; 16 is the perimeter of the square of side 4 around the circle.
        Assert.InRange(circle.length, 8 * System.MathF.Sqrt(2), 16);
        // The log is passed as the message so that any logged error is shown if the test fails.
        Assert.True(Engine.Log.Count == 0, string.Join("\n", Engine.Log));
    }

    [Fact]
    public void ChangingTheRadiusMovesTheSamePointsAndRemeasures()
    {
        var circle = new GameObject("Circle").AddComponent<CircleLine>();
        circle.Radius = 2;
        float small = circle.length;
        var first = circle.points;
        // A fifth point is dropped and the loop still closes on the first.
        new GameObject("Extra", typeof(XLinePathPoint)).transform.SetParent(circle.transform);
        circle.Radius = 3;
        // Length scales with the radius, so going from 2 to 3 multiplies it by 1.5.
        Assert.Equal(small * 1.5f, circle.length, 3);
        // The same points array is kept and its points are moved rather than rebuilt.
        Assert.Equal(first, circle.points);
        Assert.Equal(3f, first[1].transform.localPosition.magnitude, 4);
    }

    [Fact]
    public void SubLinesCollectPointsInOrder()
    {
        var p = Enumerable.Range(0, 3).Select(i => new GameObject("P" + i).AddComponent<XLinePathPoint>()).ToArray();
        var lines = new XLinePathSubLines();
        lines.AddPoint(0, p[0]);
        lines.AddPoints(1, new[] { p[1], p[2] });
        lines.AddPoint(0, p[2]);
        Assert.Equal(2, lines.Count);
        Assert.Equal(new[] { p[0], p[2] }, lines[0].points);
        Assert.Equal(new[] { p[1], p[2] }, lines.ToArray()[1].points);
    }

    [Fact]
    public void WordsAndFileNamesSplitAsTheCommentsSay()
    {
        // Runs of spaces and tabs, including leading and trailing ones, yield no empty words, and
        // an index past the last word returns "#Err".
        var words = new TWordInStr("  ab \t c ", ' ', '\t');
        Assert.Equal(2, words.CountWords);
        Assert.Equal("ab", words.Word(0));
        Assert.Equal("c", words.Word(1));
        Assert.Equal("#Err", words.Word(2));
        // The extension is taken after the last dot, and a name that starts with its only dot has
        // none.
        Assert.Equal("gz", TFile.GetExtFromName("a.tar.gz"));
        Assert.Equal("", TFile.GetExtFromName(".cfg"));
        Assert.Equal("b", TFile.GetNameFromPath("a/b/"));
        Assert.Equal("#Err", TFile.GetNameFromPath(""));
        // GetNameWithoutExtFromPath cuts at the first dot of the name, while DeleteExtInFileName
        // removes only the last part.
        Assert.Equal("a", TFile.GetNameWithoutExtFromPath("dir\\a.b.c"));
        Assert.Equal("a.b", TFile.DeleteExtInFileName("a.b.c"));
        Assert.Equal("dir", TFile.DeleteExtInFileName("dir.v1/file"));
        Assert.Equal("file", TFile.DeleteExtInFileName("file"));
    }

    [Fact]
    public void RectHelpersAnswerAsTheCommentsSay()
    {
        var parent = new Rect(0, 0, 100, 50);
        var r = new Rect(0, 0, 20, 10);
        // Centred in 100×50, a 20×10 rect sits at ((100-20)/2, (50-10)/2) = (40, 20); LowerRight
        // gives (80, 40), so y grows downward.
        Assert.Equal(new Rect(40, 20, 20, 10), r.Alignment(parent, TextAnchor.MiddleCenter));
        Assert.Equal(new Rect(80, 40, 20, 10), r.Alignment(parent, TextAnchor.LowerRight));
        Assert.Equal(new Rect(5, 0, 20, 10), r.Alignment(parent, TextAnchor.UpperLeft, new Vector2(5, 0)));
        Assert.Equal(new Rect(1, 2, 20, 10), r.Offset(1, 2));
        Assert.Equal(new Vector2(20, 10), r.Offset(1, 2).MaxPosition() - r.Offset(1, 2).Position());
        // Index 2 of GetPoints is the max corner.
        Assert.Equal(new Vector2(20, 10), r.GetPoints()[2]);
        Assert.Equal(Rect.MinMaxRect(0, 0, 25, 10), new Rect(0, 0, 10, 10).Union(new Rect(20, 5, 5, 5)));
        // The size is halfway between 100 and the 50 given, so 75, kept centred on 50: 50 - 37.5 =
        // 12.5.
        Assert.Equal(new Rect(12.5f, 12.5f, 75, 75), new Rect(0, 0, 100, 100).Lerp(new Vector2(50, 50), TextAnchor.MiddleCenter, 0.5f));
        // Each field is halfway: x (0+10)/2 = 5, width (20+100)/2 = 60, height (10+50)/2 = 30.
        Assert.Equal(new Rect(5, 5, 60, 30), r.Lerp(new Rect(10, 10, 100, 50), 0.5f));
    }
}
