/*
 * Serializable wrapper holding one stat line for an injury.
 */
using UnityEngine;
using System;

[Serializable]
public class InjuryData
{
	public StatLineData stats = new StatLineData();

    public InjuryData()
	{
	}
}
