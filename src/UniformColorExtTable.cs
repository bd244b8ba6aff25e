/*
 * Serializable wrapper that holds a list of UniformColor records.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UniformColorExtTable
{
	public List<UniformColor> list;
}
