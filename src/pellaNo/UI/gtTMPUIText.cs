using TMPro;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace pellaNo.UI
{
    [AddComponentMenu("UI/TMPText", 11)]
    public class gtTMPUIText : TextMeshProUGUI, IGtTweenable
    {
        #region PRIVATE_VARS
        
        private gtEventHandler eventHandler = null;

        #endregion HIDDEN_PUBLIC_VARS
        [HideInInspector]
        public pellaNo.Objects.gtMarker marker = null;

        [HideInInspector]
        public bool keepOnSceneChange = false;

        private string inputString = string.Empty;
        private string prevInputString = string.Empty;

        [HideInInspector]
        public bool markerColour = true;

        [HideInInspector]
        public bool markerAlpha = true;

        [HideInInspector]
        public bool markerScale = true;

        /// <summary>
        /// Each match is one unit: either a surrogate pair or a single BMP character. Multi-part
        /// emoji therefore arrive as consecutive matches, and the loop below rejoins them.
        /// General punctuation (U+2000-U+20FF) stays text, except the joiner U+200D and the emoji
        /// U+203C, U+2049 and U+20E3.
        /// </summary>
        private static readonly Regex EMOJI_REGEX = new Regex(@"\uD83E[\uDD10-\uDDC0]|\uD83C[\uDC00-\uDFFF]|\uD83D[\uDC00-\uDEFF]|[\uE000-\uF8FF]|[\u200D\u203C\u2049\u2100-\u3299]|\uD83C[\uDDE6-\uDDFF]|\uD83C[\uDDE8-\uDDFC]|[\u20E3]");
        /// <summary>
        /// Every U+FE0F is stripped before matching, so it never separates the parts of a sequence
        /// and never becomes part of a sprite name.
        /// </summary>
        private static readonly string EMPTY_CHARACTER_STRING = '\uFE0F'.ToString();

        private static readonly int FLAG_CODE_A = char.ConvertToUtf32('\uD83C', '\uDDE6');
        private static readonly int FLAG_CODE_Z = char.ConvertToUtf32('\uD83C', '\uDDFF');

        private static readonly int FITZPATRICK_WHITE = char.ConvertToUtf32('\uD83C', '\uDFFB');
        private static readonly int FITZPATRICK_BLACK = char.ConvertToUtf32('\uD83C', '\uDFFF');

        private static readonly char ZERO_WIDTH_JOINER = '\u200D';

        public override string text
        {
            get
            {
                return base.text;
            }
            set
            {   
                inputString = value;

                // The text is re-parsed only when it changed, or when the previous text was empty.
                // With no font assigned, the value is stored but the displayed text keeps its old
                // content.
                if ((font != null) && (inputString != prevInputString || string.IsNullOrEmpty(prevInputString)))
                {
                    prevInputString = inputString;
                    base.text = ParseTextForEmojis(inputString);
                    ForceMeshUpdate();
                }
            }
        }

        /// <summary>
        /// Reads the alpha of color, but writes through the TMP alpha property.
        /// </summary>
        public virtual float Alpha
        {
            get
            {
                return color.a;
            }
            set
            {
                alpha = value;
            }
        }

        public virtual Color Colour
        {
            get
            {
                return m_fontColor;
            }
            set
            {
                m_fontColor = value;
            }
        }

        public virtual Vector2 Dimensions
        {
            get
            {
                return rectTransform.sizeDelta;
            }
            set
            {
                rectTransform.sizeDelta = value;
            }
        }

        public virtual Vector3 LocalScale 
        {
            get
            {
                return rectTransform.localScale;
            }
            set
            {
                rectTransform.localScale = value;
            }
        }

        public virtual Vector3 LocalPosition
        {
            get
            {
                return rectTransform.localPosition;
            }
            set
            {
                rectTransform.localPosition = value;
            }
        }

        public virtual Vector3 Position
        {
            get
            {
                return rectTransform.position;
            }
            set
            {
                rectTransform.position = value;
            }
        }
        
        public virtual Vector2 AnchoredPosition
        {
            get
            {
                return rectTransform.anchoredPosition;
            }
            set
            {
                rectTransform.anchoredPosition = value;
            }
        }

        public virtual Vector2 SizeDelta
        {
            get
            {
                return rectTransform.sizeDelta;
            }
            set
            {
                rectTransform.sizeDelta = value;
            }
        }
        
        /// <summary>
        /// Created on first access, so listeners can be added at any time.
        /// </summary>
        public gtEventHandler EventHandler
        {
            get
            {
                if (eventHandler == null)
                {
                    eventHandler = new gtEventHandler();
                }

                return eventHandler;
            }

            protected set
            {
                eventHandler = value;
            }
        }

        /// <summary>
        /// Builds a standalone text object with black "New Text" and attaches it to the hierarchy.
        /// </summary>
        public static gtTMPUIText CreateUIText(string name = "TMPText", bool ignoreHierarchy = true)
        {
            var gameObject = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(gtTMPUIText));
            var text = gameObject.GetComponent<gtTMPUIText>();
            text.SetText("New Text");
            text.Colour = Color.black;
            gtUIObject.AttachToHierarchy(text.transform, ignoreHierarchy);
            return text;
        }
        
        public virtual void OnFadeTween(float fadeAmount)
        {
            
        }

        public virtual void OnChildAlphaTween(float alpha, float progress)
        {
            
        }

        /// <summary>
        /// Removal matches on the callback only, and the listener argument is not passed on.
        /// </summary>
        public virtual void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
        {
            EventHandler.RemoveCallbacks(ObjectEventType.Destroyed, callback);
        }

        public virtual void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
        {
            EventHandler.AddCallback(ObjectEventType.Destroyed, callback, listener, true);
        }

        public override void ForceMeshUpdate()
        {
            // Marker colour, alpha and scale are applied before the canvases and mesh are rebuilt,
            // so the new mesh reflects them.
            Update();
            Canvas.ForceUpdateCanvases();
            base.ForceMeshUpdate();
        }

        protected override void OnDestroy()
        {
            // Destroy listeners run before the base class tears the component down.
            var destroyedEvent = new gtEvent(ObjectEventType.Destroyed, gameObject, null);
            EventHandler.Raise(destroyedEvent);
            base.OnDestroy();
        }

        private void Update()
        {
            // Marker values are applied only after the marker's parent scene has finished loading
            // its sprites.
            if (marker != null && marker.GetParentFlashScene() != null
                               && marker.GetParentFlashScene().doneLoadingSprites)
            {
                if (markerColour)
                {
                    // Only RGB comes from the marker here. The current alpha is kept, because
                    // alpha has its own flag below.
                    var tempColour = new Color(marker.markerColour.r, marker.markerColour.g,
                        marker.markerColour.b, color.a);
                    color = tempColour;
                }

                if (markerAlpha)
                {
                    Alpha = marker.markerColour.a;
                }

                if (markerScale)
                {
                    // The marker scale is doubled when 2x assets are in use.
                    transform.localScale = gtScreen.Use2xAssets() ? marker.MarkerScale * 2 : marker.MarkerScale;
                }
            }
        }
        
        private string ParseTextForEmojis(string input)
        {
            string output = input;
            // Null or empty input is returned unchanged.
            if (EMOJI_REGEX != null && !string.IsNullOrEmpty(output))
            {
                //Remove all of the placeholder characters
                output = output.Replace(EMPTY_CHARACTER_STRING, string.Empty);

                //Get our updated input string
                string refinedInput = output;

                //Get a list of matches in the remaining string
                MatchCollection matches = EMOJI_REGEX.Matches(refinedInput);

                //local variables used to skip already replaced strings
                int skipCount = 0;
                int matchCount = 0;

                if (matches != null)
                {
                    //For every match
                    foreach (Match match in matches)
                    {
                        //Get our string value
                        string matchCode = match.Value;

                        //If we have a skip count greater than 0
                        if (skipCount > 0)
                        {
                            //Decrement it
                            skipCount--;
                            //Increment the number of times we've matched
                            matchCount++;
                            //Skip the rest of the current match, we are looking for emoji's composed of multiple
                            //unicode characters
                            continue;
                        }

                        Match nextMatch = null;
                        int nextMatchCode = 0;

                        // Lookahead keeps the next match only if it is a surrogate pair or a zero
                        // width joiner. Any other BMP match leaves nextMatch null, so it is never
                        // merged into this emoji.
                        if (matches.Count > matchCount + 1)
                        {
                            nextMatch = matches[matchCount + 1];
                            if (char.IsSurrogatePair(nextMatch.Value, 0))
                            {
                                nextMatchCode = char.ConvertToUtf32(nextMatch.Value[0], nextMatch.Value[1]);
                            }
                            else if (nextMatch.Value[0] == ZERO_WIDTH_JOINER)
                            {
                                nextMatchCode = ZERO_WIDTH_JOINER;
                            }
                            else
                            {
                                nextMatch = null;
                            }
                        }

                        //Our code is made up of reading surrogate pairs from the next match value in our input,
                        //and converting them to just the displayable singular unicode character

                        //If our match is a surrogate pair
                        string code = string.Empty;
                        int match1Code;
                        if (char.IsSurrogatePair(match.Value, 0))
                        {
                            //Get our first character in our surrogate pair
                            match1Code = char.ConvertToUtf32(match.Value[0], match.Value[1]);

                            //Build our code, this is the unicode sequence we'll use to know which image is used by TMP
                            code = ("U+" + match1Code.ToString("x4")).ToUpper();
                            
                            if (nextMatch != null)
                            {
                                //We need to handle a few special cases
                                if (match1Code >= FLAG_CODE_A && match1Code <= FLAG_CODE_Z)
                                {
                                    //Our code is followed by another flag character 
                                    code += ("-U+" + nextMatchCode.ToString("x4")).ToUpper();
    
                                    //increment all of our counts
                                    matchCode += nextMatch.Value;
                                    // Raising skipCount makes the next foreach pass skip its
                                    // match. That pass still increments matchCount, so indices
                                    // stay aligned with matches.
                                    skipCount++;
                                }
                                else if (nextMatchCode >= FITZPATRICK_WHITE && nextMatchCode <= FITZPATRICK_BLACK)
                                {
                                    //Our code is followed by the fitzpatrick modifiers for skin colour 
                                    code += ("-U+" + nextMatchCode.ToString("x4")).ToUpper();
    
                                    //increment all of our counts
                                    matchCode += nextMatch.Value;
                                    skipCount++;
                                }
                                else if (nextMatchCode == ZERO_WIDTH_JOINER)
                                {
                                    //Search through checking for ZeroWidthJoiners
                                    int counter = matchCount;
                                    // counter first moves onto the joiner and then onto the
                                    // element after it. For A ZWJ B the result is "U+A-U+200D-U+B"
                                    // with skipCount 2. The cap of 1000 bounds the loop.
                                    while (matches.Count > counter + 2 && counter < 1000)
                                    {
                                        counter++;
                                        code += ("-U+" + ((int)ZERO_WIDTH_JOINER).ToString("x4")).ToUpper();
                                        matchCode += ZERO_WIDTH_JOINER;
                                        skipCount++;
                                        counter++;
                                        if (char.IsSurrogatePair(matches[counter].Value, 0))
                                        {
                                            code += ("-U+" + char.ConvertToUtf32(matches[counter].Value[0], matches[counter].Value[1]).ToString("x4")).ToUpper();
                                        }
                                        else
                                        {
                                            // A BMP element inside a joined sequence is coded from
                                            // its single char value.
                                            code += ("-U+" + (((int)matches[counter].Value[0])).ToString("x4")).ToUpper();
                                        }
                                        
                                        matchCode += matches[counter].Value;
                                        skipCount++;
                                        
                                        //If we have another zwj, continue our loop
                                        if (matches.Count > counter + 2 && !char.IsSurrogatePair(matches[counter + 1].Value, 0) && matches[counter + 1].Value[0] == ZERO_WIDTH_JOINER)
                                        {
                                            continue;
                                        }
                                        break;
                                    }
            
                                    if (counter >= 1000)
                                    {
                                        gtLogger.LogError("Looped 1000 times when looking for zeroWidthJoiner. Forcing while loop break!");
                                    }
                                }
                            }                           
                        }
                        else
                        {
                            //Otherwise our code is just converted directly from the character code
                            code = ("U+" + ((int)(match.Value[0])).ToString("x4")).ToUpper();

                            //Manual handling for being careful about number tags, they get used for things like 1] @text
                            //Because of this we need to get the previous character
                            if (match.Value[0] == 8419)
                            {
                                string firstCode = "U+" + ((int) refinedInput[match.Index - 1]).ToString("x4").ToUpper();
                                matchCode = refinedInput[match.Index - 1] + matchCode;
                                code = firstCode + "-" + code;
                            }
                            //We also need to handle fitzpatrick modifiers appearing after small emojis
                            else if (nextMatch != null && nextMatchCode >= FITZPATRICK_WHITE && nextMatchCode <= FITZPATRICK_BLACK)
                            {
                                code += ("-U+" + nextMatchCode.ToString("x4")).ToUpper();
                                matchCode += nextMatch.Value;
                                skipCount++;
                            }
                        }
                        
                        //If we have a valid Code we need to update our input string
                        if (!string.IsNullOrEmpty(code))
                        {
                            //Get the string portion of our input that we need to replace
                            int start = output.IndexOf(matchCode);
                            
                            //Remove it
                            output = output.Remove(start, matchCode.Length);
                            
                            //Insert a representative unicode character from the TMP atlas
                            output = output.Insert(start, string.Format("<sprite=\"{0}\">", code));
                        }
                        // matchCount is this match's index in matches, which the lookahead reads.
                        matchCount++;
                    }
                }
            }

            //Return our parsed string
            return output;
        }

        #region EditorTest

        /// <summary>
        /// Same as CreateUIText, but with the name "Text" and ignoreHierarchy set to false.
        /// </summary>
        private static gtTMPUIText CreateUIText_Editor()
        {
            return CreateUIText("Text", false);
        }

        #endregion

        /// <summary>
        /// Explicit implementation, so the tween interface can reach the component's GameObject.
        /// </summary>
        GameObject IGtTweenable.gameObject { get { return gameObject; } }
    }
}
