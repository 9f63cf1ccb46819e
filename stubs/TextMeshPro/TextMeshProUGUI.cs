// Stands in for TextMeshPro's UI text (TMPro.TextMeshProUGUI): a graphic that keeps its text and font
// size. Nothing is drawn; the text's bounds are measured with plain metrics (each character half the
// font size wide, each line the font size high, rich-text tags left out).
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        private static readonly Regex RichTextTag = new Regex("<[^>]*>");
        private static readonly Regex FormatItem = new Regex(@"\{0(?::(\d+))?\}");

        [SerializeField]
        private string m_text = string.Empty;
        [SerializeField]
        private float m_fontSize = 36f;

        private Bounds m_textBounds;
        private bool m_boundsDirty = true;

        public string text
        {
            get { return m_text; }
            set
            {
                m_text = value ?? string.Empty;
                m_boundsDirty = true;
            }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set
            {
                m_fontSize = value;
                m_boundsDirty = true;
            }
        }

        /// <summary>Bounds of the text as laid out (centred on the text's pivot).</summary>
        public Bounds textBounds
        {
            get
            {
                if (m_boundsDirty)
                {
                    ForceMeshUpdate();
                }
                return m_textBounds;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        /// <summary>Sets the text with {0} replaced by the number ({0:N} with N decimals).</summary>
        public void SetText(string sourceText, float arg0)
        {
            text = FormatItem.Replace(sourceText ?? string.Empty, m =>
            {
                int decimals = m.Groups[1].Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
                return decimals > 0
                    ? arg0.ToString("F" + decimals, CultureInfo.InvariantCulture)
                    : ((double)arg0).ToString("0.##########", CultureInfo.InvariantCulture);
            });
        }

        /// <summary>Lays the text out again (here: measures its bounds).</summary>
        public void ForceMeshUpdate()
        {
            string plain = RichTextTag.Replace(m_text, string.Empty);
            string[] lines = plain.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            }
            float width = longest * m_fontSize * 0.5f;
            float height = plain.Length == 0 ? 0f : lines.Length * m_fontSize;
            m_textBounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(width, height, 0f));
            m_boundsDirty = false;
        }
    }
}
