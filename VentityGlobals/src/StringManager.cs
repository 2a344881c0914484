/*
 * Interns names into small integer indexes: each distinct name, matched regardless of case, gets
 * the next free index, and the first spelling seen is kept for display. GetStringIndex looks up or
 * assigns an index, while GetUserName maps an index back to that stored spelling; index 0 is
 * reserved for the empty string.
 */
using System;
using System.Collections.Generic;

namespace VentityGlobals
{
    [Serializable]
    public class StringManager
    {
        private int nextIndexValue;
        public int arraySize;
        private readonly Dictionary<int, string> normalizedNamesDictionary = new Dictionary<int, string>();
        private readonly Dictionary<string, int> NamesToIndexDictionary = new Dictionary<string, int>();

        public string[] UserVisibleText = new string[1000];

        //	 Name manager constructor.
        //	
        public StringManager()
        {
            //	Set the first entry to be an empty string
            UserVisibleText[0] = "";
            if (!NamesToIndexDictionary.TryGetValue("", out var value))
            {
                NamesToIndexDictionary.Add("", 0);
            }
            nextIndexValue = 1;
            arraySize = UserVisibleText.Length;
        }

        public int GetStringIndex(string value)
        {
            if (NamesToIndexDictionary.TryGetValue(value, out var result))
            {
                return (result);
            }

            // A new spelling of a known name reuses its index: after 'Speed' takes index 1,
            // 'SPEED' finds 'speed' and is cached under its own spelling too.
            string lower = value.ToLower();
            if (NamesToIndexDictionary.TryGetValue(lower, out result))
            {
                NamesToIndexDictionary.Add(value, result);
                return (result);
            }

            normalizedNamesDictionary.Add(nextIndexValue, lower);

            try
            {
                // The display array doubles when full, 1000 to 2000 and so on, copying entries so
                // earlier indexes stay valid.
                if (nextIndexValue >= arraySize)
                {
                    string[] previousText = UserVisibleText;
                    UserVisibleText = new string[arraySize * 2];
                    previousText.CopyTo(UserVisibleText, 0);
                    arraySize = arraySize * 2;
                }
            }
            catch (Exception)
            {
            }
            UserVisibleText[nextIndexValue] = value;

            NamesToIndexDictionary.Add(value, nextIndexValue);
            if (value != lower)
            {
                NamesToIndexDictionary.Add(lower, nextIndexValue);
            }

            result = (nextIndexValue);
            ++nextIndexValue;

            return result;
        }

        public string GetUserName(int index)
        {
            // Index 0 and unassigned indexes return null, even though slot 0 holds the empty
            // string.
            if (index > 0 && index < nextIndexValue)
            {
                return (UserVisibleText[index]);
            }
            return (null);
        }
    }
}
