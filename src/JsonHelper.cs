/*
 * Lets JsonUtility, which cannot parse a top-level JSON array, read and write arrays by wrapping
 * them in an object with one Items field.
 */
using System;
using UnityEngine;

public static class JsonHelper
{
	public static T[] FromJson<T>(string json)
	{
		Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
		return wrapper.Items;
	}

	public static string ToJson<T>(T[] array)
	{
		Wrapper<T> wrapper = new Wrapper<T>();
		wrapper.Items = array;
		return JsonUtility.ToJson(wrapper);
	}

	public static string ToJson<T>(T[] array, bool prettyPrint)
	{
		Wrapper<T> wrapper = new Wrapper<T>();
		wrapper.Items = array;
		return JsonUtility.ToJson(wrapper, prettyPrint);
	}

	/// <summary>
	/// Turns a bare array string into the wrapped form FromJson expects, e.g. [1,2] becomes
	/// {"Items":[1,2]}.
	/// </summary>
	public static string FixJson(string value)
	{
		return "{\"Items\":" + value + "}";
	}

	[Serializable]
	private class Wrapper<T>
	{
		public T[] Items;
	}

}
