/*
 * Describes the value-pack A/B tests read from the "valuePackTest" setting. A built-in fallback
 * holds one test that splits evenly between two packs.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ValuePackTestSettings
{
	public List<ValuePackTestItem> Tests = new List<ValuePackTestItem>();

	public static ValuePackTestSettings DefaultSettings
	{
		get
		{
			// Built anew on each access, so a caller can change the result without affecting other
			// callers.
			var settings = new ValuePackTestSettings();
			var test = new ValuePackTestItem();
			test.name = "vpTestTwo";
			test.defaultPack = "bp";
			test.selectedPack = null;
			test.packs = new List<string>() { "bp", "bp_weak" };
			test.chances = new List<int>() { 100, 100 };
			settings.Tests.Add(test);
			return settings;
		}
	}
}

[Serializable]
public class ValuePackTestItem
{
	public string name;
	public string selectedPack;
	public string defaultPack;
	/// <summary>
	/// packs and chances are parallel lists; each chance is a weight for the pack at the same
	/// index.
	/// </summary>
	public List<string> packs = new List<string>();
	public List<int> chances = new List<int>();
}
