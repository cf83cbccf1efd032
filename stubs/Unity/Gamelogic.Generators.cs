// Stand-in for the Gamelogic plug-in's generator and random types: only the members the game's scripts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic
{
	/// <summary>
	/// Marks the plug-in version a type was added in, e.g. [Version(1, 4, 3)].
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	public class GamelogicVersion : Attribute
	{
		public GamelogicVersion(int major, int minor)
		{
		}

		public GamelogicVersion(int major, int minor, int build)
		{
		}
	}

	/// <summary>
	/// Something that gives a new element each time Next is called.
	/// </summary>
	public interface IGenerator
	{
		object Next();
	}

	public interface IGenerator<T> : IGenerator
	{
		new T Next();
	}

	/// <summary>
	/// A source of random numbers.
	/// </summary>
	public interface IRandom
	{
		/// <summary>
		/// A float in [0, 1].
		/// </summary>
		float Value();
	}

	/// <summary>
	/// An IRandom over System.Random. GlobalRandom is the one the generators use when given none.
	/// </summary>
	public class GLRandom : IRandom
	{
		private static readonly IRandom globalRandom = new GLRandom();

		private readonly Random random = new Random();

		public static IRandom GlobalRandom
		{
			get { return globalRandom; }
		}

		public float Value()
		{
			lock (random)
			{
				return (float)random.NextDouble();
			}
		}
	}

	public static class ObjectExtensions
	{
		/// <summary>
		/// Throws an ArgumentNullException naming the argument when it is null.
		/// </summary>
		public static void ThrowIfNull(this object obj, string name)
		{
			if (obj == null)
			{
				throw new ArgumentNullException(name);
			}
		}
	}

	/// <summary>
	/// Gives floats spread evenly over [0, 1].
	/// </summary>
	public class UniformFloatGenerator : IGenerator<float>
	{
		private readonly IRandom random;

		public UniformFloatGenerator(IRandom random)
		{
			this.random = random;
		}

		object IGenerator.Next()
		{
			return Next();
		}

		public float Next()
		{
			return random.Value();
		}
	}

	/// <summary>
	/// Gives index i with probability frequencies[i] / (sum of the frequencies). Indices with
	/// frequency 0 never come.
	/// </summary>
	public class FrequencyIntGenerator : IGenerator<int>
	{
		private readonly float[] runningTotals;
		private readonly int lastPositive;
		private readonly IRandom random;

		public FrequencyIntGenerator(IEnumerable<float> frequencies, IRandom random)
		{
			float[] values = frequencies.ToArray();
			runningTotals = new float[values.Length];
			lastPositive = -1;
			float sum = 0;

			for (int i = 0; i < values.Length; i++)
			{
				if (values[i] > 0)
				{
					lastPositive = i;
				}

				sum += values[i];
				runningTotals[i] = sum;
			}

			this.random = random;
		}

		object IGenerator.Next()
		{
			return Next();
		}

		public int Next()
		{
			float sample = random.Value() * runningTotals[runningTotals.Length - 1];

			for (int i = 0; i < runningTotals.Length; i++)
			{
				if (sample < runningTotals[i])
				{
					return i;
				}
			}

			// Only reached when rounding puts the sample on the total itself.
			return lastPositive;
		}
	}

	/// <summary>
	/// Gives the element at the index the index generator gives.
	/// </summary>
	public class ListSelectorGenerator<T> : IGenerator<T>
	{
		private readonly List<T> elements;
		private readonly IGenerator<int> indexGenerator;

		public ListSelectorGenerator(IEnumerable<T> elements, IGenerator<int> indexGenerator)
		{
			this.elements = elements.ToList();
			this.indexGenerator = indexGenerator;
		}

		object IGenerator.Next()
		{
			return Next();
		}

		public T Next()
		{
			return elements[indexGenerator.Next()];
		}
	}

	/// <summary>
	/// A curve through the points (input i, output i): between two inputs the output is linearly
	/// interpolated; below the smallest input it is the first output, above the largest the last.
	/// </summary>
	public class ResponseCurveFloat
	{
		private readonly float[] inputs;
		private readonly float[] outputs;

		public ResponseCurveFloat(IEnumerable<float> inputSamples, IEnumerable<float> outputSamples)
		{
			float[] inputArray = inputSamples.ToArray();
			float[] outputArray = outputSamples.ToArray();

			// A stable sort by input keeps samples with equal inputs in the order given.
			int[] order = Enumerable.Range(0, inputArray.Length).OrderBy(i => inputArray[i]).ToArray();
			inputs = order.Select(i => inputArray[i]).ToArray();
			outputs = order.Select(i => outputArray[i]).ToArray();
		}

		public float this[float input]
		{
			get
			{
				int last = inputs.Length - 1;

				if (input <= inputs[0])
				{
					return outputs[0];
				}

				if (input >= inputs[last])
				{
					return outputs[last];
				}

				// Find the last sample whose input is at or below the given one; the next one is
				// then strictly above it, so the segment has a positive length.
				int low = 0;
				int high = last;

				while (high - low > 1)
				{
					int middle = (low + high) / 2;

					if (inputs[middle] <= input)
					{
						low = middle;
					}
					else
					{
						high = middle;
					}
				}

				float t = (input - inputs[low]) / (inputs[high] - inputs[low]);
				return outputs[low] + t * (outputs[high] - outputs[low]);
			}
		}
	}
}
