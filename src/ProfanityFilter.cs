/*
 * A Unity component that loads a one-word-per-line list from badWords.txt in the config folder on
 * Start, then checks names against it. containBadWord lowercases the name and strips spaces. It
 * then tests each listed word against both a letters-only form and the space-stripped form,
 * returning the first word found or null.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ProfanityFilter : MonoBehaviour
{
    private List<string> _badWords;

    private List<string> LoadBadWordsFromFile()
    {
        string fileName = "badWords.txt";
        string configFolder = Game.configController.GetConfigFolderPath();
        string fullPath = Path.Combine(configFolder, fileName);
        List<string> words = new List<string>();

        // on some platforms the config folder is only reachable through a URL
        if (fullPath.Contains("://") || fullPath.Contains(":///"))
        {
            WWW request = new WWW(fullPath);
            while (!request.isDone)
            {
            }

            using (StreamReader reader = new StreamReader(new MemoryStream(request.bytes)))
            {
                while (!reader.EndOfStream)
                {
                    words.Add(reader.ReadLine());
                }
            }
        }
        else
        {
            using (StreamReader reader = new StreamReader(fullPath))
            {
                while (!reader.EndOfStream)
                {
                    words.Add(reader.ReadLine());
                }
            }
        }

        return words;
    }

    void Start()
    {
        _badWords = LoadBadWordsFromFile();
        Debug.Log("ProfanityFilter - Length = " + _badWords.Count);
    }

    void Test(string test)
    {
        Debug.LogWarning("PF - test word: " + test + " and find match of [" + containBadWord(test) + "]");
    }

    public string containBadWord(string name)
    {
        if (name == null)
        {
            return null;
        }

        // _badWords is filled in Start, so calling before then throws in the foreach. Only the
        // name is lowercased; list entries are compared as they are. Example: "Ab C1d" becomes
        // "abc1d", with letters-only "abcd".
        name = name.ToLower();
        name = name.Replace(" ", string.Empty);
        string lettersOnly = normalizeName(name);

        foreach (string badWord in _badWords)
        {
            // Empty lines must be skipped, because every string contains "" and would match at
            // once.
            if (badWord == null || badWord.Length == 0)
            {
                continue;
            }

            // The letters-only form catches words broken up by digits or punctuation; the next
            // check catches entries that themselves contain non-letters.
            if (lettersOnly.Contains(badWord))
            {
                return badWord;
            }

            if (name.Contains(badWord))
            {
                return badWord;
            }
        }

        return null;
    }

    /// <summary>
    /// Keeps only characters for which char.IsLetter is true, lowercased, in their original order.
    /// Example: "x-1y" gives "xy".
    /// </summary>
    private string normalizeName(string name)
    {
        if (name == null)
        {
            return null;
        }

        char[] letters = new char[name.Length];
        int count = 0;
        foreach (char ch in name)
        {
            if (char.IsLetter(ch))
            {
                letters[count++] = char.ToLower(ch);
            }
        }

        return new string(letters, 0, count);
    }
}
