/*
 * Shows dialogue as a speaker name box, the message text and two background images whose alpha
 * follows the user's dialog box setting. Text can be revealed letter by letter through a named
 * iTween value tween that calls onTypeLetter with a growing index. RichParser strips rich text
 * tags from the message once, and GetText then rebuilds a prefix of any length with the tags cut
 * to fit and the rest of the current word drawn transparent. The tween, CompleteTypeAnimation,
 * SetContext and OnDestroy share the tween name "typeLetters", and TypeWriting stays true from the
 * tween's start until the full text is shown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuavoTo
{
    public class GameTextUI : GNUIGameComponent
    {
        /// <summary>
        /// Stored in PlayerPrefs as 1 or 0; reading a missing key writes 0 and saves it, so the
        /// first read returns false.
        /// </summary>
        public static bool useBigFont {
            get {
                if (PlayerPrefs.HasKey("useBigFont"))
                {
                    return PlayerPrefs.GetInt("useBigFont") == 1;
                }
                else
                {
                    PlayerPrefs.SetInt("useBigFont", 0);
                    PlayerPrefs.Save();
                    return false;
                }
            }
            set {
                PlayerPrefs.SetInt("useBigFont", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
        /// <summary>
        /// Applied to context only in Init, so changing a size or useBigFont affects text boxes
        /// initialised afterwards.
        /// </summary>
        public static int bigFontSize = 34;
        public static int smallFontSize = 30;

        [SerializeField]
        private RectTransform speakerBox;
        [SerializeField]
        private Text speakerName;
        [SerializeField]
        public Text context;

        /// <summary>
        /// Starts false and nothing in this class sets it, so SetContext and RestartAnimation take
        /// their non-animated paths.
        /// </summary>
        bool UseTypeAnimation = false;

        public Image textbg, speakerbg;
        private const string TXT_BG = "textbg";
        private const string SPEAKER_BG = "speakerbg";

        private bool typeWriting;

        public bool TypeWriting {
            get {
                return this.typeWriting;
            }
        }

        public override void Init()
        {
            base.Init();
            SetSpeakerName("");
            SetContext("", false);

            // Background images not wired in the inspector are looked up by object name among all
            // child images, inactive ones included; a name not found leaves the field null, which
            // SetImgAlpha skips.
            if (!textbg || !speakerbg)
            {
                var images = GetComponentsInChildren<Image>(true).ToList();
                if (!textbg)
                    textbg = images.FirstOrDefault((Image img) => img.name == TXT_BG);
                if (!speakerbg)
                    speakerbg = images.FirstOrDefault((Image img) => img.name == SPEAKER_BG);
            }

            // Goes through the property setter, so both backgrounds take the saved alpha at once.
            dialogBoxAlpha = SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.DialogBoxAlpha;
            
            context.fontSize = useBigFont ? bigFontSize : smallFontSize;
        }

        void OnDestroy() {
            iTween.StopByName("typeLetters");
        }

        void Update()
        {
        }

        public void OnPause()
        {
            SingletonMonoBehaviour<GameManager>.Instance.Pause();
        }

        public void SetSpeakerName(string name)
        {
            // Null or empty hides the speaker box.
            if (name != null && name.Length > 0)
            {
                // Names shorter than 10 characters are padded with spaces, e.g. "Amy" gets 7
                // spaces to reach 10, which gives the box a minimum width.
                if (name.Length < 10)
                    name += new string(' ', 10-name.Length);

                speakerBox.gameObject.SetActive(true);
                speakerName.text = name;

                AdjustSpeakerBox();
            }
            else
            {
                speakerBox.gameObject.SetActive(false);
            }
        }

        void AdjustSpeakerBox()
        {
            // Width follows the text's preferred width, so this must run after the name is set;
            // the height is kept.
            speakerBox.sizeDelta = new Vector2(speakerName.preferredWidth, speakerBox.sizeDelta.y);
        }

        public class RichParser
        {
            /// <summary>
            /// A tag's span in the plain text: from is where it opens, to is where its close tag
            /// stood, and -1 while unclosed.
            /// </summary>
            class Tag
            {
                public int from;
                public int to;
                public string open;
                public string close;
            }

            public string Text;
            List<Tag> m_tags;

            public int Length
            {
                get { return Text.Length; }
            }

            /// <summary>
            /// For "a&lt;b&gt;cd&lt;/b&gt;e", parsed to Text "acde" with one tag from 1 to 3,
            /// GetText(2) takes "ac", inserts "&lt;/b&gt;" at 2 because the end is cut to length,
            /// and "&lt;b&gt;" at 1, giving "a&lt;b&gt;c&lt;/b&gt;"; it then appends
            /// "&lt;color=#00000000&gt;de&lt;/color&gt;" because the cut falls inside a word.
            /// </summary>
            public string GetText(int length)
            {
                if (length <= 0)
                    return "";

                if (length > Length)
                    length = Length;

                string ret = Text.Substring(0, length);

                // Tags are walked from last to first so that text inserted for a later tag lies
                // after the positions still needed for earlier ones; tags opening at or past
                // length are left out.
                for (int i = m_tags.Count - 1; i >= 0; --i)
                {
                    if (m_tags[i].from < length)
                    {
                        if (m_tags[i].to >= 0)
                            ret = ret.Insert(m_tags[i].to > length ? length : m_tags[i].to, m_tags[i].close);
                        ret = ret.Insert(m_tags[i].from, m_tags[i].open);
                    }
                }

                // hide animation for rest characters
                if (length < Length && !Char.IsWhiteSpace(Text[length-1]) && !Char.IsWhiteSpace(Text[length]))
                {
                    // transparent color
                    ret = ret.Insert(ret.Length, "<color=#00000000>");

                    // rest of the current word
                    for (int i = length; i <= Length; ++i) {

                        // The transparent tail is added only when the characters on both sides of
                        // the cut are non-whitespace, and it runs to the next whitespace or the
                        // end of Text, checked first so Text[Length] is never read; the hidden
                        // characters still take up width, so the partly typed word is laid out at
                        // its full length.
                        if (i == Length || Char.IsWhiteSpace(Text[i])) {
                            ret = ret.Insert(ret.Length, Text.Substring(length, i - length));
                            break;
                        }
                            
                    }

                    ret = ret.Insert(ret.Length, "</color>");
                }

                return ret;
            }

            /// <summary>
            /// Removes each tag it can match from Text and records where it opened and closed, so
            /// Length counts only visible characters; for "a&lt;b&gt;cd&lt;/b&gt;e", "&lt;b&gt;" is
            /// recorded at 1 and removed, then "&lt;/b&gt;" closes it at 3, leaving "acde".
            /// </summary>
            public RichParser(string text)
            {
                Text = text;

                m_tags = new List<Tag>();

                int start = -1;

                while (true)
                {
                    start = Text.IndexOf('<', start + 1);
                    if (start < 0)
                        break;

                    int from = start;

                    start = Text.IndexOf('>', start + 1);
                    if (start < 0)
                        break;

                    int len = start + 1 - from;

                    // A closing tag ends the most recently opened tag that is still unclosed; a
                    // closing tag with nothing to close is left in Text as it is.
                    if (Text[from + 1] == '/')
                    {
                        bool found = false;
                        for (int i = m_tags.Count-1;i>=0;--i)
                        {
                            if (m_tags[i].to < 0)
                            {
                                m_tags[i].to = from;
                                m_tags[i].close = Text.Substring(from, len);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            continue;
                    }
                    else
                    {
                        m_tags.Add(new Tag { open = Text.Substring(from, len), from = from, to = -1 });
                    }
                    
                    Text = Text.Remove(from, len);
                    // Moves the search back by the removed length so the next IndexOf starts at
                    // from, where the text after the tag now sits.
                    start -= len;
                }
            }
        }

        RichParser m_richParser;

        void onTypeLetter(int index)
        {
            // An empty parser, or an index at or past the end, shows the full text and ends
            // typing.
            if (m_richParser.Length > 0 && index  < m_richParser.Length)
            {
                context.text = m_richParser.GetText(index);
            }
            else
            {
                onTypeLetterEnd();
            }
        }

        public void CompleteTypeAnimation()
        {
            // Stopping the tween first keeps a later update from overwriting the full text.
            iTween.StopByName("typeLetters");
            onTypeLetterEnd();
        }

        private void onTypeLetterEnd()
        {
            // With length equal to Length every tag is restored and no transparent tail is added;
            // m_richParser must have been set by an animated SetContext.
            context.text = m_richParser.GetText(m_richParser.Length);
            typeWriting = false;
        }

        private void StartTypeAnimation(float speed)
        {
            typeWriting = true;

            // Duration grows with text length, e.g. 200 visible characters at the default speed
            // 0.01 take 2 seconds; the name lets StopByName end this tween.
            iTween.ValueTo(this.gameObject, iTween.Hash(
                "from", 0,
                "to", m_richParser.Length,
                "time", m_richParser.Length * speed,
                "onupdate", "onTypeLetter",
                "oncomplete", "onTypeLetterEnd",
                "name", "typeLetters"
            ));
        }

        public void SetContext(string text, bool animated, float speed = 0.01f)
        {
            if (this.UseTypeAnimation)
            {
                if (animated)
                {
                    // The parser is kept for onTypeLetter and for RestartAnimation, which replays
                    // it with m_lastSpeed.
                    m_richParser = new RichParser(text);
                    m_lastSpeed = speed;
                    StartTypeAnimation(speed);
                }
                else
                {
                    // Stops any running reveal so it cannot overwrite the text set here.
                    iTween.StopByName("typeLetters");
                    context.text = text;
                }
            }
            else
            {
                context.text = text;
            }
        }

        private float m_lastSpeed = 0.01f;

        public void RestartAnimation() {
            if (this.UseTypeAnimation) {
                StartTypeAnimation(m_lastSpeed);
            }
        }

        private void SetImgAlpha(Image img, float alpha)
        {
            if (!img)
                return;
            // Clamped to 0..1, e.g. 1.5 becomes 1 and -0.2 becomes 0.
            alpha = Math.Max(Math.Min(alpha, 1f), 0f);
            var color = img.color;
            color.a = alpha;
            img.color = color;
        }

        private void UpdateBoxAlpha()
        {
            SetImgAlpha(textbg, _alpha);
            SetImgAlpha(speakerbg, _alpha);
        }

        private float _alpha = 1.0f;

        public float dialogBoxAlpha
        {
            get
            {
                return _alpha;
            }
            set
            {
                // The raw value is stored and returned by the getter; only the images receive the
                // clamped value.
                _alpha = value;
                UpdateBoxAlpha();
            }
        }
    }
}
