using System;

namespace TelePrompter
{
    /// <summary>
    /// The activation server's XML reply: result ("fail", or the date of the activation), the
    /// activations used and allowed, and the activation key.
    /// </summary>
    [Serializable]
    public class ServerReply
    {
        public string result;
        public int times;
        public int max;
        public string key;
    }
}
