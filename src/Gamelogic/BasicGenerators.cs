using System;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic
{
	using Version = GamelogicVersion;

	/// <summary>
	/// A generator that has a single batch and repeats it for all calls to Next. The members of
	/// the batch can be changed.
	/// </summary>
	[Version(1, 2)]
	public class BatchGenerator<T> : IGenerator<IEnumerable<T>>
	{
		/// <summary>
		/// Next hands out this list itself, so Add and Remove also change batches already returned.
		/// </summary>
		public List<T> batchTemplate;

		public BatchGenerator()
		{
			batchTemplate = new List<T>();
		}

		public BatchGenerator(IEnumerable<T> batchTemplate)
		{
			// Copied with ToList, so later changes to the source sequence leave the batch alone.
			this.batchTemplate = batchTemplate.ToList();
		}

		/// <summary>
		/// The non-generic interface path boxes value-type results.
		/// </summary>
		object IGenerator.Next()
		{
			return Next();
		}

		/// <summary>
		/// Adds a new element that is returned.
		/// </summary>
		/// <param name="batchElement">
		/// The element to add.
		/// </param>
		public void Add(T batchElement)
		{
			batchTemplate.Add(batchElement);
		}

		/// <summary>
		/// Removes an element that is returned.
		/// </summary>
		/// <param name="batchElement">
		/// The element to remove.
		/// </param>
		public void Remove(T batchElement)
		{
			batchTemplate.Remove(batchElement);
		}

		public IEnumerable<T> Next()
		{
			return batchTemplate;
		}
	}

	/// <summary>
	/// A buffer generator takes an existing generator and inserts n elements into a buffer. A call to
	/// next will return the lasted element in the buffer and add a new element from the underlying generator.
	/// </summary>
	[Version(1, 2)]
	public class Buffer<T> : IGenerator<T>
	{
		private readonly Queue<T> buffer;
		private readonly IGenerator<T> baseGenerator;

		/// <summary>
		/// Draws bufferCount elements up front; with 0, the first Next throws on an empty queue.
		/// </summary>
		public Buffer(IGenerator<T> baseGenerator, int bufferCount)
		{
			buffer = new Queue<T>();

			for (int i = 0; i < bufferCount; i++)
			{
				buffer.Enqueue(baseGenerator.Next());
			}

			this.baseGenerator = baseGenerator;
		}

		object IGenerator.Next()
		{
			return Next();
		}

		/// <summary>
		/// Returns all the items in the buffer. Note that this is an expensive operation, since
		/// it requires generating an enumerable interface.
		/// </summary>
		/// <returns>
		/// The buffer contents in the queue order.
		/// </returns>
		public IEnumerable<T> PeekAll()
		{
			// Returns the live queue, whose contents shift as Next is called.
			return buffer;
		}

		public T Next()
		{
			// Dequeuing before enqueuing keeps the size fixed, so the value returned was generated
			// bufferCount calls earlier.
			T next = buffer.Dequeue();
			buffer.Enqueue(baseGenerator.Next());

			return next;
		}
	}


	//*****************************************************************
	
	/// <summary>
	/// A BufferFilterGenerator is much like <see cref="Buffer{T}"/>, but instead of
	/// simply generating new elements from the underlying base generator, it generates a new elements
	/// until the buffer matches a specific criterion.
	/// </summary>
	/// <typeparam name="T">
	/// The element type.
	/// </typeparam>
	[Version(1, 4)]
	public class BufferFilterGenerator<T> : IGenerator<T>
	{
		private readonly LinkedList<T> buffer;

		private readonly IGenerator<T> baseGenerator;
		private readonly Func<IEnumerable<T>, bool> predicate;

		/// <summary>
		/// Constructs a new BufferFilterGenerator from a base generator, a buffer count and a predicate
		/// for the buffer.
		/// </summary>
		/// <param name="baseGenerator">
		/// The base generator from which to fill the buffer initially, and from which to 
		/// generate new elements when Next is called.
		/// </param>
		/// <param name="bufferCount">
		/// The size of the buffer.
		/// </param>
		/// <param name="predicate">
		/// The predicate for the buffer. Whenever this ever returns false, new elements are 
		/// generated and added to the end of the buffer, while the old ones are removed
		/// until the predicate for the buffer returns true again.
		/// </param>
		public BufferFilterGenerator(IGenerator<T> baseGenerator, int bufferCount,
									 Func<IEnumerable<T>, bool> predicate)
		{
			this.baseGenerator = baseGenerator;
			this.predicate = predicate;

			buffer = new LinkedList<T>();
			// The predicate is checked after every addition, so it must accept partial buffers of
			// each size up to bufferCount.
			for (int i = 0; i < bufferCount; i++)
			{
				buffer.AddLast(baseGenerator.Next());
				FixBuffer();
			}
		}

		object IGenerator.Next()
		{
			return Next();
		}

		/// <summary>
		/// Only the newest element is redrawn until the predicate holds; this never ends if no base
		/// value can satisfy it.
		/// </summary>
		private void FixBuffer()
		{
			while (!predicate(buffer))
			{
				buffer.RemoveLast();
				buffer.AddLast(baseGenerator.Next());
			}
		}

		/// <summary>
		/// Returns all the items in the buffer. Note that this is an expensive operation, since
		/// it requires generating an enumerable interface.
		/// </summary>
		/// <returns>
		/// The buffer contents in the queue order.
		/// </returns>
		public IEnumerable<T> PeekAll()
		{
			return buffer;
		}

		/// <summary>
		/// Returns and removes the first item in the buffer, and adds a new element at the end. Then,
		/// new elements are added (after each new element, the predicate is checked), while previously
		/// generated elements are removed, until the predicate returns true again.
		/// </summary>
		/// <returns>
		/// See summary.
		/// </returns>
		public T Next()
		{
			// With bufferCount 0 the list is empty and First is null.
			T next = buffer.First.Value;
			buffer.RemoveFirst();
			buffer.AddLast(baseGenerator.Next());

			FixBuffer();

			return next;
		}
	}

	//*****************************************************************
	
		/// <summary>
		/// A FilterGenerator samples a base generator until an element is returned
		/// that matches a predicate. Note that there is no guarantee that new predicates
		/// are generated.
		/// </summary>
		[Version(1, 4)]
		public class FilterGenerator<T> : IGenerator<T>
		{
			private readonly IGenerator<T> generator;
			private readonly Func<T, bool> predicate;

			public FilterGenerator(IGenerator<T> generator, Func<T, bool> predicate)
			{
				this.generator = generator;
				this.predicate = predicate;
			}

			object IGenerator.Next()
			{
				return Next();
			}

			/// <summary>
			/// Keeps sampling until the predicate passes and never returns if the base generator
			/// cannot produce a match.
			/// </summary>
			public T Next()
			{
				var element = generator.Next();

				while (!predicate(element))
				{
					element = generator.Next();
				}

				return element;
			}
		}

	//*****************************************************************
	
	/// <summary>
	/// An element generator is just based on a list (instead of a queue) of different elements.
	/// The internal workings is idendical to that of a FrequencyGenerator.
	/// </summary>
	/// <typeparam name="T">The element type.</typeparam>
	[Version(1, 4)]
	public class FrequencyElementGenerator<T> : IGenerator<T>
	{
		private readonly ListSelectorGenerator<T> elementGenerator;

		public FrequencyElementGenerator(IEnumerable<T> elements) : this(elements, GLRandom.GlobalRandom){}

		public FrequencyElementGenerator(IEnumerable<T> elements, IRandom random)
		{
			ObjectExtensions.ThrowIfNull(elements, "elements");

			//use a dictionary to lump the frequencies together, in the case that there
			//were duplicate elements
			var elementFrequencies = new Dictionary<T, float>();

			// Each occurrence adds 1, so an element listed three times is three times as likely as
			// one listed once. A null element throws, since it cannot be a dictionary key.
			foreach (var element in elements)
			{
				if (elementFrequencies.ContainsKey(element))
				{
					elementFrequencies[element] = elementFrequencies[element] + 1;
				}
				else
				{
					elementFrequencies[element] = 1;
				}
			}

			// Values and Keys of an unmodified dictionary enumerate in matching order, so
			// frequency i belongs to key i.
			var frequencyGenerator = new FrequencyIntGenerator(elementFrequencies.Values, random);
			elementGenerator = new ListSelectorGenerator<T>(elementFrequencies.Keys, frequencyGenerator);
		}

		object IGenerator.Next()
		{
			return Next();
		}

		public T Next()
		{
			return elementGenerator.Next();
		}
	}

	//*****************************************************************
	
		/// <summary>
		/// An generator that returns floating point values with a specific frequency. The frequencies can be
		/// specified like for <see cref="FrequencyIntGenerator"/>.
		/// </summary>
		[Version(1, 4)]
		public class FrequencyFloatGenerator : IGenerator<float>
		{
			private readonly ResponseCurveFloat responseCurve;
			private readonly UniformFloatGenerator floatGenerator;
			private readonly float accumulativeSum;

			public FrequencyFloatGenerator(IEnumerable<float> elements, IEnumerable<float> frequencies,
										   IRandom random)
			{
				var keys = new List<float>();
				accumulativeSum = 0;

				// The keys are running totals, so frequencies 1, 3, 2 give keys 1, 4, 6 and a
				// total of 6.
				foreach (var frequency in frequencies)
				{
					accumulativeSum += frequency;
					keys.Add(accumulativeSum);
				}

				responseCurve = new ResponseCurveFloat(keys, elements);
				floatGenerator = new UniformFloatGenerator(random);
			}

			public FrequencyFloatGenerator(IEnumerable<float> elements, IEnumerable<float> frequencies)
				: this(elements, frequencies, GLRandom.GlobalRandom){}

			object IGenerator.Next()
			{
				return Next();
			}

			public float Next()
			{
				// The uniform sample is scaled by the total of all frequencies and looked up on
				// the curve keyed by running totals.
				return responseCurve[floatGenerator.Next()*accumulativeSum];
			}
		}
}
