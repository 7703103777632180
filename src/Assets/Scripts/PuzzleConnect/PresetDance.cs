/*
 * Loads the dance data for the current drawing from two JSON resources. Each child of "dance"
 * becomes one wheelSteps wrapped in a single-element list. The "steps" array fills tweenSteps with
 * integers. Setup ignores pointCount.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

[System.Serializable]
public struct wheelSteps {
	public int r;
	public int l;
	public int arm;

	public wheelSteps(int r, int l, int arm = 0) {
		this.r = r;
		this.l = l;
		this.arm = arm;
	}
}

public class PresetDance : MonoBehaviour {

	public List<List<wheelSteps>>	stepList;

	[HideInInspector] public List<int> tweenSteps = new List<int>();

	public void Setup(int pointCount) {
		LoadDancePresets();
	}

	private void LoadDancePresets() {
		TextAsset dance = Resources.Load<TextAsset>("Connect/" + SaveManager.LoadedConnectDrawing + "/dance");
		JSONNode steps = JSON.Parse(dance.text);

		stepList = new List<List<wheelSteps>>();
		foreach (JSONNode wheelData in steps.Childs)
		{
			List<wheelSteps> newLine = new List<wheelSteps>();

			// Each field is assigned before the struct is used, so it can be added without calling
			// a constructor.
			wheelSteps newWheelSteps;
			newWheelSteps.arm = wheelData["arm"].AsInt;
			newWheelSteps.l = wheelData["l"].AsInt;
			newWheelSteps.r = wheelData["r"].AsInt;
			newLine.Add(newWheelSteps);

			stepList.Add(newLine);
		}

		// Reuses both variables for the second resource; after this point the dance JSON is no
		// longer needed.
		dance = Resources.Load<TextAsset>("Connect/" + SaveManager.LoadedConnectDrawing + "/steps");
		steps = JSON.Parse(dance.text);

		tweenSteps = new List<int>();
		foreach (JSONNode wheelData in steps["steps"].Childs)
		{
			tweenSteps.Add(wheelData.AsInt);
		}
	}
}
