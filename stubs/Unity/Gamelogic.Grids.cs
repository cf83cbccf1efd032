// Stand-in for the Gamelogic Grids plug-in: only the interfaces the game's grid (DictionaryGrid, StringPoint) implements.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
	/// <summary>
	/// A point of a grid: compared by value, with a distance to other points. A grid may be stored
	/// as several splices; SpliceIndex says which one the point is in, SpliceCount how many there are.
	/// </summary>
	public interface IGridPoint<TPoint> : IEquatable<TPoint>
		where TPoint : IGridPoint<TPoint>
	{
		int DistanceFrom(TPoint other);

		int SpliceIndex { get; }

		int SpliceCount { get; }
	}

	/// <summary>
	/// A grid seen without its cell type: enumerating it gives its points.
	/// </summary>
	public interface IGrid<TPoint> : IEnumerable<TPoint>
		where TPoint : IGridPoint<TPoint>
	{
		object this[TPoint point] { get; set; }

		IEnumerable Values { get; }

		bool Contains(TPoint point);

		IEnumerable<TPoint> GetAllNeighbors(TPoint point);

		IEnumerable<TPoint> GetLargeSet(int n);

		IEnumerable<TPoint> GetStoragePoints();
	}

	/// <summary>
	/// A grid of cells of type TCell at points of type TPoint.
	/// </summary>
	public interface IGrid<TCell, TPoint> : IGrid<TPoint>
		where TPoint : IGridPoint<TPoint>
	{
		new TCell this[TPoint point] { get; set; }

		new IEnumerable<TCell> Values { get; }

		/// <summary>
		/// A grid with the same points and shape, with cells of another type.
		/// </summary>
		IGrid<TNewCell, TPoint> CloneStructure<TNewCell>();
	}
}
