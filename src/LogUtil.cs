/*
 * Turns log text into pages of entries. "|PAGE|" separates pages, and each page is split on
 * newlines. Each line becomes its own entry unless a "|NOBREAK|" line joins it to the one before.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class LogUtil
{
    /// Splits log text into pages and breaks
    public static string[][] SplitLogText(string content)
    {
        List<string[]> processedContent = new();
        string[] pages = content.Split("|PAGE|");
        // Pages and lines are trimmed, which also drops a '\r' left by CRLF line endings.
        foreach (var page in pages.Select(s => s.Trim()))
        {
            // Page string is something like:
            // "LINE_1\n
            //  LINE_2\n
            //  |NOBREAK|\n
            //  LINE_3\n
            //  LINE_4\n
            //  |NOBREAK|\n
            //  LINE_5\n
            //  LINE_6"
            List<string> processedPage = new();
            string[] pageLines = page.Split("\n").Select(s => s.Trim()).ToArray();
            string current = null;
            for (int i = 0; i < pageLines.Length; i++)
            {
                // Flushes the entry being built. A blank line or "|BREAK|" ends an entry without
                // starting one, so nothing is added when nothing is pending.
                void PushCurrent()
                {
                    if (current == null) return;
                    processedPage.Add(current);
                    current = null;
                }

                switch (pageLines[i])
                {
                    case "|NOBREAK|":
                        continue;
                    case "":
                    case "|BREAK|":
                        PushCurrent();
                        continue;
                    default:
                        // A line after "|NOBREAK|" is joined to the pending entry with a newline,
                        // so "A", "|NOBREAK|", "B" gives the single entry "A\nB". With nothing
                        // pending, it starts a new entry.
                        if (i > 0 && pageLines[i - 1] == "|NOBREAK|")
                        {
                            current = current != null ? string.Join("\n", current, pageLines[i]) : pageLines[i];
                            continue;
                        }
                        break;
                }

                PushCurrent();
                current = pageLines[i];
            }
            if (current != null)
            {
                processedPage.Add(current);
            }
            // Pages that end up with no entries, such as from empty input, are left out.
            if (processedPage.Count > 0)
            {
                processedContent.Add(processedPage.ToArray());
            }
        }
        return processedContent.ToArray();
    }
}
