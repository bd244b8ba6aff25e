using System;
using UnityEngine;


//Unity's JsonUtility cannot persist an array, this utility class will wrap the array with a "Wrapper" object
//This can be used for converting a JSON file to an array or saving an array into JSON file
public static class JsonHelper
{
    /// <summary>
    /// Expects the array under a top-level "Items" field, for example {"Items":[...]}. A bare JSON
    /// array is not accepted by JsonUtility. T must be a type JsonUtility can serialize.
    /// </summary>
    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
        return wrapper.Items;
    }

    public static string ToJson<T>(T[] array)
    {
        // The output uses the same "Items" wrapper, so text written here reads back through
        // FromJson.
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

    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }
}
