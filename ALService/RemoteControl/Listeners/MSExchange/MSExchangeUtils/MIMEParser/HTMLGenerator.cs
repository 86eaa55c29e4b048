/*
 * Converts plain text to minimal HTML and pulls plain text back out of an HTML body. GenerateHTML
 * escapes the text, turns line breaks into br tags and wraps it in html and body tags.
 * TextFromHTML runs the HTML one character at a time through a state machine in a fresh
 * HTMLParsingData. Content before the body start tag is dropped, each tag becomes a space, style
 * and script content is skipped, and parsing stops at the body end tag. HTML entities are decoded
 * at the end.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;


namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    class HTMLGenerator
    {
        /// <summary>
        /// ReadingText keeps characters, ReadingStartTag and ReadingEndTag collect a tag name,
        /// WaitingEndTag discards style or script content, and WaitingBody discards everything
        /// before the body start tag.
        /// </summary>
        private enum CurStepState
        {
            ReadingStartTag,
            ReadingEndTag,
            ReadingText,
            WaitingEndTag,
            FirstTagSymbol,
            FirstTagClosingSymbol,
            WaitingBody,
            None
        }
        /// <summary>
        /// Example: "a&lt;b" becomes
        /// "&lt;html&gt;&lt;body&gt;a&amp;lt;b&lt;/body&gt;&lt;/html&gt;".
        /// </summary>
        public static string GenerateHTML(string text)
        {
            // Ampersand is escaped first so the "&" inside the "&gt;" and "&lt;" entities added
            // next is not escaped a second time. Only Environment.NewLine ("\r\n" on Windows)
            // becomes a line break; a lone "\n" stays as it is.
            string formatedText = text.Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;").Replace(Environment.NewLine, "<br/>");

            return "<html><body>" + formatedText + "</body></html>";
        }

        public static string EmptyHTML()
        {
            return "<html><body></body></html>";
        }

        /// <summary>
        /// Returns text inside HTML body.
        /// </summary>
        /// <param name="html">HTML</param>
        /// <returns>Text</returns>
        public static string TextFromHTML(string html)
        {
            // The parser keeps its progress in instance fields, so each call needs its own
            // instance.
            HTMLParsingData data = new HTMLParsingData();

            return data.GetTextFromHTML(html);
        }

        class HTMLParsingData
        {
            /// <summary>
            /// Parsing starts in WaitingBody, so nothing ahead of the body start tag reaches the
            /// text unless a style or script end tag comes first; that always switches to
            /// ReadingText.
            /// </summary>
            private CurStepState pState = CurStepState.WaitingBody;
            private CurStepState pOldState = CurStepState.None;
            private bool wasTagSpace = false;
            private StringBuilder pCurTag = new StringBuilder();
            private StringBuilder pText = new StringBuilder();

            /// <summary>
            /// Each assignment moves the current state into pOldState. Setting OldState alone
            /// leaves pState alone. CloseTag uses this pair to return to the state in force before
            /// the tag began.
            /// </summary>
            private CurStepState State
            {
                get { return pState; }
                set { pOldState = pState; pState = value; }
            }
            private CurStepState OldState
            {
                get { return pOldState; }
                set { pOldState = value; }
            }

            /// <summary>
            /// Tag names are compared to these without regard to case.
            /// </summary>
            private static string[] SKIPTAGS = {"style", "script"};
            private static string PROCESSTAG = "body";

            public string GetTextFromHTML(string html)
            {
                // The last 14 characters are never read, so input of 14 characters or fewer gives
                // empty text. A true result means the body end tag was reached.
                for(int i=0; i<html.Length-14; ++i)
                    if (ReadSymbol(html[i]))
                        break;

                // Entities such as "&amp;" are decoded only after all text is gathered, so an
                // escaped "<" in the text never reaches the state machine as a tag.
                return HttpUtility.HtmlDecode(pText.ToString());
            }

            /// <summary>
            /// Appends a space for every tag closed, even before the body starts, so "a&lt;br&gt;b"
            /// yields "a b" and the result can begin with spaces. Returns true only for the body
            /// end tag. Trace for "&lt;body&gt;Hi&lt;/body&gt;": the start tag switches to
            /// ReadingText, "Hi" is kept, and the end tag returns true.
            /// </summary>
            private bool CloseTag()
            {
                string tag = pCurTag.ToString();
                wasTagSpace = false;
                pText.Append(' ');
                pCurTag = new StringBuilder();

                if (String.Compare(tag, PROCESSTAG, true) == 0)
                {
                    if (State == CurStepState.ReadingEndTag)
                        return true;

                    // Setting OldState makes the State = OldState below switch into ReadingText
                    // once the body start tag closes.
                    OldState = CurStepState.ReadingText;
                }

                foreach (string skipTag in SKIPTAGS)
                    if (String.Compare(tag, skipTag, true) == 0)
                    {
                        // A style or script start tag moves to WaitingEndTag, which discards
                        // content. The matching end tag returns to ReadingText. Other tags inside
                        // the skipped content fall through and return to WaitingEndTag.
                        switch (State)
                        {
                            case CurStepState.ReadingStartTag:
                                {
                                    State = CurStepState.WaitingEndTag;
                                    return false;
                                }
                            case CurStepState.ReadingEndTag:
                                {
                                    State = CurStepState.ReadingText;
                                    return false;
                                }
                        }
                    }

                // Returns to the state held before "<", such as ReadingText inside the body or
                // WaitingBody before it.
                State = OldState;

                return false;
            }

            /// <summary>
            /// Only ReadingText keeps characters as text. In a tag, characters are kept only up to
            /// the first space, so "&lt;p class=x&gt;" yields the name "p". wasTagSpace is cleared
            /// only in CloseTag.
            /// </summary>
            private void SaveSymbol(char ch)
            {
                switch (State)
                {
                    case CurStepState.ReadingText:
                        {
                            pText.Append(ch);
                            break;
                        }
                    case CurStepState.ReadingStartTag:
                    case CurStepState.ReadingEndTag:
                        {
                            if (ch == (' '))
                                wasTagSpace = true;

                            if (!wasTagSpace)
                                pCurTag.Append(ch);
                            
                            break;
                        }
                }
            }

            private bool ReadSymbol(char symbol)
            {
                switch (symbol)
                {
                    case ('<'):
                        {
                            // In ReadingStartTag or ReadingEndTag a further "<" is ignored and the
                            // current tag continues.
                            switch (State)
                            {
                                case (CurStepState.ReadingText):
                                case (CurStepState.WaitingEndTag):
                                case (CurStepState.WaitingBody):
                                case (CurStepState.None):
                                    {
                                        State = CurStepState.ReadingStartTag;
                                        break;
                                    }
                            }

                            break;
                        }
                    case ('/'):
                        {
                            switch (State)
                            {
                                case (CurStepState.ReadingStartTag):
                                    {
                                        // Only a "/" right after the "<" makes a closing tag; a
                                        // later one, as in type="text/css" or "<br/>", stays part
                                        // of the opening tag.
                                        if (pCurTag.Length > 0)
                                        {
                                            SaveSymbol(symbol);
                                            break;
                                        }
                                        // Restoring OldState before switching to ReadingEndTag
                                        // leaves OldState as the state before "<", not
                                        // ReadingStartTag, so CloseTag returns there.
                                        State = OldState;
                                        State = CurStepState.ReadingEndTag;
                                        break;
                                    }
                                case (CurStepState.FirstTagSymbol):
                                    {
                                        State = OldState;
                                        State = CurStepState.FirstTagClosingSymbol;
                                        break;
                                    }
                                default:
                                    {
                                        SaveSymbol(symbol);
                                        break;
                                    }
                            }

                            break;
                        }
                    case ('>'):
                        {
                            // A ">" outside a tag is not saved, so a raw ">" in the text is lost;
                            // "&gt;" survives because decoding happens after parsing.
                            switch (State)
                            {
                                case (CurStepState.ReadingStartTag):
                                case (CurStepState.ReadingEndTag):
                                    {
                                        return CloseTag();
                                    }
                            }

                            break;
                        }
                    case ('='):
                    default:
                        {
                            SaveSymbol(symbol);
                            break;
                        }
                }

                return false;
            }
        }
    }
}
