/*
 * Splits text into lines shorter than a given length at word boundaries. Anything between < and >
 * is kept together on the current line and is not counted toward the length.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace TelnoRen.Present.Report {
    class TextUtils {
        public static String[] Wrap(String text, int maxLength) {
            // Replace some characters so the words get split at word boundaries:
            text = text.Replace("\n", " ");
            text = text.Replace("\r", " ");
            text = text.Replace(".", ". ");
            text = text.Replace(">", "> ");
            text = text.Replace("\t", " ");
            text = text.Replace(",", ", ");
            text = text.Replace(";", "; ");
            text = text.Replace("<br>", " ");
            text = text.Replace(" ", " ");

            // Create result arraylist and set some init values:
            string[] words = text.Split(new char[] { ' ' });
            int currentLength = 0;
            // This is only the initial capacity. A maxLength of 0 throws DivideByZeroException
            // here.
            ArrayList result = new ArrayList(text.Length / maxLength);
            String currentLine = "";
            bool inTag = false;

            // Parse all words, creating new lines in the result collection:
            foreach (string word in words) {
                if (word.Length > 0) {
                    // A word starting with < opens a tag. Its words are appended with no length
                    // check and without updating currentLength until a word containing > closes
                    // it.
                    if (word.Substring(0, 1) == "<") {
                        inTag = true;
                    }
                    if (inTag) {
                        if (currentLine.EndsWith(".")) {
                            currentLine += word;
                        }
                        else {
                            currentLine = currentLine + " " + word;
                        }
                        if (word.IndexOf(">") > -1) {
                            inTag = false;
                        }
                    }
                    else {
                        // Each word costs its length plus one for the leading space, so every line
                        // starts with a space. Example with maxLength 10 and "ab cd efgh": " ab"
                        // (3), then " ab cd" (6); for efgh, 6+5=11 is not under 10, so the lines
                        // are " ab cd" and "efgh".
                        if ((currentLength + word.Length + 1) < maxLength) {
                            // Add the current word to the line
                            currentLine = currentLine + " " + word;
                            currentLength += word.Length + 1;
                        }
                        else {
                            // Create a new line with the word
                            result.Add(currentLine);
                            currentLine = word;
                            currentLength = word.Length;
                        }
                    }
                }
            }
            if (currentLine != "") {
                result.Add(currentLine);
            }
            // Return result:
            String[] resultArray = new String[result.Count];
            result.CopyTo(resultArray, 0);
            return resultArray;
        }
    }
}
