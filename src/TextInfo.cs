using System;

namespace TelePrompter
{
    /// <summary>
    /// One of the five scripts: typed text, or the path of a text file that is read and watched.
    /// </summary>
    [Serializable]
    public class TextInfo
    {
        public int id;
        public string text;
        public bool fromFile;
        public string path;
    }
}
