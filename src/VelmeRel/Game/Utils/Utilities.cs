using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace VelmeRel.Game.Utils {
    public static class Utilities {
        /// <summary>
        /// Value of an XML attribute, or the default when the attribute is missing.
        /// </summary>
        public static string GetValue(XmlAttribute attribute, string defaultValue) {
            return attribute != null ? attribute.Value : defaultValue;
        }

        public static int GetValue(XmlAttribute attribute, int defaultValue) {
            int value;
            if (attribute != null && int.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
                return value;
            }
            return defaultValue;
        }

        public static bool GetValue(XmlAttribute attribute, bool defaultValue) {
            bool value;
            if (attribute != null && bool.TryParse(attribute.Value, out value)) {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Text content of an XML node, or the default when it has none.
        /// </summary>
        public static string GetValueNode(XmlNode node, string defaultValue) {
            if (node == null || string.IsNullOrEmpty(node.InnerText)) {
                return defaultValue;
            }
            return node.InnerText;
        }

        /// <summary>
        /// The values joined by the separator.
        /// </summary>
        public static string ToString(this int[] values, char separator) {
            if (values == null) {
                return string.Empty;
            }
            return string.Join(separator.ToString(), values);
        }

        /// <summary>
        /// Put the items of the list in a random order.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list) {
            for (int n = list.Count - 1; n > 0; n--) {
                int k = Random.Range(0, n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static RectTransform AsRectTransform(this Transform transform) {
            return transform as RectTransform;
        }
    }
}
