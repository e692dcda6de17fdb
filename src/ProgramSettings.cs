/*
 * Mirrors the older settings file field by field in System.Drawing types, with the text colour
 * kept apart from the font.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TelePrompter
{
    /// <summary>
    /// The older binary settings file (settings.dat) that Data.ImportSettings reads once.
    /// </summary>
    [Serializable]
    public class ProgramSettings
    {
        /// <summary>
        /// Binary serialization matches fields by name and type, so renaming or retyping one stops
        /// older files from reading back.
        /// </summary>
        public Point position;
        public Size windowSize;
        public bool topmost;
        public Color bgColor;
        public Color textColor;
        public Font font;
        public int lineHeight;
        public int margin;
        public int speed;
        public bool endless;
        public bool mirror;
        public bool showPercentage;
        public bool pauseOnMouseOver;
        public bool showMarker;
        public int markerLines;
        public int textIndex;
        public int transparency;
        public List<TextInfo> textItems;
        public string licenseCode;
        public int alignment;
    }
}
