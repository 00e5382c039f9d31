/*
 * Holds an ordered, indexable and enumerable list of XLinePathSubLine objects, to which points are
 * appended by subline index. A subline is created only when the given index equals the current
 * count, so sublines must be started in order; an array converts implicitly into a new collection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class XLinePathSubLines : IEnumerable<XLinePathSubLine>
{
    List<XLinePathSubLine> sublines = new List<XLinePathSubLine>();
    public XLinePathSubLine this[int subline]
    {
        get 
        {
            return sublines[subline];
        }
        set
        {
            sublines[subline] = value;
        }
    }
    public void AddPoint(int subline, XLinePathPoint point)
    {
        // For example, with 2 sublines, index 2 appends a third, while index 3 makes the list
        // indexer throw because nothing is created.
        if (sublines.Count == subline)
        {
            sublines.Add(new XLinePathSubLine());
        }
        sublines[subline].AddPoint(point);
    }

    public void AddPoints(int subline, XLinePathPoint[] points)
    {
        if (sublines.Count == subline)
        {
            sublines.Add(new XLinePathSubLine());
        }
        sublines[subline].AddPoints(points);
    }

    /// <summary>
    /// Позволяет работать с линией как с массивом. Через перевод из массива в линию.
    /// </summary>
    /// <param name="sublines">Подлинии.</param>
    public static implicit operator XLinePathSubLines(XLinePathSubLine[] sublines)
    {
        XLinePathSubLines res = new XLinePathSubLines();
        // The array's sublines keep their order and indices, so element 0 becomes subline 0.
        res.sublines.AddRange(sublines);
        return res;
    }

    /// <summary>
    /// Количество подлиний.
    /// </summary>
    public int Count
    {
        get
        {
            return sublines.Count;
        }
    }

    #region IEnumerable implementation

    public IEnumerator<XLinePathSubLine> GetEnumerator()
    {
        // Starting a new subline through AddPoint or AddPoints during enumeration makes this List
        // enumerator throw.
        return sublines.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return sublines.GetEnumerator();
    }

    #endregion
}
