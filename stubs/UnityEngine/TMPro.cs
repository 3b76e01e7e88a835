// A stand-in for the Unity engine: TextMesh Pro text, its <link=ID> tags and the link-selection handler (TMPro).
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string id;
        internal string linkText;

        public string GetLinkID() { return id; }
        public string GetLinkText() { return linkText; }
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public int linkCount;
        public int characterCount;
    }

    /// <summary>Rich text: tags in angle brackets are not shown. The shown characters are laid out on one line across
    /// the rect, each taking an equal width; that is where a pointer finds a link.</summary>
    public class TMP_Text : Graphic
    {
        static readonly Regex tag = new Regex("<(/?)([a-zA-Z]+)(?:=\"?([^\">]*)\"?)?>");

        public string text = "";

        /// <summary>
        /// Each read parses the text again and returns a new TMP_TextInfo, unlike TextMesh Pro,
        /// which keeps one textInfo that is refilled when the mesh is generated (for example by
        /// ForceMeshUpdate).
        /// </summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                TMP_TextInfo info = new TMP_TextInfo();
                List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
                StringBuilder shown = new StringBuilder();
                string source = text ?? "";
                int at = 0, open = -1;
                TMP_LinkInfo link = default(TMP_LinkInfo);
                foreach (Match m in tag.Matches(source))
                {
                    shown.Append(source, at, m.Index - at);
                    at = m.Index + m.Length;
                    // Every tag the regex matches is dropped from the shown characters, unlike
                    // TextMesh Pro, which shows tags it does not recognise as plain text.
                    if (m.Groups[2].Value != "link")
                    {
                        continue;
                    }
                    if (m.Groups[1].Value == "")
                    {
                        link = new TMP_LinkInfo { id = m.Groups[3].Value, linkTextfirstCharacterIndex = shown.Length };
                        open = shown.Length;
                    }
                    else if (open >= 0)
                    {
                        link.linkTextLength = shown.Length - open;
                        link.linkText = shown.ToString(open, link.linkTextLength);
                        links.Add(link);
                        open = -1;
                    }
                }
                shown.Append(source, at, source.Length - at);
                info.linkInfo = links.ToArray();
                info.linkCount = links.Count;
                info.characterCount = shown.Length;
                return info;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        /// <summary>The index of the link under the position (screen pixels), or -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            Rect r = text.rectTransform.ScreenRect();
            TMP_TextInfo info = text.textInfo;
            if (!r.Contains(position) || info.characterCount == 0)
            {
                return -1;
            }
            // The character is picked from the pointer's horizontal fraction of the rect, and the
            // camera argument is never read; TextMesh Pro uses the real glyph positions and the
            // camera to map the screen point.
            int character = Mathf.Min((int)((position.x - r.xMin) / r.width * info.characterCount), info.characterCount - 1);
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo link = info.linkInfo[i];
                if (character >= link.linkTextfirstCharacterIndex && character < link.linkTextfirstCharacterIndex + link.linkTextLength)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>As TextMesh Pro's example handler: a click on a link of the text on this object sends
    /// onLinkSelection(link id, link text, link index).</summary>
    public class TMP_TextEventHandler : MonoBehaviour, IPointerClickHandler
    {
        [System.Serializable]
        public class LinkSelectionEvent : UnityEvent<string, string, int> { }

        [SerializeField]
        LinkSelectionEvent m_OnLinkSelection = new LinkSelectionEvent();

        public LinkSelectionEvent onLinkSelection
        {
            get { return m_OnLinkSelection; }
            set { m_OnLinkSelection = value; }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            TMP_Text text = GetComponent<TMP_Text>();
            int index = TMP_TextUtilities.FindIntersectingLink(text, eventData.position, null);
            if (index != -1)
            {
                TMP_LinkInfo link = text.textInfo.linkInfo[index];
                m_OnLinkSelection.Invoke(link.GetLinkID(), link.GetLinkText(), index);
            }
        }
    }
}
