using System;

namespace Infusion.BFClient
{
    public partial class ClientCallBack
    {
        /// <summary>A message the server sent to this client.</summary>
        public class CallBackMessageEventArgs : EventArgs
        {
            public string Message { get; set; }
        }

        /// <summary>Raised when the server sends this client a message.</summary>
        public event EventHandler<CallBackMessageEventArgs> CallBackMessageReceived;

        /// <summary>The client that receives the server's messages: this one.</summary>
        public ClientCallBack GetCallBackClient()
        {
            return this;
        }
    }
}
