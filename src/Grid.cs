/*
 * Lets areas keyed by string ids sit in a Gamelogic grid. StringPoint wraps an id and converts to
 * and from string implicitly. DictionaryGrid stores one Area per point in a dictionary that
 * compares points by id through StringPointComparer. Only lookup, enumeration and assignment work,
 * and distance, neighbour, clone and storage queries throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DrasaNia;
using Gamelogic.Grids;


public struct StringPoint : IGridPoint<StringPoint>
{
    private readonly string id;

    public StringPoint(string id)
    {
        this.id = id;
    }

    public bool Equals(StringPoint other)
    {
        // Uses ordinal string equality, so two points with null ids are equal.
        return id == other.id;
    }

    public int DistanceFrom(StringPoint other)
    {
        throw new NotSupportedException();
    }

    public int SpliceIndex
    {
        // Every point reports itself as splice 0 of a count of 1.
        get { return 0; }
    }

    public int SpliceCount
    {
        get { return 1; }
    }

    public override string ToString()
    {
        return id;
    }

    public static implicit operator StringPoint(string id)
    {
        return new StringPoint(id);
    }

    public static implicit operator string(StringPoint point)
    {
        return point.id;
    }
}

public class StringPointComparer : IEqualityComparer<StringPoint>
{
    #region Methods

    /// <summary>
    /// Both ids must be non-null, because the method is called on x's id.
    /// </summary>
    public bool Equals(StringPoint x, StringPoint y)
    {
        return x.ToString().Equals(y.ToString());
    }

    public int GetHashCode(StringPoint obj)
    {
        return obj.GetHashCode();
    }

    #endregion Methods
}

public class DictionaryGrid : IGrid<Area, StringPoint>
{
    #region Fields

    private readonly Dictionary<StringPoint, Area> cells;

    #endregion Fields

    #region Constructors

    public DictionaryGrid(IEnumerable<StringPoint> points)
    {
        cells = new Dictionary<StringPoint, Area>(new StringPointComparer());

        // A repeated point overwrites its entry, so it still ends up with one fresh Area.
        foreach (var point in points)
        {
            this.cells[point] = new Area();
        }
    }

    #endregion Constructors

    #region Properties

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    object IGrid<StringPoint>.this[StringPoint point]
    {
        get { return this[point]; }
        // A value that is not an Area throws InvalidCastException here.
        set { this[point] = (Area)value; }
    }

    IEnumerable IGrid<StringPoint>.Values
    {
        get { return Values; }
    }

    #endregion Properties

    #region IGrid<Area,StringPoint> members

    public bool Contains(StringPoint point)
    {
        return cells.ContainsKey(point);
    }

    public IEnumerator<StringPoint> GetEnumerator()
    {
        return cells.Keys.GetEnumerator();
    }

    /// <summary>
    /// Reading an unknown point logs an error and returns null instead of throwing. Writing adds
    /// the point if it is missing, so the grid can grow after construction.
    /// </summary>
    public Area this[StringPoint point]
    {
        get
        {
            if (cells.ContainsKey(point))
                return cells[point];
            else
            {
                DrasaNia.Console.LogError(ConsoleMessageType.Game, "The point does not exist in the dictionary " + point);
                return null;
            }
        }
        set
        {
            cells[point] = value;
        }
    }

    #endregion IGrid<Area,StringPoint> members

    #region Extra IGrid members


    public IEnumerable<StringPoint> GetAllNeighbors(StringPoint point)
    {
        throw new NotSupportedException();
    }

    public IGrid<TNewCell, StringPoint> CloneStructure<TNewCell>()
    {
        throw new NotSupportedException();
    }

    public IEnumerable<StringPoint> GetLargeSet(int n)
    {
        throw new NotSupportedException();
    }

    public IEnumerable<StringPoint> GetStoragePoints()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Areas come back in dictionary order, which need not match the order of the constructor's
    /// points.
    /// </summary>
    public IEnumerable<Area> Values
    {
        get { return cells.Values; }
    }
    #endregion
}
