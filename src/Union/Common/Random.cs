using UnityEngine;
using System.Collections.Generic;

namespace Union.Common
{
	/////////////////////////////////////////////////////////////////
	/// <summary>Cyclical random number list, to balance probability of randoms</summary>
	public class RandomList
		:
		LoadableComponent
	{
		#region SHARED

		/////////////////////////////////////////////////////////////////
		/// <summary>Values for step through the sequence of shuffle</summary>
		public static int Index1Step = 1, Index2Step = 7, Index3Step = 23; 
		
		// State serialization
		private static string[] stateSeperators = new string[]{","};

		#endregion

		#region INSPECTOR
		
		// Inspector properties
		/// <summary>The size of the values, I dont know what is ideal, from trial and erro. for 15000 or 25000 seems nice</summary>
		public int ValuesNumber = 10000;
		/// <summary>The main seed, zero is random</summary>
		public int SeedDefault;
		/// <summary>The device ID seed limit, one of the parameters used to generate a seed</summary>
		public int SeedLimitByDeviceID;
		#endregion

		#region PROPERTIES

		// Seed is the main indicator to represent a state of the random cycle, it can be used for recreating or save and reload the state of the random cycle
		private int seed;
		// The list of random values to balance the probability of random use
		private float[] randomValues;
		// Indexes to the random states
		private int randomIndex1, randomIndex2, randomIndex3;

		#endregion

		#region ENGINE

		public RandomList() 
		{
		}

		/// <summary>
		/// Allocates the value table once per awake. ResetRandom, SetScatteringSeed, Range and both
		/// LoadState methods index it, so this must run first.
		/// </summary>
		private void AwakeRandom()
		{
			// The floor of 100 keeps every index step below the table size, so the single
			// subtraction that wraps an index in Range always lands back inside the table.
			if (ValuesNumber < 100)
				ValuesNumber = 100;

			// initializes the tables with random values
			randomValues = new float[ValuesNumber];
			// resets seed, this can be called more than one time, it reinitializes the random cycle
			ResetRandom();
		}

		#endregion

		#region OPERATIONS

		/// <summary>Resets the seed and the cycly randon again, this can be called many times</summary>
		public void ResetRandom()
		{
			// 1 - First get a seed, if the settings have pre-defined seed we use it
			// otherwise all seed elements have to be randomly generated

			seed = 1;
			// Device-based seed: the same SeedDefault gives the same seed on one device but
			// different seeds on other devices. Int arithmetic wraps silently and % keeps the
			// sign, so the result lies between -(SeedLimitByDeviceID-1) and SeedLimitByDeviceID-1.
			if (SeedLimitByDeviceID > 0)
			{
				// if there is a device id seed limit set, then use the default as the base of the seed
				if (SeedDefault > 0)
					seed = SeedDefault;
				
				// uses unique ID of device, to generates a new "seed" for the same pre-defined, but different for each device
				string deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
				foreach(char c in deviceUniqueIdentifier)
					seed += c + ((seed * 17) % 999999);

				// add the default random seed offset
				seed += Globals.RandomSeedOffsetByDeviceID;

				// keeps on the device alarm limit
				seed = seed % SeedLimitByDeviceID;
			}
			// uses the default seed
			else if (SeedDefault > 0)
			{
				seed = SeedDefault;
			}
			// totally random seed
			else
			{
				// create a very random seed
				seed = Random.Range(1, 99999 + ValuesNumber);
			}

		
			// sets the scattering seed
			SetScatteringSeed(seed);
		}
		
		/// <summary>Sets the seed to generate the random cycle, the same seed results in the same sequence, use this method to reset sequence with same initial conditions</summary>
		/// <param name="seedValue">The new seed</param>
		public void SetScatteringSeed(int seedValue)
		{
			// sets the internal seed
			Random.InitState(seedValue);

			// initialize the random values
			for(int i = 0; i < ValuesNumber; i++ )
				randomValues[i] = Random.Range(0.0f, 5.0f + (i % 71));

			// initialize the indexes with some rabdomic values
			randomIndex1 = Random.Range(0, ValuesNumber);
			// Random.InitState reseeds Unity's shared generator, so later UnityEngine.Random
			// callers continue this seeded stream. Table entry i lies in 0..5+(i%71), e.g. entry
			// 72 in 0..6. The three indexes come from the same stream right after the fill, so one
			// seed reproduces both the table and the starting indexes.
			randomIndex2 = Random.Range(0, ValuesNumber);
			randomIndex3 = Random.Range(0, ValuesNumber);
		}

		/// <summary>Range method returns a normalized value from 0 to 1</summary>
		/// <returns>The normalized value in the range of 0 and 1</returns>
		public float Range()
		{
			// Get the random value in the random values array on cycle with different indexes step sizes
			// This value is normalized in range 0 to 1
			float value = (randomValues[randomIndex1] * randomValues[randomIndex2] + randomValues[randomIndex3]);

			// if it's big then apply module
			if (value > 1.0f)
				value = value % 1.0f;

			// goes to next index, resets to zero if reach limit
			randomIndex1 += RandomList.Index1Step;
			// Wrapping with one subtraction holds only while each step is below ValuesNumber. The
			// steps are public and writable, so keep them under 100. With 10000 values, steps 1, 7
			// and 23 are coprime to 10000, so each index returns to its start after 10000 calls
			// and the output repeats every 10000 calls.
			if (randomIndex1 >= ValuesNumber)
				randomIndex1 -= ValuesNumber;

			// goes to next index, resets to zero if reach limit
			randomIndex2 += RandomList.Index2Step;
			if (randomIndex2 >= ValuesNumber)
				randomIndex2 -= ValuesNumber;

			// goes to next index, resets to zero if reach limit
			randomIndex3 += RandomList.Index3Step;
			if (randomIndex3 >= ValuesNumber)
				randomIndex3 -= ValuesNumber;

			// The product plus sum is never negative. Only values above 1 are reduced, so exactly
			// 1.0 is kept and the result spans 0..1 inclusive. Example: 2.5*1.5+0.3 = 4.05 returns
			// about 0.05.
			return value;
		}

		/// <summary>Range method returns a value scaled from range provided</summary>
		/// <param name="min">Minimum value</param>
		/// <param name="max">Maximum value</param>
		/// <returns>The scales random value</returns>
		public float Range(float min, float max)
		{
			// takes the normalized random value
			float value = Range();

			// the value is scaled to the passed range
			return (value * (max - min)) + min;
		}

		/// <summary>Range method returns a value scaled from range provided</summary>
		/// <param name="min">Minimum value</param>
		/// <param name="max">Maximum value</param>
		/// <returns>The scales random value</returns>
		public int Range(int min, int max)
		{
			// no options, return the first value
			if (max <= min)
				return min;

			// takes the normalized random value
			float value = Range();

			// the value is scaled to the passed range
			int adjusted = Mathf.FloorToInt(value * (max - min)) + min;

			// clamps in the range limits 
			if (adjusted < min)
				adjusted = min;
			else if (adjusted > max - 1)
				adjusted = max - 1;

			// The result is min..max-1. The clamp catches Range() returning exactly 1.0: with min
			// 2 and max 5 that gives 5, which becomes 4.
			return adjusted;
		}

		/// <summary>Calculates a value based in the base value provided, randomizes and fix in the range provided</summary>
		/// <param name="baseValue">Base value</param>
		/// <param name="range">Variance from the base</param>
		/// <param name="min">Minimal value</param>
		/// <param name="max">Maximum value</param>
		/// <returns>The new randomized value in the range</returns>
		public float RangeAround(float baseValue, float range, float min, float max)
		{
			// adjust the base using the range
			float adjusted = baseValue + Range(-range, range);

			// fix the range
			if (adjusted < min)
				return min;

			// When min <= max the result stays in min..max. Example: base 10, range 3, min 0, max
			// 11 draws 7..13, and 11..13 collapse to 11.
			if (adjusted > max)
				return max;

			return adjusted;
		}

		/// <summary>Range method returns one index in the range from a list</summary>
		/// <param name="list">A list</param>
		/// <returns>The index of one random item in the range of the list</returns>
		public int RangeIndex<T>(List<T> list)
		{
			// Null and empty both yield -1, so callers must check before indexing.
			if (list == null)
				return -1;
			
			if (list.Count <= 0)
				return -1;
			
			// max is exclusive in Range(int,int), so the index is always 0..Count-1.
			return Range(0, list.Count);
		}

		/// <summary>Range method returns one item from a list</summary>
		/// <param name="list">Any List</param>
		/// <param name="defaultValue">A default value in case of null or empty</param>
		/// <returns>One random item from the list</returns>
		public T Range<T>(List<T> list, T defaultValue = default(T))
		{
			// Null and empty give defaultValue, which cannot be told apart from a stored item
			// equal to it.
			if (list == null)
				return defaultValue;
			
			if (list.Count <= 0)
				return defaultValue;

			return list[Range(0, list.Count)];
		}

		/// <summary>Range method returns one index in the range from a list</summary>
		/// <param name="list">A list</param>
		/// <returns>The index of one random item in the range of the list</returns>
		public int RangeIndex<T>(T[] list)
		{
			if (list == null)
				return -1;
			
			if (list.Length <= 0)
				return -1;
			
			// The index is always 0..Length-1; null and empty arrays give -1 above.
			return Range(0, list.Length);
		}

		/// <summary>Range method returns index from a list</summary>
		/// <param name="list">Any List</param>
		/// <param name="defaultValue">A default value in case of null or empty</param>
		/// <returns>One random item from the list</returns>
		public T Range<T>(T[] list, T defaultValue = default(T))
		{
			if (list == null)
				return defaultValue;
			
			if (list.Length <= 0)
				return defaultValue;
			
			return list[Range(0, list.Length)];
		}

		/// <summary>Range method returns a value scaled from range provided, the value is a little different from exceptions indexes</summary>
		/// <param name="min">Minimum value</param>
		/// <param name="max">Maximum value</param>
		/// <returns>The scales random value</returns>
		public int RangeDifferent(int min, int max, int ex1 = -10000000, int ex2 = -10000000)
		{
			// the lower exception is handled first
			if (ex2 < ex1)
			{
				// Order the exceptions so ex1 <= ex2. The shifts at the end must skip past the
				// lower one before the higher one.
				int swap = ex1;
				ex1 = ex2;
				ex2 = swap;
			}

			// excluding the max value
			bool isEx1 = ex1 >= min && ex1 < max;
			// An exception outside min..max-1 is ignored, as are the default -10000000 values for
			// ordinary ranges. An ex2 equal to ex1 counts once.
			bool isEx2 = ex2 != ex1 && ex2 >= min && ex2 < max;

			// removes one or two range values
			int maxAdjusted = max;
			// Draw from a range shortened by one slot per valid exception.
			if (isEx1) maxAdjusted--;
			if (isEx2) maxAdjusted--;

			// no options, return the first value
			if (maxAdjusted <= min)
				return min;

			// uses the Range to get another randomly selected 
			int value = Range(min, maxAdjusted);

			// if bigger than exception
			if (isEx1 && value >= ex1) value++;
			// Example: min 0, max 5, ex1 1, ex2 3 draws 0..2 and maps 0→0, 1→2, 2→4, so neither
			// exception is returned.
			if (isEx2 && value >= ex2) value++;

			return value;
		}

		/// <summary>Select one enum in the range of enum particular elements</summary>
		/// <returns>The enum </returns>
		/// <typeparam name="T">Any enum valid type.</typeparam>
		public T RangeEnum<T>()
		{
			// Get all possible values
			System.Array values = System.Enum.GetValues(typeof(T));

		    // chooses randomly
	        T value = (T)values.GetValue(Range(0, values.Length));
			// T must be an enum; System.Enum.GetValues throws ArgumentException for any other
			// type.
			return value;
		}

		/// <summary>Returns a list of unique integer numbers from 0 to range^-1</summary>
		/// <param name="range">The value which will be used as range of scrambled values</param>
		/// <param name="deep">Amount of passes will pass through the array scrambling</param>
		public int[] RangeScramble(int range, int deep = 3)
		{
			// A negative range is treated as zero.
			if (range < 0)
				range = 0;

			int[] values = new int[range];
			// A zero range returns an empty array, never null.
			if (range <= 0)
				return values;

			// fill the array with unsorted values
			for (int i = 0; i < values.Length; i++)
				values[i] = i;

			// shuffle the array
			Toolkit.ShuffleArray(values, deep, this);

			// Values start as 0..range-1 in order (range 4 gives 0,1,2,3) and are shuffled with
			// this list as the source. The result therefore advances and depends on its state.
			return values;
		}

		/// <summary>Gets an internal state string for save and load RandomList state</summary>
		/// <returns>The state string</returns>
		public string SaveStateString()
		{
			// Format is seed,index1,index2,index3, e.g. 4821,17,903,56. The table is not stored
			// but rebuilt from the seed on load, so ValuesNumber must match between save and load.
			return string.Empty
				+ seed
				+ "," + randomIndex1
				+ "," + randomIndex2
				+ "," + randomIndex3;
		}

		/// <summary>Gets an internal state array of ints for save and load RandomList state</summary>
		/// <returns>The state int array</returns>
		public int[] SaveStateInts()
		{
			// Same order as the string form, seed then the three indexes, which LoadState(int[])
			// expects.
			int[] state = new int[4];
		
			state[0] = seed;
			state[1] = randomIndex1;
			state[2] = randomIndex2;
			state[3] = randomIndex3;

			return state;
		}

		
		/// <summary>Loads an internal state string for save and load RandomList state</summary>
		/// <param name="state">The state as string (State is used only for seed)</param>
		public void LoadState(string state)
		{
			if (string.IsNullOrEmpty(state))
				return;

			string[] values = state.Split(stateSeperators, System.StringSplitOptions.RemoveEmptyEntries);
			if (values.Length < 1)
				return;

			// take the main seed
			int seedLoaded = 1;
			// An unparsable seed leaves the whole state untouched.
			if (!Toolkit.TryParseString(values[0], ref seedLoaded))
				return;
			seed = seedLoaded;
			
			// use the seed in the random list, must be done here to first set other operators
			SetScatteringSeed(seed);
			// Reseeding has already drawn fresh indexes, so with fewer than four fields the state
			// equals a plain reseed. Stored indexes must be applied after it, never before.
			if (values.Length < 4)
				return;

			// takes other 3 parameters
			int valueLoaded = 0;
			// Loaded indexes are clamped to 0..ValuesNumber-1.
			if (Toolkit.TryParseString(values[1], ref valueLoaded))
				randomIndex1 = valueLoaded < 0 ? 0 : valueLoaded >= ValuesNumber ? ValuesNumber - 1 : valueLoaded;

			if (Toolkit.TryParseString(values[2], ref valueLoaded))
				randomIndex2 = valueLoaded < 0 ? 0 : valueLoaded >= ValuesNumber ? ValuesNumber - 1 : valueLoaded;

			if (Toolkit.TryParseString(values[3], ref valueLoaded))
				randomIndex3 = valueLoaded < 0 ? 0 : valueLoaded >= ValuesNumber ? ValuesNumber - 1 : valueLoaded;
		}

		/// <summary>Loads an internal state array of ints for save and load RandomList state</summary>
		/// <param name="state">The state in an array of ints</param>
		public void LoadState(int[] state)
		{
			if (state == null)
				return;
			// Null or empty input leaves the state untouched.
			if (state.Length < 1)
				return;
			
			// take the main seed
			seed = state[0];

			// use the seed in the random list, must be done here to first set other operators
			SetScatteringSeed(seed);

			if (state.Length < 4)
				return;

			// takes other 3 parameters
			randomIndex1 = state[1];
			// Indexes are taken as given here, so they must already lie in 0..ValuesNumber-1.
			randomIndex2 = state[2];
			randomIndex3 = state[3];
		}

		#endregion

		#region COMPONENT

		protected override void OnComponentIsAwaking()
		{
			base.OnComponentIsAwaking();

			// The table exists only after this. Until then the Range and state methods find
			// randomValues null.
			AwakeRandom();
		}

		protected override void OnComponentIsLoading()
		{
			base.OnComponentIsLoading();
		}

		#endregion
	}
}
