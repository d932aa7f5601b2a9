using System;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Transform string to sentence case
        /// </summary>
        public static string ToSentenceCase(this string s)
        {
            // Capitalises the first letter of the text and the first letter after each '.', '!' or
            // '?', leaving every other character as it is. For example, "hi. ok? yes" becomes "Hi.
            // Ok? Yes". char.ToUpper uses the current culture, and a null string throws.
            bool nextLetterCapital = true;

            var stringBuilder = new System.Text.StringBuilder(s.Length);
            foreach (var c in s)
            {
                if (nextLetterCapital && char.IsLetter(c))
                {
                    stringBuilder.Append(char.ToUpper(c));
                    nextLetterCapital = false;
                }
                else
                {
                    stringBuilder.Append(c);
                }

                switch (c)
                {
                    case '.':
                    case '!':
                    case '?':
                        nextLetterCapital = true;
                        break;
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Transform string to formatted string
        /// </summary>
        public static FormattedString GetFormattedString(this string text, double defaultFontSize)
        {
            // Two asterisks mark bold and one underscore marks italic, with no nesting. Whichever
            // marker comes first wins, and markers inside it stay as literal text. For example,
            // "Pay **now** or _later_" gives "Pay ", bold "now", " or ", italic "later".
            const string markupBold = "**";
            const string markupItalic = "_";

            var resultString = new FormattedString();
            string remainingString = text;

            // A null, empty or whitespace-only remainder ends the loop. Trailing whitespace after
            // the last closing marker is therefore dropped, and null text gives an empty result.
            while (!string.IsNullOrWhiteSpace(remainingString))
            {
                try
                {
                    var indexOfNextBoldText = remainingString.IndexOf(markupBold, StringComparison.Ordinal);
                    var indexOfNextItalicText = remainingString.IndexOf(markupItalic, StringComparison.Ordinal);

                    // An unclosed marker makes the closing IndexOf return -1, so Substring throws
                    // and the catch below replaces every span built so far.
                    if (indexOfNextItalicText >= 0 && (indexOfNextItalicText < indexOfNextBoldText || indexOfNextBoldText < 0))
                    {
                        if (indexOfNextItalicText > 0)
                        {
                            //Add text before beginning of italic markup
                            string textWithoutFormatting = remainingString.Substring(0, indexOfNextItalicText);
                            resultString.Spans.Add(new Span { Text = textWithoutFormatting });
                        }

                        //Remove text before and including beginning markup
                        remainingString = remainingString.Substring(indexOfNextItalicText + 1);
                        //Get end of markup location
                        var length = remainingString.IndexOf(markupItalic, StringComparison.Ordinal);
                        //Get italic text
                        string italicText = remainingString.Substring(0, length);
                        resultString.Spans.Add(new Span { Text = italicText, FontAttributes = FontAttributes.Italic, FontSize = defaultFontSize });
                        //Cut markup space from string
                        remainingString = remainingString.Substring(length + 1);
                    }
                    else if (indexOfNextBoldText >= 0)
                    {
                        //Get text before beginning of bold markup
                        if (indexOfNextBoldText > 0)
                        {
                            //Add text before beginning of bold markup
                            string textWithoutFormatting = remainingString.Substring(0, indexOfNextBoldText);
                            resultString.Spans.Add(new Span { Text = textWithoutFormatting });
                        }

                        //Remove text before and including beginning markup
                        remainingString = remainingString.Substring(indexOfNextBoldText + markupBold.Length);
                        //Get end of markup location
                        var length = remainingString.IndexOf(markupBold, StringComparison.Ordinal);
                        //Get bold text
                        string boldText = remainingString.Substring(0, length);
                        resultString.Spans.Add(new Span { Text = boldText, FontAttributes = FontAttributes.Bold, FontSize = defaultFontSize });
                        //Cut markup space from string
                        remainingString = remainingString.Substring(length + markupBold.Length);
                    }
                    else
                    {
                        resultString.Spans.Add(new Span { Text = remainingString, FontSize = defaultFontSize });
                        break;
                    }
                }
                catch (Exception)
                {
                    // Falls back to the whole original text as one plain span, markers included.
                    resultString = new FormattedString();
                    resultString.Spans.Add(new Span { Text = text, FontSize = defaultFontSize });
                    break;
                }
            }

            return resultString;
        }

        /// <summary>
        /// Add zero-width space after each character
        /// This will allow long words to split over 
        /// multiple lines when rendering
        /// </summary>
        /// <returns>The zero with spaces.</returns>
        /// <param name="value">Value.</param>
        public static string AddZeroWidthSpaces(this string value)
        {
            return System.Text.RegularExpressions.Regex.Replace(value, ".", "$0\u200B");
        }

        /// <summary>
        /// Remove zero-width spaces again
        /// </summary>
        /// <returns>The zero width spaces.</returns>
        /// <param name="value">Value.</param>
        public static string RemoveZeroWidthSpaces(this string value)
        {
            // Also strips any zero-width spaces that were in the text before AddZeroWidthSpaces.
            return value.Replace("\u200B", "");
        }
    }
}
