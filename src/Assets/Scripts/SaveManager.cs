/*
 * Holds save state in two layers. The static fields live only for the session and Reset restores
 * their defaults. generalJSON is read from localuser/SaveGame.json under persistentDataPath after
 * the first scene loads and is written back by each change. Add methods set a flag once and save,
 * Remove deletes and saves, and Check methods test only that the key exists, not its value.
 */
using SimpleJSON;
using UnityEngine;

public class SaveManager {
	
	public static int CurrentLumiereHint = 0;
	public static int CurrentCogsworthHint = 0;
	public static int CurrentFloorDesign = 0;

	public static bool CogsworthIntroPlayed = false;
	public static bool LumiereIntroPlayed = false;
	public static bool PottsIntroPlayed = false;
	
	public static bool DollOfflineMode = false;

	public static bool ShowConnectionPopup = true;

	public static string LoadedConnectDrawing = "chip";
	public static string LoadedCodingBook = "book_1";

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	static void Load()
	{ 
		LoadGeneral();
	}

	// Save AddSection
	public static void AddSectionComplete(string section)
	{
		// Returns early when the key exists, so the file is written only the first time.
		if(generalJSON["tutorial"]["section-" + section]!=null)
			return;

		generalJSON["tutorial"]["section-" + section].AsBool = true;

		SaveGeneral();
	}

	public static void RemoveSectionComplete(string section)
	{
		if(generalJSON["tutorial"]["section-" + section]!=null)
			generalJSON["tutorial"].Remove("section-" + section);
		
		// Saves even when nothing was removed.
		SaveGeneral();
	}

	public static bool CheckSectionComplete(string section)
	{
		return generalJSON["tutorial"]["section-" + section]!=null;
	}

	/// <summary>
	/// Starts empty, so every Check method returns false until LoadGeneral replaces it.
	/// </summary>
	public static JSONClass generalJSON = new JSONClass();

	public static void AddToyConnected()
	{
		if(generalJSON["toy-connected"]!=null)
			return;
		
		generalJSON["toy-connected"].AsBool = true;
		
		SaveGeneral();
	}

	public static bool CheckToyConnected()
	{
		return generalJSON["toy-connected"]!=null;
	}


	public static void AddNoToDoll()
	{
		if(generalJSON["doll-no"]!=null)
			return;
		
		generalJSON["doll-no"].AsBool = true;
		
		SaveGeneral();
	}

	public static bool CheckNoToDoll()
	{
		return generalJSON["doll-no"]!=null;
	}

	
	public static void AddYesToDoll()
	{
		if(generalJSON["doll-yes"]!=null)
			return;
		
		generalJSON["doll-yes"].AsBool = true;
		
		SaveGeneral();
	}
	
	public static bool CheckYesToDoll()
	{
		return generalJSON["doll-yes"]!=null;
	}
	
	public static void LoadGeneral()
	{
		string folder = Application.persistentDataPath + "/localuser/";
		
		if(!System.IO.Directory.Exists(folder))
		{
			System.IO.Directory.CreateDirectory(folder);
		}
		
		// With no save file, progress starts as an empty object.
		if( System.IO.File.Exists( folder + "/SaveGame.json" ) )
		{
			generalJSON = SimpleJSON.JSONNode.LoadFromFile(folder + "/SaveGame.json") as JSONClass;
		}
		else
		{
			generalJSON = new JSONClass();
		}
	}
	
	public static void SaveGeneral()
	{
		string folder = Application.persistentDataPath + "/localuser/";
		
		if(!System.IO.Directory.Exists(folder))
		{
			System.IO.Directory.CreateDirectory(folder);
		}
		
		Debug.Log(generalJSON);
		generalJSON.SaveToFile(folder + "/SaveGame.json");
	}

	/// <summary>
	/// Removes ToyManager's callbacks and restores the session fields to their initial values;
	/// generalJSON and the saved file stay as they are.
	/// </summary>
	public static void Reset()
	{
		ToyManager.instance.RemoveCallbacks();

		ShowConnectionPopup = true;
		CurrentLumiereHint = 0;
		CurrentCogsworthHint = 0;
		CurrentFloorDesign = 0;

		CogsworthIntroPlayed = false;
		LumiereIntroPlayed = false;
		PottsIntroPlayed = false;

		LoadedConnectDrawing = "chip";
		LoadedCodingBook = "book_1";

		DollOfflineMode = false;
	}
}
