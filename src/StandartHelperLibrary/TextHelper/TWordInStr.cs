/*
 * Splits a string into words at any of a set of separator characters and serves them by index. All
 * the work happens once in the constructor: leading separators are stripped, each run of
 * separators ends one word and starts the next, and separators at the end add nothing, so no word
 * is empty. Word then reads the stored list and answers "#Err" for any index outside
 * 0..CountWords-1.
 */
using System;
using System.Collections.Generic;

namespace StandartHelperLibrary.TextHelper
{
    public class TWordInStr
    {
        private List<String> MatrixWords = new List<string>();
        private int countWords;
        public int CountWords
        {
            get {
                return this.countWords;
            }
        }

        public TWordInStr(string Str, params char[] Separation)
        {
            GetWords(Str, Separation);
        }

        /// <summary>
        /// Two-separator form; both constructors end in GetWords with the same char array.
        /// </summary>
        public TWordInStr(string Str, char Separation1 = ' ', char Separation2 = '\t')
        {
            char[] Separation = new char[2] { Separation1, Separation2 };
            GetWords(Str, Separation);
        }

        private bool CompareWithSeparation(char Letter, params char[] Separation)
        {
            foreach (char separationItem in Separation)
                if (separationItem == Letter) return true;
            return false;
        }

        private string DeleteSeparatorInStart(string Str, params char[] Separation)
        {
            // Repeats passes over the separator set until one removes nothing, so a mixed run such
            // as tab, dot, tab is stripped completely.
            bool stripped = true;
            while (stripped)
            {
                stripped = false;
                foreach (char separationItem in Separation)
                    if ((Str.Length > 0) && (Str[0] == separationItem))
                    {
                        Str = Str.Remove(0, 1);
                        stripped = true;
                    }
            }
            return Str;
        }

        private void GetWords(string Str, params char[] Separation)
        {
            try
            {
                int CountWords = 1;
                string cutString = "";
                // Slot 0 exists before any character is read; for empty input it stays while the
                // count becomes 0, so Word(0) still returns "#Err".
                MatrixWords.Add(cutString);
                Str = DeleteSeparatorInStart(Str, Separation);

                if (Str.Length == 0) CountWords = 0;
                for (int i = 0; i < Str.Length; i++)
                {
                    if (CompareWithSeparation(Str[i], Separation))
                    {
                        bool endOfStr = false;
                        do
                        {
                            // Skips the whole run of separators; reaching the end stops the split,
                            // so "a." holds one word.
                            i++;
                            if (i >= Str.Length)
                            {
                                if (i == 1)
                                    CountWords = 0;
                                endOfStr = true;
                                break;
                            }

                            if ((CompareWithSeparation(Str[i], Separation) == false)
                                && (i != 1))
                                break;
                        } while (i != 1);

                        if (endOfStr) break;
                        if (i == 1) CountWords = 0;

                        // Opens the next word, whose first character is appended just below:
                        // "a..b" split on '.' gives "a" and "b".
                        CountWords++;
                        MatrixWords.Add(cutString);
                    }
                    MatrixWords[CountWords - 1] = MatrixWords[CountWords - 1] + Str[i].ToString();
                }
                countWords = CountWords;
            }
            catch
            {
                // A null Str ends here, because DeleteSeparatorInStart reads its Length; the count
                // is zeroed and the Unity application is asked to quit.
                countWords = 0;
                UnityEngine.Application.Quit();
            }
        }

        public string Word(int IndexWord)
        {
            if (IndexWord >= 0 && countWords > IndexWord)
                return MatrixWords[IndexWord];
            return "#Err";
        }
    }
}
