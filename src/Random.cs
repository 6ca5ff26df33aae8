/*
 * Random helpers: RandomUtil draws from Unity's shared generator, while GameRandom wraps a seeded
 * System.Random so a seed reproduces the same sequence, including shuffles and weighted picks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChanceEntry 
{
	public int chance;
	public object result;

	public ChanceEntry(){}

	public ChanceEntry(int chance, object result)
	{
		this.chance = chance;
		this.result = result;
	}
}

public class RandomUtil 
{
	System.Random rand;

	public static bool Chance(int percent)
	{
		// Draws 0 to 100 inclusive, so percent 50 succeeds for 51 of the 101 values.
		var val = UnityEngine.Random.Range (0, 101);
		return val <= percent;
	}

	public static object ChanceFromTable(ChanceEntry[] table)
	{
		int index = 0;
		int min = 0;
		int max = 0;

		for(int i=0; i<table.Length; i++)
			max += table[i].chance;

		// Walks cumulative weights until they exceed val; e.g. weights 10, 30, 60 and val 25 stop
		// at index 1.
		int val = UnityEngine.Random.Range(0, max);
		for(int i=0; i<table.Length && val>=min; i++)
		{
			index = i;
			min += table[i].chance;
		}

		return table [index].result;
	}

	public static int Range(int min, int max)
	{
		return UnityEngine.Random.Range(min, max);
	}

	public static float Range(float min, float max)
	{
		return UnityEngine.Random.Range(min, max);
	}

	public static void ShuffleList<T>(GameRandom rng, List<T> list)
	{
		int n = list.Count;
		while (n > 1) 
		{
			n--;
			// Fisher-Yates swap with k in 0..n, drawn from rng so a fixed seed repeats the order.
			int k = rng.Range(0, n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}
}

public class GameRandom
{
	System.Random rand;
	int seed;

	public GameRandom()
	{
		seed = GetSeedFromTime();
		CreateRandom(seed);
	}

	public GameRandom(int seed)
	{
		this.seed = seed;
		CreateRandom(seed);
	}

	public int Seed
	{
		get { return seed; }
		// Setting the seed restarts the sequence from that seed.
		set { seed = value; rand = new System.Random(seed); }
	}
	
	public static int GetSeedFromTime()
	{
		// Ticks are truncated to int.
		return (int)System.DateTime.Now.Ticks;
	}
	
	void CreateRandom(int seed)
	{
		rand = new System.Random(seed);
	}

	public int Range(int min, int max)
	{
		return rand.Next(min, max);
	}

	public float Range(float min, float max)
	{
		return (float)rand.NextDouble() * (max - min) + min;
	}

	Vector3 PickCubePoints()
	{
		float x = Range (-1.0f, 1.0f);
		float y = Range (-1.0f, 1.0f);
		float z = Range (-1.0f, 1.0f);
		return new Vector3 (x, y, z);
	}

	static bool isNotInsideSphere(Vector3 pos)
	{
		return pos.x * pos.x + pos.y * pos.y + pos.z * pos.z > 1.0f;

	}

	/// <summary>
	/// Rejection sampling: cube points in [-1, 1) are redrawn until their squared length is at most
	/// 1, about 52% accepted per try.
	/// </summary>
	public Vector3 InsideUnitSphere()
	{
		Vector3 pos = PickCubePoints ();
		while (isNotInsideSphere(pos)) 
		{ 
			pos = PickCubePoints ();

		}

		return pos;
	}

	public bool Chance(int percent)
	{
		var val = rand.Next(0, 101);
		return val <= percent;
	}

	public object ChanceFromTable(ChanceEntry[] table)
	{
		int index = 0;
		int min = 0;
		int max = 0;
		
		for(int i=0; i<table.Length; i++)
			max += table[i].chance;

		int val = this.rand.Next(0, max);
		for(int i=0; i<table.Length && val>=min; i++)
		{
			index = i;
			min += table[i].chance;
		}
		
		return table[index].result;
	}
}
