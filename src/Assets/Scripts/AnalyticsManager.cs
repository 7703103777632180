using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Analytics has no service here: every screen and event is written to the log, one line each.
public static class AnalyticsManager
{
	public static void TagEvent(string name, Dictionary<string, string> properties = null)
	{
		string props = properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + ": " + p.Value).ToArray()) + "}";
		Debug.Log("Analytics event: " + name + props);
	}

	public static void TagScreen(string name)
	{
		Debug.Log("Analytics screen: " + name);
	}

	// The name of the first bucket whose threshold the value does not pass; the last name past the last threshold.
	public static string GetBucketString(float value, float[] thresholds, string[] names)
	{
		for (int i = 0; i < thresholds.Length; i++)
		{
			if (value <= thresholds[i]) return names[i];
		}
		return names[names.Length - 1];
	}
}
