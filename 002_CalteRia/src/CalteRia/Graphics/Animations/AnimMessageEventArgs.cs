using System;

namespace CalteRia.Graphics.Animations
{
    // Define what data to be passed down during the event
    public class AnimMessageEventArgs : EventArgs
    {
        public string Message;

        /// <summary>
        /// Carries the text handed to animation event subscribers.
        /// </summary>
        public AnimMessageEventArgs(string data)
        {
            Message = data;
        }
    }
}
