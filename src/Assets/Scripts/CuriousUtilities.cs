using System;
using UnityEngine;
using UnityEngine.UI;

// Small helpers, called both as static methods and as extension methods.
public static class CuriousUtilities
{
	/// <summary>
	/// Color is a struct, so this returns a changed copy; the caller must use the result.
	/// </summary>
	public static Color SetAlpha(this Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	public static void SetAlpha(this tk2dBaseSprite sprite, float alpha)
	{
		// The color property hands back a copy, so it has to be assigned back.
		sprite.color = sprite.color.SetAlpha(alpha);
	}

	public static void SetLocalPosX(this Transform t, float x, bool relative = false)
	{
		Vector3 p = t.localPosition;
		t.localPosition = new Vector3(relative ? p.x + x : x, p.y, p.z);
	}

	public static void SetLocalPosZ(this Transform t, float z)
	{
		Vector3 p = t.localPosition;
		t.localPosition = new Vector3(p.x, p.y, z);
	}

	public static void SetPosZ(this Transform t, float z)
	{
		Vector3 p = t.position;
		t.position = new Vector3(p.x, p.y, z);
	}

	/// <summary>
	/// Sets the object itself and every descendant.
	/// </summary>
	public static void SetLayerRecursive(this GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
		{
			child.gameObject.SetLayerRecursive(layer);
		}
	}

	// The first descendant with that name, depth first; null when there is none.
	public static GameObject FindInChildren(this GameObject go, string name)
	{
		foreach (Transform child in go.transform)
		{
			if (child.name == name) return child.gameObject;
			GameObject found = child.gameObject.FindInChildren(name);
			if (found != null) return found;
		}
		return null;
	}

	// Width of the message in the text's font and size: the sum of its characters' advances.
	public static float CalculateLengthOfMessage(Text text, string message)
	{
		float length = 0f;
		CharacterInfo info;
		// Glyphs must be requested first, or GetCharacterInfo can miss them on a dynamic font;
		// characters still missing add nothing.
		text.font.RequestCharactersInTexture(message, text.fontSize);
		foreach (char c in message)
		{
			if (text.font.GetCharacterInfo(c, out info, text.fontSize)) length += info.advance;
		}
		return length;
	}

	public static int ToUnixTimestamp()
	{
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
