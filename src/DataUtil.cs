/*
 * Reads typed values out of string-keyed object dictionaries, converts GSData trees into plain
 * dictionaries, and renders dictionaries and lists as text for logging. Every TryGet method
 * follows one pattern. A null dictionary, a missing key or a null value returns false with a
 * default out value and logs nothing. A value of a type the method does not accept is logged as an
 * error and also returns false. The numeric getters other than TryGetDouble also accept a double
 * and narrow it to the requested type. The printing methods run the getters over each value as a
 * consistency check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

public static class DataUtil
{
    // for now putting whatever data type is needed that is not of type Int or String

    // Bool
    public static bool TryGetBool(IDictionary<string, object> data, string key, out bool value)
    {
        if(data != null)
        { 
            object valueAsObj;
        
            if (data.TryGetValue(key, out valueAsObj))
            {
                if (valueAsObj != null)
                {
                    if (valueAsObj is bool)
                    {
                        value = (bool) valueAsObj;
                        return true;
                    }

                    Debug.LogError("TryGetBool do not have a way to cast value of key " + key + " with type " + valueAsObj.GetType());
                }
            }
        }

        // This line is reached for a null dictionary, a missing key, a null value or a logged type
        // mismatch.
        value = false;
        return false;
    }

    /// <summary>
    /// Accepts a boxed int directly, or a double truncated toward zero, so 3.9 gives 3 and -3.9
    /// gives -3. A long, a float or any other type is logged and rejected.
    /// </summary>
    public static bool TryGetInt(IDictionary<string, object> data, string key, out int value)
    {
        if (data != null)
        {
            object valueAsObject;

            if (data.TryGetValue(key, out valueAsObject) && valueAsObject != null)
            {
                if (valueAsObject is int)
                {
                    try
                    {
                        value = (int) valueAsObject;
                        return true;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("TryGetInt failed to cast value of key " + key + " with type " + valueAsObject.GetType());
                    }
                }
                else if (valueAsObject is double)
                {
                    try
                    {
                        double valueAsDouble = (double) valueAsObject;
                        value = (int) valueAsDouble;
                        return true;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("TryGetInt failed to cast value of key " + key + " with type " + valueAsObject.GetType());
                    }
                }
                else
                {
                    Debug.LogError("TryGetInt do not have a way to cast value of key " + key + " with type " + valueAsObject.GetType());
                }
            }
        }

        value = 0;
        return false;
    }

    // Double
    public static bool TryGetDouble(IDictionary<string, object> data, string key, out double value)
    {
        if (data != null)
        {
            object valueAsObject;

            if (data.TryGetValue(key, out valueAsObject))
            {
                if (valueAsObject != null)
                {
                    if (valueAsObject is double)
                    {
                        try
                        {
                            value = (double) valueAsObject;
                            return true;
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("TryGetDouble failed to cast value of key " + key + " with type " + valueAsObject.GetType());
                        }
                    }
                    else
                    {
                        Debug.LogError("TryGetDouble do not have a way to cast value of key " + key + " with type " + valueAsObject.GetType());
                    }
                }
            }
        }

        value = 0.0;
        return false;
    }

    /// <summary>
    /// Accepts a boxed float, or a double narrowed to float, so 0.1 becomes the nearest float
    /// value. An int or long is logged and rejected.
    /// </summary>
    public static bool TryGetFloat(IDictionary<string, object> data, string key, out float value)
    {
        if (data != null)
        {
            object valueAsObject;

            if (data.TryGetValue(key, out valueAsObject) && valueAsObject != null)
            {
                if (valueAsObject is float)
                {
                    try
                    {
                        value = (float) valueAsObject;
                        return true;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("TryGetDouble failed to cast value of key " + key + " with type " + valueAsObject.GetType());
                    }
                }
                else if (valueAsObject is double)
                {
                    try
                    {
                        // cast it as double first and assign it to a float now
                        double valueAsDouble = (double) valueAsObject;
                        value = (float) valueAsDouble;
                        return true;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("TryGetDouble failed to cast value of key " + key + " with type " + valueAsObject.GetType());
                    }
                }
                else
                {
                    Debug.LogError("TryGetDouble do not have a way to cast value of key " + key + " with type " + valueAsObject.GetType());
                }
            }
        }

        value = 0.0f;
        return false;
    }

    //Long
    public static bool TryGetLong(IDictionary<string, object> data, string key, out long value)
    {
        if (data != null)
        {
            object valueAsObject;

            if (data.TryGetValue(key, out valueAsObject) && valueAsObject != null)
            {
                if (valueAsObject is long)
                {
                    try
                    {
                        value = (long) valueAsObject;
                        return true;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("TryGetLong failed to cast value of key " + key + " with type " + valueAsObject.GetType());
                    }
                }
                else if (valueAsObject is double)
                {
                    try
                    {
                        double valueAsDouble = (double) valueAsObject;
                        value = (long) valueAsDouble;
                        return true;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("TryGetLong failed to cast value of key " + key + " with type " + valueAsObject.GetType());
                    }
                }
                else
                {
                    Debug.LogError("TryGetLong do not have a way to cast value of key " + key + " with type " + valueAsObject.GetType());
                }
            }
        }

        value = 0;
        return false;
    }

    /// <summary>
    /// Only an actual string is accepted. Numbers are not converted to text, so a value of 42 is
    /// logged and yields null.
    /// </summary>
    public static bool TryGetString(IDictionary<string, object> data, string key, out string value)
    {
        if (data != null)
        {
            object valueAsObject;

            if (data.TryGetValue(key, out valueAsObject) && valueAsObject != null)
            {

                if (valueAsObject is string)
                {
                    value = (string) valueAsObject;
                    return true;
                }
                else
                {
                    Debug.LogError("TryGetString do not have a way to cast value of key " + key + " with type " + valueAsObject.GetType());
                }
            }
        }

        value = null;
        return false;
    }

    // Dictionary
    public static bool TryGetDictionary(IDictionary<string, object> data, string key, out IDictionary<string, object> value)
    {
        if (data != null)
        {
            object valueAsObject;

            if (data.TryGetValue(key, out valueAsObject))
            {
                if (valueAsObject != null)
                {
                    if (valueAsObject is IDictionary<string, object>)
                    {
                        value = (IDictionary<string, object>) valueAsObject;
                        return true;
                    }
                    Debug.LogError("TryGetDictionary do not have a way to cast value of key " + key + " with type " + valueAsObject.GetType());
                }
            }
        }

        value = null;
        return false;
    }
    
    //List
    public static bool TryGetList(IDictionary<string, object> data, string key, out IList<object> value)
    {
        if (data != null)
        {
            object valueAsObject;

            if (data.TryGetValue(key, out valueAsObject) && valueAsObject != null)
            {
                if (valueAsObject is IList<object>)
                {
                    value = (IList<object>) valueAsObject;
                    return true;
                }
                
                Debug.LogError("TryGetList do not have a way to cast value of key " + key + " with type " + valueAsObject.GetType());
            }
        }

        value = null;
        return false;
    }

    /// <summary>
    /// The stored value must itself be typed as a list of dictionaries. A List&lt;object&gt; whose
    /// items are all dictionaries does not match and is logged. Such data needs TryGetList plus a
    /// check on each item.
    /// </summary>
    public static bool TryGetListOfDictionary(IDictionary<string, object> data, string key,  out IList<IDictionary<string, object>> value)
    {
        if (data != null)
        {
            object valueAsObject;

            if (data.TryGetValue(key, out valueAsObject) && valueAsObject != null)
            {

                if (valueAsObject is IList<IDictionary<string, object>>)
                {
                    value = (IList<IDictionary<string, object>>) valueAsObject;
                    return true;
                }

                Debug.LogError("TryGetListOfDictionary do not have a way to cast value of key " + key + " with type " + valueAsObject.GetType());
            }
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Returns null for a null GSData or a null BaseData. Otherwise it builds a new dictionary and
    /// recurses into every value that is itself GSData, so nested objects come back as
    /// dictionaries. All other values, including lists, are added unchanged.
    /// </summary>
    public static IDictionary<string, object> GSDataToDictionary(GSData gsData)
    {
        // This is needed, since the value we're receiving from systemData.BaseData is a IDictionary<string, object>
        // I needed to convert this into IDictionary<string, object> so that we can reuse code
        // that were made to read Dictionary from Hashtable

        if (gsData == null)
        {
            return null;
        }

        IDictionary<string, object> dataAsDict = gsData.BaseData;

        if (dataAsDict == null)
        {
            return null;
        }

        // A fresh Dictionary is filled so that this method never modifies the GSData's own
        // BaseData.
        IDictionary<string, object> newDict = new Dictionary<string, object>();

        foreach (KeyValuePair<string, object> kvp in dataAsDict)
        {
            // A nested GSData whose BaseData is null is stored as a null value under its key.
            if (kvp.Value is GSData)
            {
                IDictionary<string, object> convertedDict = GSDataToDictionary((GSData) kvp.Value);
                newDict.Add(kvp.Key, convertedDict);
            }
            else
            {
                newDict.Add(kvp.Key, kvp.Value);
            }
        }
        
        return newDict;
    }

    // Logging Functions
    public static string PrintListToString(List<object> list)
    {
        if (list == null)
        {
            return string.Empty;
        }
        
        string result = " [ ";
        
        foreach (object obj in list)
        {
            if (obj is IDictionary<string, object>)
            {
                result += PrintDictionaryToString((IDictionary<string, object>) obj) + ", ";
            }
            else if (obj is List<object>)
            {
                result += PrintListToString((List<object>) obj) + ", ";
            }
            else
            {
                result += PrintObjectToString(obj) + ", ";
            }
        }

        result += " ] ";
        return result;
    }

    /// <summary>
    /// Returns an empty string for a null dictionary. Each entry is formatted as key:value followed
    /// by ", ", so {"k": 5} prints " {  k:&lt;System.Int32&gt;5,  } ". Nested dictionary and
    /// List&lt;object&gt; values recurse.
    /// </summary>
    public static string PrintDictionaryToString(IDictionary<string, object> dictionary)
    {
        if(dictionary == null)
        {
            return string.Empty;
        }

        string result = " { ";
        //I'm doing an exhaustive search for different type and casting it accordingly

        foreach(KeyValuePair<string, object> pair in dictionary)
        {
            if(pair.Value is IDictionary<string, object>)
            {
                string dictAsString = PrintDictionaryToString((IDictionary<string, object>) pair.Value);
                result += " " + pair.Key + ":" + dictAsString + ", ";

                // After printing, each value is also read back through the matching TryGet method
                // as a check. The value read is discarded and only a failure is logged, so the
                // returned text is unaffected.
                IDictionary<string, object> valueAsDictionary;
                if (!TryGetDictionary(dictionary, pair.Key, out valueAsDictionary))
                {
                    Debug.LogError("failed to extract dictionary value from key: " + pair.Key);
                }
            }
            else if (pair.Value is List<object>)
            {
                // List entries end with "," without the trailing space that the other branches
                // add.
                result += " " + pair.Key + ":" + PrintListToString((List<object>)pair.Value) + ",";
            }
            else
            {
                result += " " + pair.Key + ":" + PrintObjectToString(pair.Value) + ", ";

                // Null values print as "null" and skip the check, since every TryGet method
                // returns false for null.
                if (pair.Value == null)
                {
                    continue;
                }
                
                if (pair.Value is string)
                {
                    string valueAsString;
                    if (!TryGetString(dictionary, pair.Key, out valueAsString))
                    {
                        Debug.LogError("failed to extract string value from key: " + pair.Key);
                    }

                    continue;
                }

                // The checks run in the order string, long, double, float, int, bool, and each one
                // stops at its match. A value of any other type, such as a char, is printed but
                // not checked.
                if (pair.Value is long)
                {
                    long valueAsLong;
                    if (!TryGetLong(dictionary, pair.Key, out valueAsLong))
                    {
                        Debug.LogError("failed to extract long value from key: " + pair.Key);
                    }

                    continue;
                }

                if (pair.Value is double)
                {
                    double valueAsDouble;
                    if (!TryGetDouble(dictionary, pair.Key, out valueAsDouble))
                    {
                        Debug.LogError("failed to extract double value from key: " + pair.Key);
                    }
                    
                    continue;
                }

                if (pair.Value is float)
                {
                    float valueAsFloat;
                    if (!TryGetFloat(dictionary, pair.Key, out valueAsFloat))
                    {
                        Debug.LogError("failed to extract float value from key: " + pair.Key);
                    }

                    continue;
                }

                if (pair.Value is int)
                {
                    int valueAsInt;
                    if (!TryGetInt(dictionary, pair.Key, out valueAsInt))
                    {
                        Debug.LogError("failed to extract int value from key: " + pair.Key);
                    }

                    continue;
                }

                if (pair.Value is bool)
                {
                    bool valueAsBool;
                    if (!TryGetBool(dictionary, pair.Key, out valueAsBool))
                    {
                        Debug.LogError("failed to extract bool value from key: " + pair.Key);
                    }

                    continue;
                }
            }
        }

        result += " } ";
        return result;
    }

    public static string PrintObjectToString(object value)
    {
        // A null value prints as "null". Otherwise the output is the type name in angle brackets
        // followed by ToString: 5 gives "<System.Int32>5".
        if (value == null)
        {
            return "null";
        }
        Type type = value.GetType();
        string output =  "<" + type + ">" + value;
        return output;
    }
}
